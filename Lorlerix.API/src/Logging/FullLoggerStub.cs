/*
 * Publishes an ILogger's data as telegrams addressed by a one-ID and a channel, and answers
 * requests for static data and definitions. Outgoing telegrams carry a 16-bit counter that changes
 * whenever the logger or its static data changes, and live bytes from the logger are forwarded as
 * they arrive. In stand-alone mode, Cycle, registered on the timer by Init, sends a stay-alive
 * every 5 seconds. The port constructors also open a listening server socket and wrap it in the
 * telegram device that both sends and receives.
 */
using System;

using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Logging
{
    public class FullLoggerStub
    {
        public const int OneID = 52;


        private Timer timer = null;
        private ILogger logger = null;

        private Bytes staticData = null;

        private int counter = 0;
        private double msStayAlive = 0;

        // Standalone...
        private int channel = 6;
        private bool isStandAlone = true;

        private TelegramDevice teleDevice = null;

        private TelegramFilter filter;

        public FullLoggerStub() { Init(Timer.UI); }
        /// <summary>
        /// Init must run first, because SetToDefault uses the timer it stores.
        /// </summary>
        public FullLoggerStub(int port) { Init(Timer.UI); SetToDefault(port); }

        public FullLoggerStub(Timer timer) { Init(timer); }

        public FullLoggerStub(Timer timer, int port)
        {
            Init(timer);
            SetToDefault(port);
        }

        public void Init(Timer _timer)
        {
            counter = 0;
            channel = 6;

            isStandAlone = true;

            timer = _timer;

            // The filter both matches incoming telegrams and stamps outgoing ones, so changing it
            // later retargets both directions.
            filter = new TelegramFilter(OneID, channel);

            timer.AddCycle(Cycle);
        }

        public void SetToDefault(int port)
        {
            ServerSocketDevice skt = new ServerSocketDevice(port);
            // The socket is ticked by the same timer as the stub itself.
            timer.AddCycle(IXMETRA.Action.CreateHandler(skt.Cycle));

            TelegramDevice serve = new TelegramDevice();
            serve.Device = skt;

            SetTeleDevice(serve);
        }

        public int Channel
        {
            get { return channel; }
            // Keeps the filter's current one-ID and swaps only the channel; SetOneID does the
            // opposite.
            set { channel = value; filter.Set(filter.OneID, channel); }
        }
        public void SetOneID(int oneID) { filter.Set(oneID, channel); }

        public int Counter { get { return counter; } }

        public void Cycle(object sender, EventArgs args)
        {
            if (!isStandAlone) { return; }

            // stay alive every 5 seconds
            double age = Timer.AgeMS - msStayAlive;
            // msStayAlive starts at 0, so the first stay-alive goes out on the first cycle once
            // Timer.AgeMS reaches 5000; after that, each one follows the last by at least 5000 ms.
            if (age < 5000.0) { return; }

            msStayAlive = Timer.AgeMS;
            SendStayAlive();
        }

        public ILogger Logger
        {
            get { return logger; }
            set { SetLogger(value); }
        }

        public void SetLogger(ILogger _logger)
        {
            if (logger != null)
            {
                staticData = null;
                logger.StaticDataChanged -= new EventHandler(HandleStaticDataChanged);
                logger.LiveStream -= new BytesHandler(HandleLiveBytes);
            }

            logger = _logger;
            // The counter advances even when detaching to null, so any logger change shows up as a
            // new counter in later telegrams.
            IncrementCounter();

            if (logger == null) { return; }

            logger.StaticDataChanged += new EventHandler(HandleStaticDataChanged);
            logger.LiveStream += new BytesHandler(HandleLiveBytes);
            // Cloned so that later changes inside the logger don't alter what is sent until
            // StaticDataChanged refreshes the copy.
            staticData = logger.StaticData.Clone();
        }

        private void CheckStayAlive(object sender, EventArgs args)
        {
            if (!isStandAlone) { return; }
            SendStayAlive();
        }

        private void HandleStaticDataChanged(object sender, EventArgs args)
        {
            IncrementCounter();
            staticData = logger.StaticData.Clone();
            SendStaticData();
        }

        private void HandleLiveBytes(Bytes bytes)
        {
            SendLiveBytes(bytes);
        }

        public void HandleTelegram(Telegram telegram)
        {
            // Telegrams for another one-ID or channel are ignored.
            if (!filter.Matches(telegram)) { return; }

            // The head's third field holds the request; any value other than the two below gets no
            // reply.
            LoggerMessage ch = (LoggerMessage) telegram.Head.three;

            switch (ch)
            {
                case LoggerMessage.RequestStatic: SendStaticData(); break;
                case LoggerMessage.RequestDefinitions: SendDefinitions(); break;
            }
        }

        private void IncrementCounter()
        {
            // Runs from 1 to 10000 and then back to 1, since 10000 % 10000 + 1 = 1; every value
            // fits the signed 16-bit field that CounterBytes writes.
            counter = (counter % 10000) + 1;
        }

        private void SendStayAlive()
        {
            Telegram tele = filter.Create((int) LoggerMessage.StayAlive);
            tele.Add(CounterBytes());
            SendTelegram(tele);
        }

        private void SendStaticData()
        {
            Telegram tele = filter.Create((int) LoggerMessage.StaticData);
            tele.Add(CounterBytes());
            tele.Add(staticData);
            SendTelegram(tele);
        }

        private void SendDefinitions()
        {
            if (logger == null) { return; }
            Telegram tele = filter.Create((int) LoggerMessage.Definitions);

            Bytes bytes = new Bytes();
            bytes.Capacity = 102;

            BytesWriter bw = new BytesWriter(bytes);
            // Same byte order as CounterBytes, so the counter reads the same in every message.
            OrderedBinaryWriter writer = new OrderedBinaryWriter(bw, ByteOrder.PC);

            WriteDefinitions(writer);

            tele.SetBody(bytes);
            SendTelegram(tele);
        }

        public void WriteDefinitions(OrderedBinaryWriter writer)
        {
            // Definitions start with the same counter as the other messages, followed by the
            // logger's DataType and then its CompType.
            writer.WriteShort((short) counter);
            logger.DataType.WriteTo(writer);
            logger.CompType.WriteTo(writer);
        }

        private void SendLiveBytes(Bytes bytes)
        {
            Telegram tele = filter.Create((int) LoggerMessage.LiveData);
            // The two extra bytes leave room for the counter prefix ahead of the payload.
            tele.Reserve(2 + bytes.Length);
            tele.Add(CounterBytes());
            tele.Add(bytes);
            SendTelegram(tele);
        }

        private void SendTelegram(Telegram tele)
        {
            // Without a telegram device, messages are silently dropped.
            if (teleDevice == null) { return; }
            teleDevice.SendTelegram(tele);
        }

        private Bytes CounterBytes()
        {
            Bytes obytes = new Bytes();
            BytesWriter bw = new BytesWriter(obytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(bw, ByteOrder.PC);
            writer.WriteShort((short) counter);
            return obytes;
        }

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set { SetTeleDevice(value); }
        }

        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            // Setting the same device again is a no-op, so HandleTelegram is never subscribed
            // twice.
            if (teleDevice == _teleDevice) { return; }
            if (teleDevice != null) { teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegram); }

            teleDevice = _teleDevice;
            if (teleDevice == null) { return; }

            teleDevice.TelegramReceived += new TelegramHandler(HandleTelegram);
        }

        /// <summary>
        /// When false, Cycle sends no stay-alive, but requests are still answered.
        /// </summary>
        public bool IsStandAlone
        {
            get { return isStandAlone; }
            set { isStandAlone = value; }
        }
    }
}
