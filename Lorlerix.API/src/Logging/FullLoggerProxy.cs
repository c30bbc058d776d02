/*
 * Rebuilds a remote logger's state from telegrams that match one ID and channel on a
 * TelegramDevice. HandleTelegram reads the 16-bit counter from each body and dispatches on the
 * head's third field. While no definitions are held, live data triggers a definitions request, and
 * so do stay-alives when standalone. Received definitions are compared with the held types and
 * copied in, and a change then asks for static data. Static data and live bytes are passed on
 * without their counter prefix through StaticDataChanged and LiveStream.
 */
using System;

using IXMETRA.IO;
using Type = IXMETRA.IO.ALFStream.Type;

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// Client side of FullLoggerStub: rebuilds a logger from telegrams, asking for definitions and
    /// static data as needed.
    /// </summary>
    public class FullLoggerProxy : ILogger
    {
        public event EventHandler DefinitionChanged;

        private Bytes staticData = null;
        /// <summary>
        /// Channel 6 with FullLoggerStub.OneID is the same filter pair the stub starts with, so
        /// both ends match without setup.
        /// </summary>
        private int channel = 6;
        /// <summary>
        /// Updated only by static data and ReadDefinitions; live data, stay-alives and
        /// ReceiveDefintions leave it as it was.
        /// </summary>
        private int counter = 0;
        private bool isDefined = false;

        /// <summary>
        /// These objects are kept for the proxy's life by ReceiveDefintions and ReadDefinitions,
        /// which write into them; only SetDefinition replaces them.
        /// </summary>
        private Type dataType = null;
        private Type compType = null;

        public FullLoggerProxy()
        {
            channel = 6;
            counter = 0;
            staticData = new Bytes();

            isDefined = false;
            dataType = new Type();
            compType = new Type();

            // filter is declared further down but must exist before Channel, SetOneID or
            // HandleTelegram are used.
            filter = new TelegramFilter(FullLoggerStub.OneID, channel);

            isStandAlone = true;
        }

        public int Channel
        {
            get { return channel; }
            // Keeps the current ID, so a SetOneID value survives a channel change.
            set { channel = value; filter.Set(filter.OneID, channel); }
        }

        public void SetOneID(int oneID)
        {
            filter.Set(oneID, channel);
        }

        public int Counter { get { return counter; } }

        public void HandleTelegram(Telegram telegram)
        {
            // Only telegrams matching this ID and channel are handled.
            if (!filter.Matches(telegram)) { return; }

            int inCounter = 0;
            // A body too short for the counter or the definitions throws, and the catch below
            // drops that telegram without any effect.
            try
            {
                BytesReader br = new BytesReader(telegram.Body);
                OrderedBinaryReader reader = new OrderedBinaryReader(br, IXMETRA.ByteOrder.PC);

                // Every incoming body starts with the stub's 16-bit counter.
                inCounter = reader.ReadShort();

                // Values not listed in the switch fall through and do nothing.
                LoggerMessage ch = (LoggerMessage) telegram.Head.three;
                switch (ch)
                {
                    // Stay-alives are ignored unless standalone.
                    case LoggerMessage.StayAlive: if (isStandAlone) { ReceiveStayAlive(inCounter); } break;
                        
                    case LoggerMessage.StaticData: ReceiveStaticData(inCounter, telegram.Body); break;
                    // The whole body is passed on; ReceiveLiveData strips the counter itself.
                    case LoggerMessage.LiveData: ReceiveLiveData(inCounter, telegram.Body); break;

                    // The reader is already past the counter, so only the two types remain to be
                    // read.
                    case LoggerMessage.Definitions: ReceiveDefintions(inCounter, reader); break;

                    // Static requests are served by the stub, not here.
                    case LoggerMessage.RequestStatic: break;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// inCounter is not used; the call only matters while no definitions are held.
        /// </summary>
        public void ReceiveStayAlive(int inCounter)
        {
            // Keeps asking for definitions on each ping until they have arrived.
            if (!isDefined) { SendRequestDefintions(); }
        }

        private void ReceiveStaticData(int inCounter, Bytes bytes)
        {
            counter = inCounter;
            // Drops the 2-byte counter prefix.
            staticData.Copy(bytes.SubBytes(2));
            if (StaticDataChanged != null) { StaticDataChanged(this, EventArgs.Empty); }
        }

        private void ReceiveLiveData(int inCounter, Bytes bytes)
        {
            // Live data cannot be decoded without definitions, so it is dropped and definitions
            // requested.
            if (!isDefined) { SendRequestDefintions(); return; }
            // A 10-byte body gives listeners an 8-byte payload.
            if (LiveStream != null) { LiveStream(bytes.SubBytes(2)); }
        }

        /// <summary>
        /// Reads the same layout as FullLoggerStub.WriteDefinitions, counter first.
        /// </summary>
        public void ReadDefinitions(OrderedBinaryReader reader)
        {
            // Unlike ReceiveDefintions, this expects the counter still unread, and it raises no
            // DefinitionChanged.
            counter = reader.ReadInt16();
            dataType.ReadFrom(reader);
            compType.ReadFrom(reader);
            isDefined = true;

            SendRequestStaticData();
        }

        /// <summary>
        /// Replaces the held objects, so references taken earlier from DataType or CompType keep
        /// the old types.
        /// </summary>
        public void SetDefinition(Type dataType, Type compType)
        {
            this.dataType = dataType;
            this.compType = compType;

            isDefined = true;

            SendRequestStaticData();
        }

        private void ReceiveDefintions(int inCounter, OrderedBinaryReader reader)
        {
            // May request definitions first, if none are held yet.
            ReceiveStayAlive(inCounter);

            // Reading into fresh objects means a failed read leaves the held types untouched.
            Type newData = new Type();
            Type newComp = new Type();

            try
            {
                newData.ReadFrom(reader);
                newComp.ReadFrom(reader);
            }
            catch (Exception) { return; }

            bool hasChanged = false;

            // Types are copied into the existing objects, so outside references to DataType and
            // CompType see the update.
            if (!dataType.IsTheSameAs(newData))
            {
                dataType.Copy(newData);
                hasChanged = true;
            }

            if (!compType.IsTheSameAs(newComp))
            {
                compType.Copy(newComp);
                hasChanged = true;
            }

            // Unchanged definitions raise no event and request no static data.
            if (!hasChanged) { return; }

            isDefined = true;
            if (DefinitionChanged != null) { DefinitionChanged(this, EventArgs.Empty); }
            SendRequestStaticData();
        }

        private void SendRequestDefintions()
        {
            // Uses the filter's current ID and channel, so requests reach the stub serving the
            // same pair.
            Telegram tele = filter.Create((int) LoggerMessage.RequestDefinitions);
            SendTelegram(tele);
        }

        public void SendRequestStaticData()
        {
            Telegram tele = filter.Create((int) LoggerMessage.RequestStatic);
            SendTelegram(tele);
        }

        private void SendTelegram(Telegram telegram)
        {
            if (teleDevice == null) { return; }
            teleDevice.SendTelegram(telegram);
            // TelegramOut reports only telegrams actually sent while a link is set.
            if (TelegramOut != null) { TelegramOut(telegram); }
        }

        // *************************************

        public bool IsDefined { get { return isDefined; } }

        public Type DataType { get { return dataType; } }
        public Type CompType { get { return compType; } }

        public Bytes StaticData { get { return staticData; } }

        public event EventHandler StaticDataChanged;

        public Bytes GetStaticData()
        {
            return staticData;
        }

        public event BytesHandler LiveStream;

        public event TelegramHandler TelegramOut;

        /// <summary>
        /// The link is shared by incoming HandleTelegram subscriptions and outgoing requests.
        /// </summary>
        private TelegramDevice teleDevice = null;
        private TelegramFilter filter;

        private bool isStandAlone = true;

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set { SetTeleDevice(value); }
        }

        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            // Re-assigning the same device returns early, so HandleTelegram is never subscribed
            // twice.
            if (teleDevice == _teleDevice) { return; }
            if (teleDevice != null) { teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegram); }

            teleDevice = _teleDevice;
            if (teleDevice == null) { return; }

            teleDevice.TelegramReceived += new TelegramHandler(HandleTelegram);
        }

        /// <summary>
        /// When false, stay-alives are ignored, and definitions are then only requested when live
        /// data arrives.
        /// </summary>
        public bool IsStandAlone
        {
            get { return isStandAlone; }
            set { isStandAlone = value; }
        }
    }
}
