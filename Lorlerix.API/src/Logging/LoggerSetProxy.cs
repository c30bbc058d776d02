using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace Lorlerix.API.Logging
{
    /// <summary>
    /// Full definition of the structure is defined in LoggerSetStub class
    /// </summary>
    public class LoggerSetProxy : ILoggerSet
    {
        #region Constants
        public const int InitRequestInterval = 2000;
        public const int ControlID = 0;
        #endregion

        #region Private Members
        private EventHandler definitionChanged;
        private double lastInitRequestSentTime;
        private bool isDefined;
        private int counter;
        private List<FullLoggerProxy> loggers;
        private TelegramDevice teleDevice;
        private TelegramFilter filter;
        private Timer timer;
        #endregion

        #region Constructors
        /// <summary>
        /// Constructor
        /// 
        /// 1 - Registers the cycle with the Timer object
        /// 2 - Instantiates a telegram filter by creating a telegram to write to
        /// </summary>
        /// <param name="_timer"></param>
        public LoggerSetProxy(Timer _timer)
        {
            _timer.AddCycle(this.Cycle);

            filter = new TelegramFilter((int)SocketIdMessageType.Logging, ControlID);

            loggers = new List<FullLoggerProxy>();

            isDefined = false;
        }
        #endregion

        /// <summary>
        /// Vital method which runs continuously to keep the structure alive
        /// While the client is not defined, it continues to send an InitRequest, as defined in SendInitRequest()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void Cycle(object sender, EventArgs args)
        {
            if (!isDefined)
            {
                // Resends every 2000 ms while undefined; once defined, no more requests are sent
                // even if the link later drops.
                if (Timer.AgeMS - lastInitRequestSentTime < InitRequestInterval)
                {
                    return;
                }

                SendInitRequest();
            }
        }

        /// <summary>
        /// If not defined, send InitRequest telegram, which is sent within the TelegramDevice
        /// If not found it exits...
        /// </summary>
        private void SendInitRequest()
        {
            if (teleDevice == null)
            {
                // The time is stamped even when there is no device, so the retry still waits the
                // full interval.
                lastInitRequestSentTime = Timer.AgeMS;
                return;
            }

            Telegram tele = filter.Create((int)RemoteLoggerSetMessageType.InitRequest);
            teleDevice.SendTelegram(tele);
            tele = null;
            lastInitRequestSentTime = Timer.AgeMS;
        }

        /// <summary>
        /// method for collection of loggers
        /// </summary>
        public int Count
        {
            get
            {
                return loggers.Count;
            }
        }

        /// <summary>
        /// method for collection of loggers
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ILogger this[int index]
        {

            get { return loggers[index]; }
        }

        /// <summary>
        /// method for collection of loggers
        /// </summary>
        /// <returns></returns>
        public IEnumerator<ILogger> GetEnumerator()
        {
            foreach (FullLoggerProxy i in loggers)
            {
                yield return i;
            }
        }

        /// <summary>
        /// necessary when inheriting IEnumerable
        /// </summary>
        /// <returns></returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Accessor function for TelegramPacket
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
        /// Setter for TelegramPacket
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
            teleDevice.TelegramReceived += new TelegramHandler(HandleTelegramReceived);
        }

        /// <summary>
        /// When a new packet is received, calls the method corresponding to the packet. 
        /// It is checked against the packetName/counter/channel.
        /// </summary>
        /// <param name="telegram"></param>
        private void HandleTelegramReceived(Telegram telegram)
        {
            if (!filter.Matches(telegram))
            {
                return;
            }

            RemoteLoggerSetMessageType type = (RemoteLoggerSetMessageType)telegram.Head.three;

            switch (type)
            {
                case RemoteLoggerSetMessageType.StayAlive:
                    HandleStayAlive(telegram.Body);
                    break;

                case RemoteLoggerSetMessageType.InitData:
                    HandleInitData(telegram.Body);
                    break;
            }
        }

        /// <summary>
        /// Received message back to keep the client alive
        /// </summary>
        /// <param name="bytes"></param>
        private void HandleStayAlive(Bytes bytes)
        {
            BytesReader bytesReader = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(bytesReader);

            try
            {
                // Entries are applied by position, so a count larger than the local loggers list
                // throws and the rest is dropped silently.
                int n = reader.ReadInt16();

                for (int i = 0; i < n; i++)
                {
                    int num = reader.ReadInt16();
                    loggers[i].ReceiveStayAlive(num);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Received message - setups all logger instances, ready for receiving buffered data
        /// </summary>
        /// <param name="bytes"></param>
        private void HandleInitData(Bytes bytes)
        {
            BytesReader bytesReader = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(bytesReader);

            // Field order must match LoggerSetStub.SendInitTelegram: counter first, then logger
            // count.
            int n = -1;
            int count = -1;

            try
            {
                count = reader.ReadInt16();
                n = reader.ReadInt16();
            }
            catch (Exception)
            {
                return;
            }

            // Repeated InitData with the same counter is ignored once defined; a new counter
            // rebuilds the list.
            if (isDefined && counter == count)
            {
                return;
            }

            counter = count;

            // The list is cleared before parsing, so a body that fails part way leaves only the
            // loggers read so far.
            loggers.Clear();

            for (int i = 0; i < n; i++)
            {
                FullLoggerProxy logger = new FullLoggerProxy();

                logger.IsStandAlone = false;
                logger.TelegramDevice = teleDevice;

                try
                {
                    logger.Channel = reader.ReadInt16();
                    logger.ReadDefinitions(reader);
                }
                catch (Exception)
                {
                    if (logger != null)
                    {
                        // The half-read logger is detached from the device so it does not keep
                        // receiving.
                        logger.TelegramDevice = null;
                    }

                    // A failed read leaves isDefined unchanged, so an undefined proxy keeps
                    // sending InitRequest.
                    return;
                }

                loggers.Add(logger);
            }

            // DefinitionChanged fires only on the first definition, not when a later InitData
            // rebuilds the loggers.
            if (isDefined)
            {
                return;
            }

            this.isDefined = true;

            EventHandler handler = this.definitionChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Method which returns a static method object
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ALFStaticData GetStaticDataMethod(int index)
        {
            // Index must be in range of the current loggers; it can change after a later InitData.
            return new ALFStaticData(loggers[index].GetStaticData);
        }

        /// <summary>
        /// If the definition is defined
        /// </summary>
        public bool IsDefined
        {
            get { return isDefined; }
        }

        /// <summary>
        /// Updated when the definition has changed
        /// </summary>
        public event EventHandler DefinitionChanged
        {
            // Synchronized accessors lock the instance while a handler is added or removed.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { definitionChanged += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { definitionChanged -= value; }
        }
    }

    /// <summary>
    /// Standard class for logger set
    /// </summary>
    public class StdLoggerSet : ILoggerSet
    {
        private List<ILogger> loggers = new List<ILogger>();

        public StdLoggerSet()
        {
        }

        public StdLoggerSet(IEnumerable<ILogger> initialLoggers)
        {
            this.Add(initialLoggers);
        }

        public void Add(ILogger logger)
        {
            loggers.Add(logger);
        }

        public void Add(IEnumerable<ILogger> loggers)
        {
            this.loggers.AddRange(loggers);
        }

        #region Collection methods - IArray<ILogger>
        public int Count
        {
            get { return loggers.Count; }
        }

        public ILogger this[int index]
        {
            get { return loggers[index]; }
        }

        public IEnumerator<ILogger> GetEnumerator()
        {
            return loggers.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return loggers.GetEnumerator();
        }
        #endregion
    }
}
