using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.IO;


using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// Defines the packet structure
    /// One = this.filter.OneID
    /// pre = this.filter.PreID
    /// 
    /// |One |prefix| ID    |counter|
    /// |--------- | msg defined--->
    ///                 |52|0  |0  |data
    /// 
    /// 
    /// InitRequest: client -> server packet
    /// InitData:    server -> client
    ///     
    ///     |Channel: A|Channel: B||str|UInt16|Time  |UInt16- bool-|
    /// |pkt| #chnl | ch | #defs |Name|Single| type | Period  |
    /// |52 | 0     | 1  | 5     |...etc      etc               ->
    /// 
    /// As defined above, the initData packet includes the number of 
    /// loggers that are defined, then includes them in sequential order after it
    /// The sequential data for each channel is defined in the FullLoggerStub WriteDefinitions method
    /// 
    /// StayAlive: 
    /// 
    ///     | prefix | ID  | counter | #chnl | ch | showing |
    /// |pkt| 52     | 0   | 2       | 0     | 0  | totalled--->
    /// </summary>
    public class LoggerSetStub
    {
        #region Constants
        public const int StartChannel = 1;
        public const int ControlID = 0;
        #endregion

        #region Private Members
        private double msStayAlive;
        private Timer timer;
        private int counter;
        private ILoggerSet loggerSet;
        private List<FullLoggerStub> loggerStubs;
        private ServerSocketDevice socket;
        private TelegramDevice teleDevice;
        private TelegramFilter filter;
        #endregion

        /// <summary>
        /// Constructor which initiates the Telegram device and filter
        /// Initialises the logger list
        /// </summary>
        /// <param name="_timer"></param>
        public LoggerSetStub(Timer _timer)
        {
            timer = _timer;

            // Filter is keyed on the logging socket type and ControlID 0; SetFilter may later
            // change the first id.
            filter = new TelegramFilter((int)SocketIdMessageType.Logging, ControlID);

            loggerStubs = new List<FullLoggerStub>();

            msStayAlive = 0.0;

            counter = 0;

            // Cycle runs from the shared timer, driving the socket and the stay-alive every 5
            // seconds.
            this.timer.AddCycle(this.Cycle);
        }

        /// <summary>
        /// Sets the server socket to the given port
        /// This is where the client connects and communicates with the server
        /// Loggers inialised to new telegram to define structure
        /// </summary>
        /// <param name="port"></param>
        public void SetToDefault(int port)
        {
            // The old telegram device is detached from the closing socket before the close, so it
            // sends nothing through a closed device.
            if (this.socket != null)
            {
                if (this.teleDevice != null)
                {
                    this.teleDevice.Device = null;
                }

                this.socket.Close();
            }

            this.socket = new ServerSocketDevice(port);
            TelegramDevice i = new TelegramDevice();
            i.Device = this.socket;

            // SetTeleDevice moves the receive handler from the old device to the new one.
            this.SetTeleDevice(i);
        }

        /// <summary>
        /// Sets a filter for valid packets
        /// </summary>
        /// <param name="oneID"></param>
        public void SetFilter(int oneID)
        {
            // Stubs get the same id so their telegrams match what the client filters on.
            this.filter.Set(oneID, ControlID);

            foreach (FullLoggerStub full in this.loggerStubs)
            {
                full.SetOneID(oneID);
            }
        }

        /// <summary>
        /// Cycle through continuously
        /// Keeps socket alive, keeps logger sending messages after 5 seconds (StayAlive)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Cycle(object sender, EventArgs args)
        {
            if (this.socket != null)
            {
                this.socket.Cycle();
            }

            // Elapsed time since the last stay-alive; msStayAlive starts at 0, so the first one
            // goes out on the first cycle after 5 s of timer age.
            double age = Timer.AgeMS - this.msStayAlive;

            if (age < 5000.0)
            {
                return;
            }

            SendStayAlive();
        }

        /// <summary>
        /// Accessor function for LoggerSet
        /// </summary>
        public ILoggerSet LoggerSet
        {
            get
            {
                return this.loggerSet;
            }

            set
            {
                this.SetLoggerSet(value);
            }
        }

        /// <summary>
        /// Sets all loggers in the loggerSet to the loggerStubs
        /// </summary>
        /// <param name="_loggerSet"></param>
        private void SetLoggerSet(ILoggerSet _loggerSet)
        {
            if (this.loggerSet == _loggerSet)
            {
                return;
            }

            // Old stubs are cut off from the device so they stop sending once replaced.
            if (this.loggerSet != null)
            {
                foreach (FullLoggerStub i in this.loggerStubs)
                {
                    i.TelegramDevice = null;
                }
            }

            this.loggerStubs.Clear();

            this.loggerSet = _loggerSet;

            // Channels are numbered from 1 in set order, e.g. three loggers get channels 1, 2 and
            // 3.
            int c = StartChannel;

            foreach (ILogger j in this.loggerSet)
            {
                FullLoggerStub stub = new FullLoggerStub(timer);
                stub.TelegramDevice = this.teleDevice;
                stub.Logger = j;
                stub.IsStandAlone = false;
                stub.Channel = c++;
                stub.SetOneID(this.filter.OneID);
                this.loggerStubs.Add(stub);
            }

            // A new counter tells the client a new definition has arrived; the proxy ignores
            // InitData whose counter matches the one it already holds.
            this.counter++;

            this.OnLoggerSetChanged();
        }

        /// <summary>
        /// Called onLoggerSetChanged, following from SetLoggerSet
        /// Sends out telegram for a new packet, which can be read by the Logging Client and stored in a Logger instance
        /// Uses the writeDefinitions method 
        /// </summary>
        private void OnLoggerSetChanged()
        {
            this.SendInitTelegram();
        }

        #region Helper Methods
        /// <summary>
        /// Helper function to send network message - initialises the LoggerSets at the client
        /// Uses writeDefinitions method to function
        /// 
        /// |pkt|52  =  One | 0  =  pre |1=init|0=ctr| #chnl | 0 | 1 | 5 | Name.. etc etc 
        /// </summary>
        private void SendInitTelegram()
        {
            // Without a device nothing is sent; the client keeps asking with InitRequest and is
            // answered then.
            if (teleDevice == null)
            {
                return;
            }

            // Body layout: counter, logger count, then for each stub its channel followed by its
            // definitions; LoggerSetProxy.HandleInitData reads in this order.
            Telegram tele = this.filter.Create((int)RemoteLoggerSetMessageType.InitData);//reply

            Bytes bytes = new Bytes();
            BytesWriter bytesWriter = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(bytesWriter);

            writer.WriteIntAsShort(counter);
            writer.WriteIntAsShort(loggerStubs.Count);

            foreach (FullLoggerStub i in loggerStubs)
            {
                writer.WriteIntAsShort(i.Channel);
                i.WriteDefinitions(writer);
            }

            tele.Add(bytes);

            this.teleDevice.SendTelegram(tele);
        }

        /// <summary>
        /// Send message back to the client with how many logger instances have this telegram.
        /// Helps keep the internal socket structure alive by returning positive feedback
        /// 
        /// |pkt|52  =  One | 0  =  pre |2=stayalive|0=ctr| #chnl | 0 | 2 | 0  |
        /// </summary>
        private void SendStayAlive()
        {
            if (teleDevice == null)
            {
                return;
            }

            Telegram tele = filter.Create((int)RemoteLoggerSetMessageType.StayAlive);//reply

            Bytes bytes = new Bytes();
            BytesWriter bytesWriter = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(bytesWriter);

            // Body: count then each stub's counter, in the same order as the InitData channels so
            // the client can pair them by index.
            writer.WriteIntAsShort(loggerStubs.Count);

            foreach (FullLoggerStub i in loggerStubs)
            {
                writer.WriteIntAsShort(i.Counter);
            }

            tele.Add(bytes);
            teleDevice.SendTelegram(tele);

            // Stamped only after a send; with no device the check in Cycle stays true and this is
            // tried on every cycle.
            this.msStayAlive = Timer.AgeMS;
        }    

        /// <summary>
        /// Accessor function for TelegramDevice
        /// </summary>
        public TelegramDevice TelegramDevice
        {
            get
            {
                return teleDevice;
            }
            set
            {
                SetTeleDevice(value);
            }
        }

        /// <summary>
        /// Sets the teleDevice and adds a new listener for new telegram arrival
        /// </summary>
        /// <param name="_teleDevice"></param>
        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            if (teleDevice == _teleDevice)
            {
                return;
            }

            if (teleDevice != null)
            {
                teleDevice.TelegramReceived -= new TelegramHandler(HandleTelegramReceived);
            }

            teleDevice = _teleDevice;
            // A null device throws here, since the handler is added without a null check.
            teleDevice.TelegramReceived += new TelegramHandler(HandleTelegramReceived);

            foreach (FullLoggerStub i in this.loggerStubs)
            {
                i.TelegramDevice = teleDevice;
            }
        }
        #endregion

        /// <summary>
        /// Listener for new telegram:
        /// 
        /// 1 - Check if the TelegramFilter matches the telegram - name, counter and channel
        /// 2 - Choose the correct reply for InitRequest, which is to send InitTelegram
        /// </summary>
        /// <param name="telegram"></param>
        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
            {
                return;
            }

            // The message kind is carried in the third head field; only InitRequest gets a reply.
            RemoteLoggerSetMessageType type = (RemoteLoggerSetMessageType)telegram.Head.three;

            switch (type)
            {
                case RemoteLoggerSetMessageType.InitRequest:
                    SendInitTelegram();
                    break;

                default:
                    break;
            }
        }
    }
}
