/*
 * Queues text commands for a GNSS receiver and sends them one at a time from timer callbacks.
 * Oem6Message holds either a GPSMessage or raw Bytes, plus a description, an ident and an ack id.
 * Oem6Device keeps two lists: messages parks GPSMessages until PortKnown, and msgQueue holds the
 * byte commands waiting to go out. HandleMessages feeds parked messages into msgQueue, and
 * HandleBytes pops msgQueue and raises BytesOut and MessageSent. Replies passed to OnGPSInfo drop
 * queued entries by ack id, while the settings methods build command strings and route them
 * through SendAscii. Initialise starts port polling, and repeated Cycle calls stop it and query
 * the version once the port is known.
 */
using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Degree = IXMETRA.Degree;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Constructed from a GPSMessage it has null bytes; constructed or Set from Bytes it has a null
    /// message, and IsBytes tells the two apart.
    /// </summary>
    public class Oem6Message : IComparable<Oem6Message>
    {
        #region Members - Private
        private GPSMessage message;
        private Bytes bytes;
        private string desc;
        private int ident;
        /// <summary>
        /// -1 means no ack id. RemoveMessage compares this value with the static Ident of a reply
        /// type.
        /// </summary>
        private int ackId = -1;
        #endregion

        #region Constructors
        public Oem6Message(GPSMessage _message, string _desc, int _ident) { message = _message; bytes = null; desc = _desc; ident = _ident; }
        public Oem6Message(Bytes _bytes, string _desc, int _ident) { Set(_bytes, _desc, _ident); }
        public Oem6Message(Bytes _bytes, string _desc, int _ident, int _ackID) { Set(_bytes, _desc, _ident, _ackID); }

        /// <summary>
        /// This overload leaves ackId untouched, so an entry that SendBytes reuses keeps the ack id
        /// it was first queued with.
        /// </summary>
        public void Set(Bytes _bytes, string _desc, int _ident)
        {
            message = null;
            bytes   = _bytes;
            desc    = _desc;
            ident   = _ident;
        }

        public void Set(Bytes _bytes, string _desc, int _ident, int _ackId)
        {
            message = null;
            bytes   = _bytes;
            desc    = _desc;
            ident   = _ident;
            ackId   = _ackId;
        }
        #endregion

        #region Methods - Public Override
        public override string ToString() { return bytes != null ? String.Format("{0} {1} {2} {3}", ident, desc, bytes.DirectString(), ackId) : String.Format("{0} {1} {2}", ident, desc, ackId); }
        #endregion

        #region Methods - Public Implementation
        /// <summary>
        /// Returns 1 when the descriptions are equal and -1 otherwise, and never 0. flushQueue does
        /// not use this method.
        /// </summary>
        public int CompareTo(Oem6Message that)
        {
            return Desc == that.Desc ? 1 : -1;
        }
        #endregion

        #region Properties - Public Read Only
        public bool          IsBytes { get { return bytes != null; } }
        public GPSMessage    Message { get { return message; } }
        public Bytes         Bytes   { get { return bytes;   } }
        public string        Desc    { get { return desc;    } }
        public int           Ident   { get { return ident;   } }
        #endregion

        #region Properties - Public
        public int AckId
        {
            get { return ackId;  }
            set { ackId = value; }
        }
        #endregion
    }

    public class Oem6Device
    {
        #region Constants
        public const string GetOK = "OK";
        /// <summary>
        /// Sent under ident 3 by both Cycle and RequestVersion, so a pending copy of one is
        /// replaced by the other.
        /// </summary>
        public const string getVersion = "LOG VERSIONB";
        #endregion

        #region Members - Private
        private BytesHandler bytesOut;
        private MessageHandler messageSent;
        private EventHandler requestPort;
        private EventHandler handleMessages;
        private EventHandler handleBytes;
        private EventHandler setupForQC;
        private EventHandler requestVersion;
        private Timer timer;
        private bool extEventOutput;
        private bool trackSVs = true;
        private int nSV;
        private string trackSVOutputStream = "Stream9";
        private string extEventOutputStream = "Stream7";
        /// <summary>
        /// Deferred GPSMessages in arrival order. HandleMessages drains the entry at index 0 once
        /// PortKnown.
        /// </summary>
        private List<Oem6Message> messages;
        /// <summary>
        /// Pending commands. Index 0 is the next to be sent, and SendBytes also inserts at index 0.
        /// </summary>
        private List<Oem6Message> msgQueue;
        /// <summary>
        /// The entry HandleBytes sent most recently. OnGPSInfo clears it when an acknowledge
        /// arrives.
        /// </summary>
        private Oem6Message lastSent;
        /// <summary>
        /// -1 marks "not yet recorded". The matching SetXxxElevMask method stores the first
        /// non-negative mask it sees.
        /// </summary>
        private int initPvtElevMask;
        private double initTrackingElevMask;
        private double initPSRElevMask;
        private double initPPPElevMask;
        # endregion


        /// <summary>
        /// Registers both queue drains on the shared timer, with arguments (0, 1000) and (500,
        /// 1000). Nothing is sent unless that timer runs.
        /// </summary>
        public Oem6Device(Timer _timer)
        {
            timer          = _timer;
            messages       = new List<Oem6Message>();
            msgQueue       = new List<Oem6Message>();
            handleMessages = new EventHandler(HandleMessages);
            handleBytes    = new EventHandler(HandleBytes);

            timer.AddRepeat(0, 1000, handleMessages);
            timer.AddRepeat(500, 1000, handleBytes);
            initPvtElevMask = -1;
            initTrackingElevMask = -1;
            initPSRElevMask = -1;
            initPPPElevMask = -1;
        }

        /// <summary>
        /// These forward to static members of Message, so every Oem6Device instance sees the same
        /// port state.
        /// </summary>
        public static string ControlPort { get { return Message.ControlPort; } set { Message.ControlPort = value; } }
        public static string DataPort { get { return Message.DataPort; } set { Message.DataPort = value; } }
        public static bool PortKnown { get { return Message.PortKnown; } }

        /// <summary>
        /// The null check makes repeated calls harmless: only one RequestPort poll is ever
        /// registered.
        /// </summary>
        public void Initialise()
        {
            // Establish listening port(s)
            if (requestPort == null)
            {
                requestPort = new EventHandler(RequestPort);
                timer.AddRepeat(1000, requestPort);
            }
        }
        
        /// <summary>
        /// Must be called repeatedly by the owner. The first call that finds polling active and
        /// PortKnown true removes the poll, nulls it so this block runs once, and queues the
        /// version query.
        /// </summary>
        public void Cycle()
        {
            if (requestPort != null && PortKnown)
            {
                timer.Remove(requestPort);
                requestPort = null;
                SendAscii(getVersion, "Query Module Info", 3);
            }
        }
        public void RequestVersion(object sender, EventArgs args)
        {
            SendAscii(getVersion, "Get WelteRex Receiver Version Settings", 3);
        }


        /// <summary>
        /// Runs on every poll tick until Cycle removes it. Because ident 11873 is not 2, each
        /// repeat overwrites the pending query instead of stacking copies.
        /// </summary>
        public void RequestPort(object sender, EventArgs args)
        {
            SendAscii("LOG SERIALCONFIGB ONCE", "Get COM Settings", 11873);
        }
        #region Methods - Public High-Level Interface: Old World
        /// <summary>
        /// Before the port is known, the message is parked in messages, and HandleMessages later
        /// calls back in here to encode and queue it.
        /// </summary>
        public void SendMessage(GPSMessage msg, string desc, int ident)
        {
            if (!PortKnown) { messages.Add(new Oem6Message(msg, desc, ident)); return; }
            SendBytes(msg.Encode(), desc, ident, -1);
        }

        public void SendAscii(string ascii, string desc, int ident)
        {
            SendAscii(ascii, desc, ident, -1);
        }

        /// <summary>
        /// ascii must be at least two characters long, or Substring throws. For example, "LOG
        /// VERSIONB" becomes "LOG VERSIONB\r\n", while a string already ending in CRLF is left as
        /// is.
        /// </summary>
        public void SendAscii(string ascii, string desc, int ident, int ackID)
        {
            // Ensure Crlf
            int l = ascii.Length;
            if (ascii.Substring(l - 2) != "\r\n") ascii += "\r\n";
            SendBytes(new Bytes(ascii), desc, ident, ackID);
        }

        /// <summary>
        /// Entries are inserted at the front and HandleBytes takes from the front, so the newest
        /// command goes out first. For example, SetPrecision queues 200, 105, 106, 107, 108, and
        /// HandleBytes sends them as 108, 107, 106, 105, then 200. Any non-2 ident can hold only
        /// one slot.
        /// </summary>
        public void SendBytes(Bytes _bytes, string desc, int ident, int ackID)
        {
            // Messages with ident 2 are always queued anew, every time
            if (ident != 2)
            {
                // If message already queued, replace it, otherwise we could end up with many copies in queue with no break for anything else
                foreach (Oem6Message msg in msgQueue) { if (msg.Ident == ident) { msg.Set(_bytes, desc, ident); return; } }  //<! this is the same message already queued, so just reuse that spot.
            }
            // Only new entries get ackID. The replace path above keeps the old one.
            msgQueue.Insert(0, new Oem6Message(_bytes, desc, ident, ackID));
        }

        /// <summary>
        /// Moves at most one parked message per tick, oldest first. The message is removed only
        /// after SendMessage has queued it.
        /// </summary>
        public void HandleMessages(object sender, EventArgs args)
        {
            if (messages.Count > 0 && PortKnown)
            {
                Oem6Message msg = messages[0];
                SendMessage(msg.Message, msg.Desc, msg.Ident);
                messages.RemoveAt(0);
            }
        }

        /// <summary>
        /// Sends at most one command per tick. The entry is removed before sending, so a handler
        /// that queues more bytes does not see it again.
        /// </summary>
        public void HandleBytes(object sender, EventArgs args)
        {
            if (msgQueue.Count > 0)
            {
                Oem6Message msg = msgQueue[0];
                msgQueue.RemoveAt(0);
                ActualSendBytes(msg.Bytes, msg.Desc, msg.Ident);
                lastSent = msg;
            }
        }
        #endregion
        #region Methods - Private 
        /// <summary>
        /// Copies each delegate into a local before the null check, so a subscriber removed in
        /// between cannot cause a null call. Raw bytes are delivered first, then a StdMessage
        /// carrying the description.
        /// </summary>
        private void ActualSendBytes(Bytes bytes, string desc, int ident)
        {
            BytesHandler handler1 = bytesOut;
            if (handler1 != null) handler1(bytes);
            MessageHandler handler2 = messageSent;
            if (handler2 != null) handler2(new StdMessage(desc, bytes));
        }

        /// <summary>
        /// Synchronized accessors lock the instance while subscribing or unsubscribing, so
        /// concurrent += and -= calls do not lose handlers.
        /// </summary>
        public event BytesHandler BytesOut { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add { bytesOut += value; } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove { bytesOut -= value; } }
        public event MessageHandler MessageSent { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] add { messageSent += value; } [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] remove { messageSent -= value; } }

        /// <summary>
        /// For each recognised reply type, removes the first queued command whose AckId equals that
        /// type's Ident. Entries queued with the default -1 match only if an Ident is -1. Any
        /// exception is swallowed, so a failing reply leaves the queue as it was.
        /// </summary>
        public void OnGPSInfo(GPSInfo info)
        {
            try
            {
                if (info is RxVersion) { RemoveMessage(RxVersion.Ident); }
                if (info is BestXYZ) { RemoveMessage(BestXYZ.Ident); }
                if (info is GGAQuality) { RemoveMessage(GGAQuality.Ident); }
                if (info is HeadingOffset) { RemoveMessage(HeadingOffset.Ident); }
                if (info is LogList) { RemoveMessage(LogList.Ident); }
                if (info is TrackStat) { RemoveMessage(TrackStat.Ident); }
                if (info is PPSControl) { RemoveMessage(PPSControl.Ident); }
                if (info is PPPControl) { RemoveMessage(PPPControl.Ident); }
                if (info is SBASControl) { RemoveMessage(SBASControl.Ident); }
                if (info is NMEAFORMAT) { RemoveMessage(NMEAFORMAT.Ident); }
                if (info is ElevationCutoff) { RemoveMessage(ElevationCutoff.Ident); }
                if (info is PSRELEVMASK) { RemoveMessage(PSRELEVMASK.Ident); }
                if (info is PPPELEVMASK) { RemoveMessage(PPPELEVMASK.Ident); }
                // An acknowledge clears lastSent, so a second acknowledge does nothing until
                // HandleBytes sends again. msgQueue is also replaced by a new de-duplicated list.
                if (info is Oem6Acknowledge && lastSent != null)
                {
                    msgQueue.Remove(lastSent);
                    msgQueue = flushQueue(msgQueue);
                    lastSent = null;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Removes duplicates
        /// </summary>
        public List<Oem6Message> flushQueue(List<Oem6Message> that)
        {
            // List.Contains uses Equals, which Oem6Message does not override, so only repeated
            // references to the same object are dropped. Two separate entries with equal content
            // both stay, and first occurrences keep their order.
            List<Oem6Message> msgQueueRef = new List<Oem6Message>();
            foreach (Oem6Message msg in that)
            {
                if (!msgQueueRef.Contains(msg))
                {
                    msgQueueRef.Add(msg);
                }
            }
            return msgQueueRef;
        }

        /// <summary>
        /// Returns after the first match, so removing inside the loop never skips an index, and
        /// later matches remain.
        /// </summary>
        private void RemoveMessage(int ackID)
        {
            for (int i = 0; i < msgQueue.Count; i++)
            {
                if (msgQueue[i].AckId == ackID)
                {
                    msgQueue.RemoveAt(i);
                    return;
                }
            }
        }
        #endregion 
        #region Methods - Public High-Level Settings Interface
        /// <summary>
        /// Does nothing if no port in ports has this Ident. SAVECONFIG is queued first, so the LOG
        /// and UNLOG commands queued after it sit ahead of it in msgQueue.
        /// </summary>
        public void UpdatePort(string port, Oem6Ports ports)
        {
            Oem6Port oem6Port = null;
            foreach (var p in ports) { if (p.Ident == port) { oem6Port = p as Oem6Port; break; } }
            if (oem6Port == null) return;
            SendAscii("SAVECONFIG", "Save config", 7);
            // Enumerate all NMEA message types and enable/disable this port from receiving these NMEA message types
            // Example: "LOG COM3 GPGGA X 1" -- enable GPGGA message output on port COM3 at interval 1 second
            // Example: "UNLOG COM3 GPGGA" -- disable GPGGA message output on port COM3
            foreach (var m in oem6Port)
            {
                // currentNMEAMsgs is static on Oem6Controller and is compared by name and port, so
                // it records which pairs are currently logged. This ensures LOG goes out once per
                // pair and UNLOG only for pairs that were logged.
                Oem6Controller.sNMEA nmeaLog;
                nmeaLog.cmd = m.Name;
                nmeaLog.port = port;
                string msgName = nmeaLog.cmd;
                int ident = 0;
                // Names not listed keep ident 0, the same slot GetPrecision uses, so a later
                // ident-0 command overwrites a pending one.
                switch (msgName)
                {
                    case "GGA": ident = 80; break;
                    case "GLL": ident = 81; break;
                    case "VTG": ident = 82; break;
                    case "ZDA": ident = 83; break;
                    case "GST": ident = 84; break;
                    case "GSA": ident = 85; break;
                    case "GSV": ident = 86; break;
                    case "GNS": ident = 87; break;
                    case "GRS": ident = 88; break;
                    case "RMC": ident = 89; break;
                }
                if (m.Name == "SVG" || m.Name == "ALM" || m.Name == "GGADP" || m.Name == "MSS")
                {
                    continue;               //<! we dont support these messages which would lead to errors in the streaming.
                }
           
                if (m.IsEnabled && m.IsSupported)
                {
                    if (!Oem6Controller.currentNMEAMsgs.Contains(nmeaLog))
                    {
                        // we are using a continuous stream indefinitely, if we want to disable we just stop the log
                        Oem6Controller.currentNMEAMsgs.Add(nmeaLog); 
                        // For port "COM1", name "GGA" and an interval of 1, this gives "LOG COM1
                        // GPGGA 1". SendAscii then appends CRLF.
                        string cmd = "LOG " + port + " GP" + msgName + " " + oem6Port.Interval;
                        string desc = "Set NMEA Output " + msgName;
                        SendAscii(cmd, desc, ident);
                    }
                }
                else if (Oem6Controller.currentNMEAMsgs.Contains(nmeaLog))
                {
                    // This message is not currently selected, so we stop it
                    Oem6Controller.currentNMEAMsgs.Remove(nmeaLog); //<! We no longer want to get these messages
                    string cmd = "UNLOG " + port + " GP" + msgName;
                    string desc = "Set NMEA Output " + msgName;
                    SendAscii(cmd, desc, ident);
                }
            }
        }

        /// <summary>
        /// Only logs the request when the port is found. No command is queued.
        /// </summary>
        public void UpdateNMEAInterval(string port, IPortsConfig ports, string interval)
        {
            Oem6Port oem6Port = null;
            foreach (var p in ports.Configs) { if (((IPort)p).Ident == port) { oem6Port = p as Oem6Port; break; } }
            if (oem6Port == null) return;

            Oem6App.Log("Requesting port output update", "Port " + port + " - " + interval, Lorlerix.API.Logging.EventType.SentDeviceMessage);
        }

        /// <summary>
        /// Any interval other than Hz0 enables the output. For example, a negative polarity at a
        /// nonzero interval gives "PPSCONTROL ENABLE NEGATIVE 1.0 2000". Since queuing is
        /// newest-first, PPSCONTROL goes out before SAVECONFIG.
        /// </summary>
        public void UpdatePPSParams(IPPSParameters pps)
        {
            string ppsControlStatus = (pps.Interval == PPSInterval.Hz0) ? "DISABLE" : "ENABLE";
            string ppsControlPolarity = (pps.Polarity == MarkerPolarity.Negative) ? "NEGATIVE" : "POSITIVE";
            string ppsControlPulseWidth = "1.0";
            string ppsControlEventDelay = "2000";
            string ppsControlParams = ppsControlStatus + " " + ppsControlPolarity + " " + ppsControlPulseWidth + " " + ppsControlEventDelay;
            string ppsControlCmd = "PPSCONTROL" + " " + ppsControlParams;
            // Ident 200 is shared with Persist, so a pending save from either one is reused.
            SendAscii("SAVECONFIG", "Save Config", 200);
            SendAscii(ppsControlCmd, "Set PPS parameters", 103);
        }

        public void RequestEphemerides() { }
        public void RequestAlmanac() { }
        public void SetRTCMAgeLimit(int value) { }

        #region Methods - Masking
        /// <summary>
        /// Records only the first call that finds the stored value below zero. A negative mask
        /// leaves the sentinel negative, so the next call records again. Nothing is sent to the
        /// receiver; the change is only logged.
        /// </summary>
        public void SetPvtElevMask(int mask, int zenith)
        {
            if (initPvtElevMask < 0) { initPvtElevMask = mask; }
            Oem6App.Log("Requested Solution elevation mask change", mask.ToString(), Lorlerix.API.Logging.EventType.SentDeviceMessage);
        }
        public void SetTrackingElevMask(double mask, int zenith)
        {
            if (initTrackingElevMask < 0) { initTrackingElevMask = mask; }
            Oem6App.Log("Requested tracking elevation mask change", mask.ToString(), Lorlerix.API.Logging.EventType.SentDeviceMessage);
        }
        public void SetPSRElevMask(double mask, int zenith)
        {
            if (initPSRElevMask < 0) { initPSRElevMask = mask; }
            Oem6App.Log("Requested PSR elevation mask change", mask.ToString(), Lorlerix.API.Logging.EventType.SentDeviceMessage);
        }

        public void SetPPPElevMask(double mask, int zenith)
        {
            if (initPPPElevMask < 0) { initPPPElevMask = mask; }
            Oem6App.Log("Requested PPP elevation mask change", mask.ToString(), Lorlerix.API.Logging.EventType.SentDeviceMessage);
        }
        #endregion
        #region Methods - NLB Settings
        /// <summary>
        /// Uses ident 0, the same slot as NMEA names not listed in UpdatePort.
        /// </summary>
        public void GetPrecision()
        {
            Oem6App.Log("Requested Precision update", "", Lorlerix.API.Logging.EventType.SentDeviceMessage);
            SendAscii("LOG LOGLISTB", "Get NMEA Precision", 0); //<! No IDENT (yet?) for this command.
        }

        /// <summary>
        /// Clamps precision to 5..8, so 9 becomes 8 and 3 becomes 5. At 6 the commands carry "11.6"
        /// for latitude, "12.6" for longitude and ".3" for altitude and undulation. Because queuing
        /// is newest-first, undulation goes out first and the save goes out last.
        /// </summary>
        public void SetPrecision(int precision)
        {
            string lat = null;
            string lon = null;
            if (precision > 8) precision = 8; else if (precision < 5) precision = 5; //<! Sanitize the precision range
            Oem6App.Log("Requested Precision change", precision, Lorlerix.API.Logging.EventType.SentDeviceMessage);
            switch (precision)
            {
                case 5: lat = "10."; lon = "11."; break;     // 5 total decimal places latitude, 5 total decimal places longitude, etc.
                case 6: lat = "11."; lon = "12."; break;
                case 7: lat = "12."; lon = "13."; break;
                case 8: lat = "13."; lon = "14."; break;
                default: lat = "10."; lon = "11."; break;    //<! for everything else use 5 (minimum)
            }
            Persist();
            SendAscii("NMEAFORMAT GGA_LATITUDE " + lat + precision, "Set NMEA Precision - Latitude", 105);
            SendAscii("NMEAFORMAT GGA_LONGITUDE " + lon + precision, "Set NMEA Precision - Longitude", 106);
            SendAscii("NMEAFORMAT GGA_ALTITUDE ." + (precision - 3), "Set NMEA Precision - Altitude", 107);
            SendAscii("NMEAFORMAT GGA_UNDULATION ." + (precision - 3), "Set NMEA Precision - Undulation", 108);
        }

        /// <summary>
        /// Only Xp2 and Xp9 are accepted; upper-casing gives "XP2" or "XP9". Any other value is
        /// logged as an error and nothing is queued.
        /// </summary>
        public void SetPPPType(PPPSolutionType pppType)
        {

            string ppsType = null;
            switch (pppType)
            {
                case PPPSolutionType.Xp2:
                case PPPSolutionType.Xp9: ppsType = pppType.ToString().ToUpper(); break;
            }
            if (ppsType != null)
            {
                Oem6App.Log("Requested PPP solution change", pppType, Lorlerix.API.Logging.EventType.SentDeviceMessage);
                SendAscii("PPPSOURCE " + ppsType, "Set PPP type", 18);
            }
            else Oem6App.Log("Invalid PPP solution change request", pppType, Lorlerix.API.Logging.EventType.Error);
        }

        public void SetDqi(uint dqi)
        {
            Oem6App.Log("Requested DQI change", dqi, Lorlerix.API.Logging.EventType.SentDeviceMessage);
            // The same dqi value fills both the OUT_OF_BOUNDS and PPP fields.
            SendAscii(String.Format("GGAQUALITYB 4 WAAS 2 PSRDIFF 2 OUT_OF_BOUNDS {0} PPP {1}", dqi, dqi), "Set DQI", 95);
        }


        public void SetSBASMode(string mode)
        {
            Oem6App.Log("Requested SBAS change", mode, Lorlerix.API.Logging.EventType.SentDeviceMessage);
            // Only the exact, case-sensitive string "True" enables SBAS, which matches
            // bool.ToString(). "true" or any other text disables it.
            SendAscii(String.Format("SBASCONTROL {0} ", (mode == "True") ? "ENABLE" : "DISABLE"), "Set SBAS Mode", 19);
        }

        // Set Constellation Channel Configuration
        public void SetConstellationChannel(uint channel)
        {
            Oem6App.Log("Requested Constellation channel change", channel, Lorlerix.API.Logging.EventType.SentDeviceMessage);
            // 1 selects configuration "1"; every other value, including 0, selects "2".
            SendAscii(String.Format("SELECTCHANCONFIG {0}", (channel == 1) ? "1" : "2"), "Set Constellation Channel", 96);
        }

        public void SetCom2DataInOut(string inputType)
        {
        }
        #endregion
        #region Methods - Configuration Settings
        public void SetRTCMv2Compatibility(string gloToD)
        {
        }

        #region Methods - Thresholds
        public void SetSNRMask(int mask)
        {
        }

        public void SetHDOP(int dop)
        {
        }

        public void SetPDOP(int dop)
        {
        }
        #endregion
        #region Methods - Com Rates
        public void SetCOM1BaudRate(string rate)
        {
            Oem6App.Log("Requested COM1 BaudRate change", rate, Lorlerix.API.Logging.EventType.SentDeviceMessage);
            SendAscii(String.Format("SERIALCONFIG COM1 {0} N 8 1 N OFF", rate), "Set COM1 BaudRate", 28);
        }

        /// <summary>
        /// COM1 and COM2 both use ident 28, so a pending COM1 change is overwritten in place by a
        /// later COM2 change before it is sent.
        /// </summary>
        public void SetCOM2BaudRate(string rate)
        {
            Oem6App.Log("Requested COM2 BaudRate change", rate, Lorlerix.API.Logging.EventType.SentDeviceMessage);
            SendAscii(String.Format("SERIALCONFIG COM2 {0} N 8 1 N OFF", rate), "Set COM2 BaudRate", 28);
        }
        #endregion
        #region Methods - Alignment
        public void SetHeadingAlignment(bool local)
        {
            Oem6App.Log("Requested Heading Alignment change", local, Lorlerix.API.Logging.EventType.SentDeviceMessage);
            // true sends "DUALANTENNAALIGN ENABLE 1 1" and false sends "DUALANTENNAALIGN DISABLE".
            SendAscii(String.Format("DUALANTENNAALIGN {0}", local ? "ENABLE 1 1" : "DISABLE"), "Set Heading alignment", 93);
        }

        public void SetHeadingOffset(Degree local)
        {
            Oem6App.Log("Requested Heading Alignment change", local, Lorlerix.API.Logging.EventType.SentDeviceMessage);
            SendAscii(String.Format("HEADINGOFFSET {0}", local.Value), "Set Heading offset", 94);
        }
        #endregion
        #endregion
        #endregion

        /// <summary>
        /// Ident 200 means repeated saves collapse into one pending entry until HandleBytes sends
        /// it.
        /// </summary>
        public void Persist()
        {
            SendAscii("SAVECONFIG", "Save Current Setup", 200);
        }

        #region Methods - NLB MessageOut
        public string TrackSVStreamControl { get { return trackSVOutputStream; } set { trackSVOutputStream=value; } }
        public string ExtEventStreamControl { get { return extEventOutputStream; } set { extEventOutputStream=value; } }

        /// <summary>
        /// These four methods only log, and only when the port is known.
        /// </summary>
        public void EnableSVTracking()
        {
            if (PortKnown)
            {
                Oem6App.Log("Enabling SV tracking", "", Lorlerix.API.Logging.EventType.SentDeviceMessage);     
                // Unsupported without NLB
            }
        }

        public void DisableSVTracking()
        {
            if (PortKnown)
            {
                Oem6App.Log("Disabling SV tracking", "", Lorlerix.API.Logging.EventType.SentDeviceMessage);
                // Unsupported without NLB
            }
        }

        public void EnableExtEvent()
        {
            if (PortKnown)
            {
                Oem6App.Log("Enabling external events", "", Lorlerix.API.Logging.EventType.SentDeviceMessage);
                // Unsupported without NLB
            }
        }

        public void DisableExtEvent()
        {
            if (PortKnown)
            {
                Oem6App.Log("Disabling external events", "", Lorlerix.API.Logging.EventType.SentDeviceMessage);
                // Unsupported without NLB
            }
        }
        #endregion

        #region Methods - NLB MessageOut Request State
        /// <summary>
        /// Registers itself as a repeating timer callback while the port is unknown, and removes
        /// itself on the first tick that finds the port known. The null checks stop it from being
        /// registered twice.
        /// </summary>
        public void SetupForQC(object sender, EventArgs args)
        {
            if (PortKnown) { if (setupForQC != null) { timer.Remove(setupForQC); setupForQC = null; } }
            else { if (setupForQC == null) { setupForQC = new EventHandler(SetupForQC); timer.AddRepeat(1000, setupForQC); } }
        }
        #endregion

        #region Methods - Track SVs
        /// <summary>
        /// The setter returns early when the value is unchanged, so SVTrackingChanged runs only on
        /// an actual change.
        /// </summary>
        public bool TrackSVs { get { return trackSVs; } set { if (trackSVs == value) return; trackSVs = value; SVTrackingChanged(); } }
        public void SVTrackingChanged()
        {
            // Unsupported without NLBs
            if (trackSVs) EnableSVTracking();
            else DisableSVTracking();
        }
        #endregion

        #region Methods - External Event Output 
        public bool ExtEvent { get { return extEventOutput; } set { if (extEventOutput == value) return; extEventOutput = value; ExtEventOutputChanged(); } }
        private void ExtEventOutputChanged()
        {
            // Unsupported without NLBs
            if (extEventOutput) EnableExtEvent();
            else DisableExtEvent();
        }
        #endregion

        #region Methods - Counts
        /// <summary>
        /// The null checks return 0 instead of throwing if a list is absent.
        /// </summary>
        public int MessagesCount { get { return messages != null ? messages.Count : 0; } }
        public int BytesMessageCount { get { return msgQueue != null ? msgQueue.Count : 0; } }
        #endregion

        /// <summary>
        /// Matches either alternative anywhere in the text, ignoring case. Multiline only affects ^
        /// and $, which this pattern does not use.
        /// </summary>
        static System.Text.RegularExpressions.Regex reReset = new System.Text.RegularExpressions.Regex("erst|exeResetReceiver", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

}
