/*
 * Merges three RTCM correction feeds (L-band, external RTCM and MF, each read from a localhost
 * client socket) into one output that goes to the GNSS receiver's data port and, if configured, to
 * a merged server port. Each stream's bytes go through its own parser, and every decoded message
 * is forwarded only if it came from the active stream and passes that stream's type filter. Its
 * timestamp is also recorded per stream and per solution kind. A timer cycle ages those timestamps
 * into Good, Warning or Error states, then picks the active stream by priority: PPP first, then
 * DGNSS on the internal streams, then MF DGNSS, else L-band. Moving between the internal streams
 * and MF also changes the receiver's interface mode over the control socket. The rtcmStream list
 * is indexed by Stream ordinals and each Status list by Solution ordinals, so those enum orders
 * must stay in step with the lists built in the constructors.
 */
namespace Lorlerix.Mmi.Proxies
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lorlerix.API;
    using Lorlerix.API.GNSSDevice;
    using Lorlerix.API.Tools;
    using IXMETRA.GNSS;
    using IXMETRA.IO;
    using IXMETRA.IO.RTCM;
    using RTCM = IXMETRA.IO.RTCM;

    /// <summary>
    /// RtcmStreamMergeDriver
    /// </summary>
    public class RtcmStreamMergeDriver
    {
        /// <summary>
        /// Set by the first decoded message on any stream, so the one-time receiver setup in
        /// Initialise runs once per driver instance.
        /// </summary>
        private bool initialised;

        /// <summary>
        /// Rolling sequence number stamped on each outgoing message header; it cycles 0 to 7.
        /// </summary>
        private int sequenceNumber;

        /// <summary>
        /// Health of one solution kind on one stream, derived in UpdateStatus from the age of its
        /// last update; Uninitialised is the state before any data or after its message types stop
        /// being allowed.
        /// </summary>
        public enum StreamStatus
        {
            Uninitialised, 

            Good,
            
            Warning,
            
            Error
        }

        /// <summary>
        /// The ordinal of each value is used directly as an index into rtcmStream, which the
        /// constructor fills in this same order.
        /// </summary>
        public enum Stream
        {
            LBAND, 
            
            XRTCM, 
            
            MF
        }

        /// <summary>
        /// Ordinals index each stream's Status list (all three) and LastPPP list (APEX and ULTRA
        /// only); STANDARD age comes from LastDGNSS instead.
        /// </summary>
        private enum Solution
        {
            APEX, 
            ULTRA, 
            STANDARD
        }

        /// <summary>
        /// Per-input state: its socket, parser and type filter, plus the timestamps and status that
        /// drive stream selection and the last accepted message used to re-prime the receiver after
        /// a switch.
        /// </summary>
        public class RTCMStream : IRTCMStream
        {
            private CheckedClientSocketDevice socket;

            private RTCM.Parser parser;

            private TypedRTCMFilter filter;

            /// <summary>
            /// Three entries indexed by Solution ordinal; a status is only rewritten by
            /// UpdateStatus once a timestamp exists.
            /// </summary>
            private List<StreamStatus> status;

            /// <summary>
            /// Two entries, APEX then ULTRA; GPSTime.Zero means no update seen yet, and
            /// UpdateStatus skips that case.
            /// </summary>
            private List<GPSTime> lastPPP;

            /// <summary>
            /// Keyed by reference station id so that UpdateStatus can average the age across all
            /// stations heard.
            /// </summary>
            private Dictionary<int, GPSTime> lastDGNSS;

            private RTCM.Message lastMsg;

            /// <summary>
            /// Until the demodulator reports allowed types, every stream accepts only types 1, 3,
            /// 9, 31 and 32. The L-band and external streams get their filters replaced later by
            /// UpdateRTCMTypes, and the MF stream keeps this default.
            /// </summary>
            public RTCMStream(Stream id)
            {
                this.parser = new RTCM.Parser();
                this.filter = new TypedRTCMFilter(new List<int> { 1, 3, 9, 31, 32 });
                this.status = new List<StreamStatus> { StreamStatus.Uninitialised, StreamStatus.Uninitialised, StreamStatus.Uninitialised };
                // Zero stamps mark both PPP solutions as never received, which keeps them out of
                // status ageing and PPP selection.
                this.lastPPP = new List<GPSTime> { GPSTime.Zero, GPSTime.Zero };
                this.lastDGNSS = new Dictionary<int, GPSTime>();

                int socketID = 0;

                // Each stream reads from a different configured local port; the external port is
                // stored as a string and converted here, so a malformed value throws during
                // construction.
                switch (id)
                {
                    case Stream.LBAND:
                        socketID = Mmi.Configuration.LBand.Settings.App.RTCM1Port;
                        break;
                    case Stream.XRTCM:
                        socketID = Convert.ToInt32(Mmi.Configuration.Settings.Instance.ExternalRtcmPort);
                        break;
                    case Stream.MF:
                        socketID = Mmi.Configuration.Iala.Settings.App.Data1Port;
                        break;
                    default:
                        break;
                }

                this.socket = new CheckedClientSocketDevice("localhost", socketID);
            }

            // Socket for RTCM data
            public CheckedClientSocketDevice Socket
            {
                get
                {
                    return this.socket;
                }
            }

            // Parser obj for converting socket bytes to RTCM messages
            public RTCM.Parser Parser
            {
                get
                {
                    return this.parser;
                }
            }

            // Filter object for parsing out the accepted RTCM types
            public TypedRTCMFilter Filter
            {
                get
                {
                    return this.filter;
                }

                set
                {
                    // The outgoing filter's types are cleared before it is replaced, so any other
                    // holder of the old filter reference sees it accept nothing.
                    this.filter.ClearTypes();
                    this.filter = value;
                }
            }

            // Status of the different variants of data within the stream
            // 0 - APEX
            // 1 - ULTRA
            // 2 - Diff
            public List<StreamStatus> Status
            {
                get
                {
                    return this.status;
                }

                set
                {
                    this.status = value;
                }
            }

            // Last update stamp for the Precise Point Data messages
            // 0 - APEX
            // 1 - ULTRA
            public List<GPSTime> LastPPP
            {
                get
                {
                    return this.lastPPP;
                }

                set
                {
                    this.lastPPP = value;
                }
            }

            // Last updated stamp for DGNSS messages
            // per Reference Station Id
            public Dictionary<int, GPSTime> LastDGNSS
            {
                get
                {
                    return this.lastDGNSS;
                }

                set
                {
                    this.lastDGNSS = value;
                }
            }

            // Cache of last valid RTCM message received
            // used for reapplying old data
            public RTCM.Message LastMsg
            {
                get
                {
                    return this.lastMsg;
                }

                set
                {
                    this.lastMsg = value;
                }
            }
        }

        /// <summary>
        /// Contract exposed for one input stream's state; RTCMStream is its only implementation
        /// here.
        /// </summary>
        public interface IRTCMStream
        {
            CheckedClientSocketDevice Socket { get; }
            RTCM.Parser Parser { get; }
            TypedRTCMFilter Filter { get; set; }

            List<StreamStatus> Status { get; set; }

            List<GPSTime> LastPPP { get; set; }

            Dictionary<int, GPSTime> LastDGNSS { get; set; }

            RTCM.Message LastMsg { get; set; }
        }

        /// <summary>
        /// Last set of allowed message types reported by the L-band demodulator, compared as a
        /// multiset to detect real changes.
        /// </summary>
        private List<int> lastTypes = new List<int>();

        /// <summary>
        /// Iteration order for status updates and socket cycling; it matches the Stream ordinals
        /// used as indices.
        /// </summary>
        private List<Stream> streams = new List<Stream> { Stream.LBAND, Stream.XRTCM, Stream.MF };

        private List<Solution> solutions = new List<Solution> { Solution.APEX, Solution.ULTRA, Solution.STANDARD };

        /// <summary>
        /// Age limits in seconds, compared against whole-second deltas in UpdateStatus. The PPP
        /// pair is used only while the receiver reports a converged or fixed PPP fix; otherwise the
        /// tighter standard pair applies.
        /// </summary>
        private int pppWarning = 100;

        private int pppError = 300;

        private int stndWarning = 60;

        private int stndError = 80;

        /// <summary>
        /// One entry per Stream value, in ordinal order.
        /// </summary>
        private List<RTCMStream> rtcmStream;

        // RTCM output port
        private ServerSocketDevice mergedRtcmSocket;

        // RTCM debug stream port
        private ServerSocketDevice debugSocket;

        // GNSS Data input socket
        private CheckedClientSocketDevice gnssDataSocket;

        // GNSS Control output socket
        private CheckedClientSocketDevice gnssControlSocket;

        // Output
        private Stream index;

        /// <summary>
        /// Stream that was active before the latest selection, used by ChangeInterfaceMode to
        /// detect crossings between internal and MF streams.
        /// </summary>
        private Stream previousIndex;

        private Solution pppMode;

        private GPSTime then;

        /// <summary>
        /// State passed by reference into every Encode call, together with was30, so it carries
        /// over from one outgoing message to the next.
        /// </summary>
        private bool was29;

        private bool was30;

        private EventHandler<RtcmTypesEventArgs> rtcmChanged;

        /// <summary>
        /// True when the allowed types include 56 or 57; exposed through MultiConst and raised in
        /// RtcmTypesEventArgs.
        /// </summary>
        bool multiConst;
        /// <summary>
        /// Holds the fix mode most recently read during PPP status ageing.
        /// </summary>
        private PositionMode solIsPpp;


        /// <summary>
        /// The streams are created in enum order, so positions 0, 1 and 2 below are LBAND, XRTCM
        /// and MF. The merged output and debug servers exist only when their port settings are
        /// non-empty, which is why every use of them is null-checked. Cycle is registered last,
        /// after all sockets and handlers are wired.
        /// </summary>
        public RtcmStreamMergeDriver(IXMETRA.Timer timer)
        {
            this.rtcmStream = new List<RTCMStream>();

            this.initialised = false;
            foreach (Stream idx in this.streams)
            {
                this.rtcmStream.Add(new RTCMStream(idx));
            }

            // Open merged RTCM output socket
            if (!string.IsNullOrEmpty(Configuration.Settings.Instance.MergedRtcmPort))
            {
                this.mergedRtcmSocket = new ServerSocketDevice(Convert.ToInt32(Mmi.Configuration.Settings.Instance.MergedRtcmPort));
            }

            // Open debug socket
            if (!string.IsNullOrEmpty(Configuration.Settings.Instance.SwitchDebugPort))
            {
                this.debugSocket = new ServerSocketDevice(Convert.ToInt32(Configuration.Settings.Instance.SwitchDebugPort));
            }

            // Attach to RTCM type changed events from LBand Services
            LBandDriver.Instance.Demodulator.RTCMMessageTypesChanged += this.rtcm_MessageTypesChanged;

            // Attach to PPP type change events from GNSS services
            GnssDriver.Instance.GNSSDevice.Control.PPPType.ValueChanged += this.pppType_ValueChanged;

            this.gnssDataSocket = new CheckedClientSocketDevice("localhost", Mmi.Configuration.GNSS.Settings.App.Data1Port);
            this.gnssControlSocket = new CheckedClientSocketDevice("localhost", Mmi.Configuration.GNSS.Settings.App.HostPort);

            // Add Parsing
            this.rtcmStream[0].Socket.OnBytes += this.lbandSocket_OnBytes;
            this.rtcmStream[1].Socket.OnBytes += this.extRtcmSocket_OnBytes;
            this.rtcmStream[2].Socket.OnBytes += this.ialaSocket_OnBytes;

            // Each parser reports decoded messages to its own handler, which forwards, records and
            // logs them for that stream.
            this.rtcmStream[0].Parser.MessageOut += this.lbandParser_MessageOut;
            this.rtcmStream[1].Parser.MessageOut += this.extRtcmParser_MessageOut;
            this.rtcmStream[2].Parser.MessageOut += this.ialaParser_MessageOut;

            solIsPpp = PositionMode.NONE;
            timer.AddCycle(this.Cycle);
        }

        /// <summary>
        /// Subscriptions are changed under a lock on the driver instance; handlers receive the
        /// multi-constellation flag each time the allowed types change.
        /// </summary>
        public event EventHandler<RtcmTypesEventArgs> rtcmChangedEvent
        {
            add
            {
                lock (this)
                {
                    this.rtcmChanged += value;
                }
            }

            remove
            {
                lock (this)
                {
                    this.rtcmChanged -= value;
                }
            }
        }

        public bool MultiConst
        {
            get
            {
                return multiConst;
            }
        }

        /// <summary>
        /// Bytes from each socket go to that stream's parser, which raises MessageOut once a full
        /// message is decoded.
        /// </summary>
        private void lbandSocket_OnBytes(Bytes bytes)
        {
            this.rtcmStream[(int)Stream.LBAND].Parser.Parse(bytes);
        }

        private void extRtcmSocket_OnBytes(Bytes bytes)
        {
            // External RTCM bytes are dropped unless the L-band demodulator reports access
            // enabled, so that stream then never gains timestamps and can never be selected.
            if (LBandDriver.Instance.Demodulator.AccessEnabled)
            {
                this.rtcmStream[(int)Stream.XRTCM].Parser.Parse(bytes);
            }
        }

        private void ialaSocket_OnBytes(Bytes bytes)
        {
            this.rtcmStream[(int)Stream.MF].Parser.Parse(bytes);
        }

        /// <summary>
        /// Every decoded message first triggers the one-time setup, is forwarded only if this
        /// stream is active and its filter accepts it, and then updates this stream's timestamps
        /// whether or not it was forwarded. The other two parser handlers follow the same steps for
        /// their own streams.
        /// </summary>
        private void lbandParser_MessageOut(object message)
        {
            RTCM.Message msg = message as RTCM.Message;
            if (msg != null)
            {
                this.Initialise(Stream.LBAND);

                if (this.index == Stream.LBAND)
                {
                    if (this.rtcmStream[(int)Stream.LBAND].Filter.AcceptMessage(msg))
                    {
                        this.SendBytes(msg);
                    }
                }

                // Runs for inactive streams too, so a standby stream keeps a current status and
                // can be chosen by the next switch.
                this.UpdateStream((int)Stream.LBAND, msg);

                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("RTCM Switch message received over: " + "LBAND" + "\r\n"));
                }
            }
        }

        /// <summary>
        /// Same steps as the L-band handler, applied to the external RTCM stream.
        /// </summary>
        private void extRtcmParser_MessageOut(object message)
        {
            RTCM.Message msg = message as RTCM.Message;
            if (msg != null)
            {
                this.Initialise(Stream.XRTCM);

                if (this.index == Stream.XRTCM)
                {
                    if (this.rtcmStream[(int)Stream.XRTCM].Filter.AcceptMessage(msg))
                    {
                        this.SendBytes(msg);
                    }
                }

                this.UpdateStream((int)Stream.XRTCM, msg);

                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("RTCM Switch message received over: " + "XRTCM" + "\r\n"));
                }
            }
        }

        /// <summary>
        /// Same steps as the L-band handler, applied to the MF stream.
        /// </summary>
        private void ialaParser_MessageOut(object message)
        {
            RTCM.Message msg = message as RTCM.Message;
            if (msg != null)
            {
                this.Initialise(Stream.MF);

                if (this.index == Stream.MF)
                {
                    if (this.rtcmStream[(int)Stream.MF].Filter.AcceptMessage(msg))
                    {
                        this.SendBytes(msg);
                    }
                }

                this.UpdateStream((int)Stream.MF, msg);

                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("RTCM Switch message received over: " + "MF" + "\r\n"));
                }
            }
        }

        /// <summary>
        /// Re-stamps the header sequence number, encodes the message into fresh bytes and sends
        /// them to the receiver's data port, then to the merged output port if one exists. A null
        /// message throws rather than sending nothing.
        /// </summary>
        private void SendBytes(RTCM.Message msg)
        {
            Bytes bytes = new IXMETRA.IO.Bytes();
            if (msg == null)
            {
                throw new ArgumentNullException("IXMETRA.IO.RTCM.Message", "RtcmStreamMerge: RTCM Message Cannot Be Null");
            }
            else
            {
                msg.Header.SequenceNumber = this.sequenceNumber;
                // Wraps after 7, so a message stamped 7 is followed by one stamped 0.
                this.sequenceNumber = (this.sequenceNumber + 1) % 8;

                msg.Encode(ref this.was29, ref this.was30, bytes, false, false);

                this.gnssDataSocket.SendBytes(bytes); // Send to GNSS

                if (this.mergedRtcmSocket != null)
                {
                    this.mergedRtcmSocket.SendBytes(bytes);
                }
            }
        }

        /// <summary>
        /// Fired when RTCM types are changed in the Demodulator
        /// </summary>
        private void rtcm_MessageTypesChanged()
        {
            // Copies the demodulator's list so later changes on that side cannot alter the stored
            // lastTypes.
            List<int> newTypes = new List<int>(LBandDriver.Instance.Demodulator.RTCMMessageTypes);

            if (this.debugSocket != null)
            {
                this.debugSocket.SendBytes(new Bytes("New Telegram received: " + String.Join(",", this.Stringify(newTypes)) + "\r\n"));
                this.debugSocket.SendBytes(new Bytes("Existing RTCM types: " + String.Join(",", this.Stringify(this.lastTypes)) + "\r\n"));
            }

            // Order and repeats are compared as a multiset, so a notice with the same types in
            // another order changes nothing and raises no event.
            if (!this.RTCMTypesAreEqual(this.lastTypes, newTypes))
            {
                this.lastTypes = new List<int>(newTypes.AsEnumerable());

                this.UpdateRTCMTypes();

                // Filters are rebuilt before the flag and event, so subscribers are notified only
                // after the new types already apply.
                this.updateOemSixModel();
            }
        }

        /// <summary>
        /// Recomputes multiConst from the stored types and raises the change event whenever types
        /// changed, even if the flag itself stays the same.
        /// </summary>
        private void updateOemSixModel()
        {            
            if (this.lastTypes.Contains(56) || this.lastTypes.Contains(57))
            {
                this.multiConst = true;
            }
            else
            {
                this.multiConst = false;
            }

            if (null != this.rtcmChanged)
            {
                this.rtcmChanged(this, new RtcmTypesEventArgs(this.multiConst));
            }
        }

        /// <summary>
        /// Applies the demodulator's allowed types as the filter of both internal streams, leaving
        /// MF on its default filter. For each family of types (PPP 38, 39, 50, 51; ULTRA 44, 48,
        /// 49; DGNSS 1, 3, 9, 31, 32) that no longer appears, the matching timestamps and status
        /// are reset and a cached message of that family is dropped, so it cannot be resent after a
        /// switch.
        /// </summary>
        private void UpdateRTCMTypes()
        {
            List<Stream> internalStreams = new List<Stream> { Stream.LBAND, Stream.XRTCM };
            List<int> pppTypes = new List<int> { 38, 39, 50, 51 };
            List<int> diffType = new List<int> { 44, 48, 49 };
            List<int> dgnssType = new List<int> { 1, 3, 9, 31, 32 };

            List<int> allowable = new List<int>(this.lastTypes);

            if (this.debugSocket != null)
            {
                this.debugSocket.SendBytes(new Bytes("Allowable RTCM Types updated: " + String.Join(",", this.Stringify(allowable)) + "\r\n"));
            }

            // Type 9 is allowed whenever type 1 is; for example allowed types {1, 31} become {1,
            // 9, 31}.
            if (allowable.Contains(1))
            {
                allowable.Add(9);
                allowable.Sort();
            }

            foreach (Stream stream in internalStreams)
            {
                int id = (int)stream;

                // Each stream gets its own filter instance, and the setter clears the previous one
                // first.
                this.rtcmStream[id].Filter = new TypedRTCMFilter(allowable);

                if (!this.ContainsAny(allowable, pppTypes))
                {
                    this.rtcmStream[id].LastPPP[(int)Solution.APEX] = GPSTime.Zero;
                    this.rtcmStream[id].Status[(int)Solution.APEX] = StreamStatus.Uninitialised;
                    if ((this.rtcmStream[id].LastMsg != null) && pppTypes.Contains(this.rtcmStream[id].LastMsg.GetType()))
                    {
                        this.rtcmStream[id].LastMsg = null;
                    }
                }

                if (!this.ContainsAny(allowable, diffType))
                {
                    this.rtcmStream[id].LastPPP[(int)Solution.ULTRA] = GPSTime.Zero;
                    this.rtcmStream[id].Status[(int)Solution.ULTRA] = StreamStatus.Uninitialised;
                    if ((this.rtcmStream[id].LastMsg != null) && diffType.Contains(this.rtcmStream[id].LastMsg.GetType()))
                    {
                        this.rtcmStream[id].LastMsg = null;
                    }
                }

                if (!this.ContainsAny(allowable, dgnssType))
                {
                    this.rtcmStream[id].LastDGNSS.Clear();
                    this.rtcmStream[id].Status[(int)Solution.STANDARD] = StreamStatus.Uninitialised;
                    if ((this.rtcmStream[id].LastMsg != null) && dgnssType.Contains(this.rtcmStream[id].LastMsg.GetType()))
                    {
                        this.rtcmStream[id].LastMsg = null;
                    }
                }
            }
        }

        /// <summary>
        /// Records the selected PPP mode: UltraTight maps to ULTRA and every other mode to APEX.
        /// </summary>
        private void pppType_ValueChanged(object sender, System.EventArgs e)
        {
            PPPSolutionType mode = GnssDriver.Instance.GNSSDevice.Control.PPPType.Value;

            if (mode == PPPSolutionType.UltraTight)
            {
                this.pppMode = Solution.ULTRA;
            }
            else
            {
                this.pppMode = Solution.APEX;
            }

            if (this.debugSocket != null)
            {
                this.debugSocket.SendBytes(new Bytes("PPP Mode updated to " + this.pppMode.ToString() + "\r\n"));
            }
        }

        /// <summary>
        /// Only the first call does anything. It sets COM1 to LORLERIX_RTCM, saves that
        /// configuration, makes the calling stream active and applies an interface change against
        /// the previous default. For example, if MF speaks first, the previous index is LBAND, so
        /// ChangeInterfaceMode then switches COM1 to RTCM; if L-band or external RTCM speaks first,
        /// no further change is sent.
        /// </summary>
        private void Initialise(Stream streamID)
        {
            if (this.initialised)
            {
                return;
            }

            if (this.debugSocket != null)
            {
                this.debugSocket.SendBytes(new Bytes("Initialising RTCM Switch to LORLERIX_RTCM" + "\r\n"));
            }

            // Set before the commands are sent, so messages arriving during setup do not repeat
            // it.
            this.initialised = true;
            this.gnssControlSocket.SendBytes(new Bytes("INTERFACEMODE COM1 LORLERIX_RTCM WELTEREX OFF" + "\r\n"));
            this.gnssControlSocket.SendBytes(new Bytes("SAVECONFIG" + "\r\n"));

            this.previousIndex = this.index;
            this.index = streamID;

            this.ChangeInterfaceMode(this.previousIndex);
        }

        /// <summary>
        /// Records the message header time for accepted messages. Types 39 and 51 stamp APEX, 44
        /// and 49 stamp ULTRA, and 1, 9 and 31 stamp their reference station. Any other accepted
        /// type only replaces the cached LastMsg.
        /// </summary>
        private void UpdateStream(int id, RTCM.Message msg)
        {
            if (this.rtcmStream[id].Filter.AcceptMessage(msg))
            {
                switch (msg.GetType())
                {
                    case 39:
                    case 51:
                        this.rtcmStream[id].LastPPP[(int)Solution.APEX] = msg.Header.GPSTime;
                        break;

                    case 44:
                    case 49:
                        this.rtcmStream[id].LastPPP[(int)Solution.ULTRA] = msg.Header.GPSTime;
                        break;

                    case 1:
                    case 9:
                    case 31:
                        // After the DGNSS state reached Error, stale stations are dropped so that
                        // their old times do not hold the average age above the limits once fresh
                        // data arrives.
                        if (this.rtcmStream[id].Status[(int)Solution.STANDARD] == StreamStatus.Error)
                        {
                            // Clear all previous updates, start fresh
                            this.rtcmStream[id].LastDGNSS.Clear();
                        }

                        if (this.rtcmStream[id].LastDGNSS.ContainsKey(msg.Header.StationID))
                        {
                            this.rtcmStream[id].LastDGNSS[msg.Header.StationID] = msg.Header.GPSTime;
                        }
                        else
                        {
                            this.rtcmStream[id].LastDGNSS.Add(msg.Header.StationID, msg.Header.GPSTime);
                        }

                        break;
                }

                // Cached even for types that set no timestamp, so SendLast replays whatever this
                // stream accepted most recently.
                this.rtcmStream[id].LastMsg = msg;
            }
        }

        /// <summary>
        /// Recomputes every stream's status for each solution from the age of its last update, then
        /// runs stream selection. A solution with no data keeps its previous status.
        /// </summary>
        private void UpdateStatus()
        {
            GPSTime now = this.Now();

            foreach (Stream stream in this.streams)
            {
                int id = (int)stream;
                foreach (Solution soln in this.solutions)
                {
                    int? delta = null;
                    // The PPP limits are the default; the branches below swap in the standard
                    // limits where they apply.
                    int warning = this.pppWarning;
                    int error = this.pppError;

                    switch (soln)
                    {
                        // In the case of APEX or ULTRA, care must be taken
                        // dependant on if the device is ALREADY using one or the other
                        // if the device is using a non-PPP solution, reset the target limits
                        // to those for a non-PPP mode (i.e. when switching from DGNSS or STANDALONE)
                        case Solution.APEX:
                        case Solution.ULTRA:
                            solIsPpp = GnssDriver.Instance.GNSSDevice.Position.FixInfo.Mode;

                            // Outside a converged or fixed PPP fix, PPP data is held to the
                            // standard limits (60 s and 80 s instead of 100 s and 300 s).
                            if (solIsPpp != PositionMode.PPP_CNVG && 
                                solIsPpp != PositionMode.PPP_FIXD)
                            {
                                warning = this.stndWarning;
                                error = this.stndError;
                            }

                            if (this.rtcmStream[id].LastPPP[(int)soln].IsZero) 
                            {
                                // Inside the switch this continue moves on to the next solution,
                                // skipping the status update entirely.
                                continue;
                            }

                            // Whole seconds since the last PPP update; for example a stamp 150 s
                            // old gives Warning with PPP limits but Error with standard limits.
                            delta = (int)(now - this.rtcmStream[id].LastPPP[(int)soln]).TotalSeconds;
                            break;

                        case Solution.STANDARD:
                            if ((this.rtcmStream[id].LastDGNSS.Values.Count == 0))
                            {
                                // Don't update unless we've got DGNSS section
                                continue;
                            }

                            warning = this.stndWarning;
                            error = this.stndError;

                            // Work out average delta over the reference station messages
                            int avg = 0;
                            // Sums per-station ages and divides with integer division; for example
                            // ages 10, 20 and 45 give 75 / 3 = 25 s, which is Good.
                            foreach (var gps in this.rtcmStream[id].LastDGNSS.Values)
                            {
                                avg += (int)(now - gps).TotalSeconds;
                            }

                            delta = avg / this.rtcmStream[id].LastDGNSS.Values.Count;

                            break;

                        default:
                            break;
                    }

                    if (delta.HasValue)
                    {
                        // The boundaries are inclusive: a delta equal to the warning limit is
                        // still Good, and one equal to the error limit is still Warning.
                        if (delta <= warning)
                        {
                            this.rtcmStream[id].Status[(int)soln] = StreamStatus.Good;
                        }
                        else if (delta > warning && delta <= error)
                        {
                            this.rtcmStream[id].Status[(int)soln] = StreamStatus.Warning;
                        }
                        else
                        {
                            this.rtcmStream[id].Status[(int)soln] = StreamStatus.Error;
                        }

                        if (this.debugSocket != null)
                        {
                            this.debugSocket.SendBytes(new Bytes("RTCM stream " + (Stream)id + " in state: " + this.rtcmStream[id].Status[(int)soln] + "\r\n"));
                        }
                    }
                }
            }

            // Selection runs on every status pass, so the active stream can change once per timer
            // cycle.
            this.Switch();
        }

        /// <summary>
        /// Tries PPP, then internal DGNSS, then MF, each of which sets index only when it succeeds.
        /// If all fail, L-band becomes active without replaying a cached message. The interface
        /// mode is then adjusted against the stream active before this call, because failed checks
        /// leave index and previousIndex unchanged.
        /// </summary>
        private void Switch()
        {
            this.previousIndex = this.index;
            // If PPP requested, remove previous, and switch to new one
            bool pppSwitchOk = this.CheckLorlerixPPP();

            // Else --> If DGNSS requested, remove, and switch to new one
            if (!pppSwitchOk)
            {
                pppSwitchOk = this.CheckLorlerixDGNSS();
            }

            // Else --> if requested remove, and switch to new one
            if (!pppSwitchOk)
            {
                pppSwitchOk = this.CheckThirdParty();
            }

            if (!pppSwitchOk)
            {
                this.index = Stream.LBAND;
            }

            this.ChangeInterfaceMode(this.previousIndex);
        }

        /// <summary>
        /// Reads the receiver's PPP mode directly (UltraTight maps to ULTRA, anything else to APEX)
        /// and picks the first stream with non-zero data in this order: L-band Good, external Good,
        /// L-band Warning, external Warning. If the chosen stream differs from the active one, its
        /// cached message is resent at once.
        /// </summary>
        private bool CheckLorlerixPPP()
        {
            this.previousIndex = this.index;

            Solution? soln = null;
            PPPSolutionType mode = GnssDriver.Instance.GNSSDevice.Control.PPPType.Value;
            if (mode == PPPSolutionType.UltraTight)
            {
                soln = Solution.ULTRA;
            }
            else
            {
                soln = Solution.APEX;
            }


            if (!soln.HasValue)
            {
                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("ERROR: Could not detect current PPP Mode, unable to validate PPP" + "\r\n"));
                }

                return false;
            }
            
            // LBand PPP
            GPSTime lastLBand = this.rtcmStream[(int)Stream.LBAND].LastPPP[(int)soln];
            if ((!lastLBand.IsZero) && (this.rtcmStream[(int)Stream.LBAND].Status[(int)soln] == StreamStatus.Good))
            {
                this.index = Stream.LBAND;

                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("LBAND PPP in state: GOOD" + "\r\n"));
                }
            }
            // External RTCM PPP
            else
            {
                GPSTime lastExt = this.rtcmStream[(int)Stream.XRTCM].LastPPP[(int)soln];
                if ((!lastExt.IsZero) && (this.rtcmStream[(int)Stream.XRTCM].Status[(int)soln] == StreamStatus.Good))
                {
                    this.index = Stream.XRTCM;
                    if (this.debugSocket != null)
                    {
                        this.debugSocket.SendBytes(new Bytes("XRTCM PPP in state: GOOD" + "\r\n"));
                    }
                }
                else 
                {
                    // A Good stream on either input wins over a Warning one, even when the Warning
                    // stream is L-band.
                    lastLBand = this.rtcmStream[(int)Stream.LBAND].LastPPP[(int)soln];
                    if ((!lastLBand.IsZero) && (this.rtcmStream[(int)Stream.LBAND].Status[(int)soln] == StreamStatus.Warning))
                    {
                        this.index = Stream.LBAND;

                        if (this.debugSocket != null)
                        {
                            this.debugSocket.SendBytes(new Bytes("LBAND PPP in state: WARNING" + "\r\n"));
                        }
                    }
                    else
                    {
                        lastExt = this.rtcmStream[(int)Stream.XRTCM].LastPPP[(int)soln];
                        if ((!lastExt.IsZero) && (this.rtcmStream[(int)Stream.XRTCM].Status[(int)soln] == StreamStatus.Warning))
                        {
                            this.index = Stream.XRTCM;
                            if (this.debugSocket != null)
                            {
                                this.debugSocket.SendBytes(new Bytes("XRTCM PPP in state: WARNING" + "\r\n"));
                            }
                        }
                        else 
                        {
                            if (this.debugSocket != null)
                            {
                                this.debugSocket.SendBytes(new Bytes("LBAND PPP in state: " + (this.rtcmStream[(int)Stream.LBAND].LastPPP[(int)soln].IsZero ? "UNINITIALISED" : "ERROR") + "\r\n"));
                                this.debugSocket.SendBytes(new Bytes("XRTCM PPP in state: " + (this.rtcmStream[(int)Stream.XRTCM].LastPPP[(int)soln].IsZero ? "UNINITIALISED" : "ERROR") + "\r\n"));
                            }

                            return false;
                        }
                    }
                }
            }

            // Replaying is skipped when the active stream is kept, so a steady selection resends
            // nothing.
            if (this.previousIndex != this.index)
            {
                this.SendLast((int)this.index);
            }
            
            return true;
        }

        /// <summary>
        /// Same priority as PPP but on the STANDARD status: L-band Good, external Good, L-band
        /// Warning, external Warning. A stream needs at least one recorded station to qualify.
        /// </summary>
        private bool CheckLorlerixDGNSS()
        {
            this.previousIndex = this.index;

            int soln = (int)Solution.STANDARD;
            if ((this.rtcmStream[(int)Stream.LBAND].LastDGNSS.Values.Count != 0) 
                    && (this.rtcmStream[(int)Stream.LBAND].Status[soln] == StreamStatus.Good))
            {
                this.index = Stream.LBAND;

                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("LBAND DGNSS in state: GOOD" + "\r\n"));
                }
            }
            else if ((this.rtcmStream[(int)Stream.XRTCM].LastDGNSS.Values.Count != 0) 
                    && (this.rtcmStream[(int)Stream.XRTCM].Status[soln] == StreamStatus.Good))
            {
                this.index = Stream.XRTCM;

                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("XRTCM DGNSS in state: GOOD" + "\r\n"));
                }
            }
            else if ((this.rtcmStream[(int)Stream.LBAND].LastDGNSS.Values.Count != 0) 
                    && (this.rtcmStream[(int)Stream.LBAND].Status[soln] == StreamStatus.Warning))
            {
                this.index = Stream.LBAND;

                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("LBAND DGNSS in state: WARNING" + "\r\n"));
                }
            }
            else if ((this.rtcmStream[(int)Stream.XRTCM].LastDGNSS.Values.Count != 0)
                    && (this.rtcmStream[(int)Stream.XRTCM].Status[soln] == StreamStatus.Warning))
            {
                this.index = Stream.XRTCM;
                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("XRTCM DGNSS in state: WARNING" + "\r\n"));
                }
            }
            else
            {
                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("LBAND DGNSS in state: " + (this.rtcmStream[(int)Stream.LBAND].LastDGNSS.Values.Count == 0 ? "UNINITIALISED" : "ERROR") + "\r\n"));
                    this.debugSocket.SendBytes(new Bytes("XRTCM DGNSS in state: " + (this.rtcmStream[(int)Stream.XRTCM].LastDGNSS.Values.Count == 0 ? "UNINITIALISED" : "ERROR") + "\r\n"));
                }

                return false;
            }

            if (this.previousIndex != this.index)
            {
                this.SendLast((int)this.index);
            }

            return true;
        }

        /// <summary>
        /// MF is used when it has station data whose status is Good or Warning; it is never ranked
        /// against the internal streams here, since it is only tried after both internal checks
        /// have failed.
        /// </summary>
        private bool CheckThirdParty()
        {
            this.previousIndex = this.index;

            int soln = (int)Solution.STANDARD;

            // Have Data
            if ((this.rtcmStream[(int)Stream.MF].LastDGNSS.Values.Count != 0) &&
                ((this.rtcmStream[(int)Stream.MF].Status[soln] == StreamStatus.Good) ||
                 (this.rtcmStream[(int)Stream.MF].Status[soln] == StreamStatus.Warning)))
            {
                this.index = Stream.MF;
                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("MF DGNSS in state: " + this.rtcmStream[(int)Stream.MF].Status[soln] + "\r\n"));
                }
            }
            else
            {
                if (this.debugSocket != null)
                {
                    this.debugSocket.SendBytes(new Bytes("MF DGNSS in state: " + (this.rtcmStream[(int)Stream.MF].LastDGNSS.Values.Count == 0 ? "UNINITIALISED" : "ERROR") + "\r\n"));
                }

                return false;
            }

            if (this.previousIndex != this.index)
            {
                this.SendLast((int)this.index);
            }

            return true;
        }

        /// <summary>
        /// Resends the given stream's last accepted message, if any, with a fresh sequence number.
        /// </summary>
        private void SendLast(int id)
        {
            if (this.rtcmStream[id].LastMsg != null)
            {
                this.SendBytes(this.rtcmStream[id].LastMsg);
            }
        }

        /// <summary>
        /// Switches the GNSS interface mode when moving between internal and MF streams
        /// </summary>
        private void ChangeInterfaceMode(Stream previous)
        {
            List<Stream> internalStreams = new List<Stream> { Stream.LBAND, Stream.XRTCM };

            string newMode = null;
            if (internalStreams.Contains(this.index) && previous == Stream.MF)
            {
                newMode = "LORLERIX_RTCM";
            }
            else if (this.index == Stream.MF && internalStreams.Contains(previous))
            {
                newMode = "RTCM";
            }
            else
            {
                return;
            }

            // The chosen mode is stored in settings, and the command below reads it back from
            // there.
            Mmi.Configuration.Settings.Instance.InterfaceMode = newMode;

            if (newMode != null)
            {
                this.gnssControlSocket.SendBytes(new Bytes("INTERFACEMODE COM1 " + Mmi.Configuration.Settings.Instance.InterfaceMode + " WELTEREX OFF" + "\r\n"));
                // Blocks the calling thread (the timer cycle or a parser callback) for one second
                // between the mode command and SAVECONFIG.
                System.Threading.Thread.Sleep(1000);
                this.gnssControlSocket.SendBytes(new Bytes("SAVECONFIG" + "\r\n"));
            }

            if (this.debugSocket != null)
            {
                this.debugSocket.SendBytes(new Bytes("RTCM Switch settings updated: " + newMode + "\r\n"));
            }
        }

        /// <summary>
        /// Turns each number into its decimal string so String.Join can list them in debug lines.
        /// </summary>
        private string[] Stringify(List<int> lst)
        {
            List<string> strings = new List<string>();

            foreach (int item in lst)
            {
                strings.Add(Convert.ToString(item));
            }

            return strings.ToArray();
        }

        /// <summary>
        /// True as soon as any needle is found; an empty needle list gives false.
        /// </summary>
        private bool ContainsAny(List<int> haystack, List<int> needles)
        {
            foreach (int item in needles)
            {
                if (haystack.Contains(item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts each item of the first list, then decrements for the second. An item missing from
        /// the first returns false at once, and the result is true only if every count ends at
        /// zero. For example {1,1,3} and {3,1,1} are equal, but {1,3} and {1,3,3} are not, because
        /// 3 ends at -1.
        /// </summary>
        public bool RTCMTypesAreEqual<T>(IEnumerable<T> list1, IEnumerable<T> list2)
        {
            var cnt = new Dictionary<T, int>();

            foreach (T s in list1)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]++;
                }
                else
                {
                    cnt.Add(s, 1);
                }
            }

            foreach (T s in list2)
            {
                if (cnt.ContainsKey(s))
                {
                    cnt[s]--;
                }
                else
                {
                    return false;
                }
            }

            return cnt.Values.All(c => c == 0);
        }

        /// <summary>
        /// Local clock time converted to UTC and then to GPS time, used for all age and heartbeat
        /// calculations.
        /// </summary>
        private GPSTime Now()
        {
            return IXMETRA.GNSS.GPSTime.FromUTC(System.DateTime.Now.ToUniversalTime());
        }

        /// <summary>
        /// Timer callback. Status ageing and stream selection run first, then every socket's Cycle
        /// is driven, the input sockets before the output and control ones.
        /// </summary>
        private void Cycle(object sender, EventArgs args)
        {
            this.UpdateStatus();

            foreach (Stream stream in this.streams)
            {
                this.rtcmStream[(int)stream].Socket.Cycle();
            }

            this.gnssDataSocket.Cycle();
            this.gnssControlSocket.Cycle();

            if (this.mergedRtcmSocket != null)
            {
                this.mergedRtcmSocket.Cycle();
            }

            if (this.debugSocket != null)
            {
                this.debugSocket.Cycle();
                // Once at least a second has passed since the last heartbeat, the debug port gets
                // the current time and active stream.
                if ((this.Now() - this.then).TotalSeconds >= 1)
                {
                    this.then = this.Now();
                    this.debugSocket.SendBytes(new Bytes(this.Now().ToString() + "-> " + this.index.ToString() + "\r\n"));
                }
            }
        }
    }

    /// <summary>
    /// Carries the multi-constellation flag computed from the allowed RTCM types to
    /// rtcmChangedEvent subscribers.
    /// </summary>
    public class RtcmTypesEventArgs : EventArgs
    {
        private bool multiConst;

        public RtcmTypesEventArgs(bool multiConst)
        {
            this.multiConst = multiConst;
        }

        public bool MultiConst
        {
            get
            {
                return this.multiConst;
            }
        }
    }
}
