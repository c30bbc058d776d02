using System;
using System.IO;
using System.Runtime.CompilerServices;

using IXMETRA;
using IXMETRA.GNSS;
using IXMETRA.IO;
using IXMETRA.IO.RTCM;


namespace Lorlerix.API
{
    // =================================================================================================================
    /// <summary>
    /// Watchdog class, for status monitoring
    /// </summary>
    public class WatchDogBase : IWatchDog
    {
    // -----------------------------------------------------------------------------------------------------------------
    #region Fields
        private WatchDogLink link;
        private String[] statusCodes;
        private int status;
        private DateTime statusReceivedAt;
        public event EventHandler LinkChanged;
        public event EventHandler IsConnectedChanged;
        public event EventHandler StatusChanged;
        public event EventHandler StatusUpdated;
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Constructor
        public WatchDogBase(bool isDirect)
        {
			link = isDirect ? WatchDogLink.Direct : WatchDogLink.NotConnected;
            statusCodes = null;
            status = -1;
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Accessing
        /// <summary>
        /// True if watchdog is direct
        /// </summary>
        public Boolean IsDirect
        {
            get { return link == WatchDogLink.Direct; }
        }
        public WatchDogLink Link
        {
            get { return link; }
        }
        /// <summary>
        /// True if watchdog is connected
        /// </summary>
        public Boolean IsConnected
        {
            get { return link == WatchDogLink.Connected; }
            set { SetConnected(value); }
        }
        /// <summary>
        /// Set watchdog connection
        /// </summary>
        /// <param name="value"></param>
        public void SetConnected(Boolean value)
        {
            // A direct link has no connection state, so connect and disconnect requests are
            // ignored and Link stays Direct.
            if (IsDirect) return;
            Boolean state = IsConnected;
            if (state == value) return;
            state = value;
            link = state ? WatchDogLink.Connected : WatchDogLink.NotConnected;
            // Both events fire only on a real change. Since the new value differs from the old
            // one, state here equals the new value.
            if (IsConnectedChanged != null) IsConnectedChanged(this, new IXMETRA.ValueArgs<bool>(state));
            if (LinkChanged != null)
            {
                LinkChanged(this, new IXMETRA.ValueArgs<WatchDogLink>(link));
            }
        }
        /// <summary>
        /// Assign status codes
        /// </summary>
        /// <param name="codes"></param>
        public void SetStatusCodes(String[] codes)
        {
            statusCodes = codes;
        }
        /// <summary>
        /// Status codes. Use altStatusCodes - BC specific .bin version 
        /// </summary>
        public String[] StatusCodes
        {
            get { return statusCodes; }
        }
        /// <summary>
        /// True if status exists
        /// </summary>
        public Boolean HasStatus
        {
            get { return status >= 0; }
        }
        /// <summary>
        /// Current watchdog status
        /// </summary>
        public UInt16 Status
        {
            get { return HasStatus ? (UInt16)status : (UInt16)0; }
        }
        /// <summary>
        /// Current watchdog status as a string
        /// </summary>
        public String StatusString
        {
            get
            {
                if (!HasStatus) return "NOT SET";
                // Codes index the status directly, and a status past the end of the table falls
                // back to the numeric text.
                if (statusCodes != null && status < statusCodes.Length) return statusCodes[status];
                return String.Format("Code {0}", status);
            }
        }
        /// <summary>
        /// String version
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (IsDirect) return StatusString;
            if (IsConnected) return StatusString;
            return "NOT CONNECTED";
        }
        /// <summary>
        /// Time since last update, or zero if no status yet
        /// </summary>
        public TimeSpan TimeSinceUpdate
        {
            // With no status yet, the elapsed time is zero, so a monitor cannot time out before
            // the first report. It reports Connected on link state alone.
            get { return HasStatus ? (Timer.Now - statusReceivedAt) : TimeSpan.Zero; }
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Status
        /// <summary>
        /// Set Watchdog status
        /// </summary>
        public void SetStatus(UInt16 statusIn)   // Status
        {
            // The receive time and the status are stored before any handler runs, so StatusUpdated
            // handlers (the remote stub sends Status) and the monitor see the new values.
            statusReceivedAt = Timer.Now;
            // Status starts at -1, so the first report always counts as a change and HasStatus
            // becomes true.
            bool changed = status != statusIn;
            status = statusIn;
            ValueArgs<int> args = null;
            // StatusUpdated fires on every report, even one that repeats the current value.
            // StatusChanged below fires only when the value differs, and both share a single args
            // object.
            if (StatusUpdated != null)
            {
                args = new ValueArgs<int>(statusIn);
                StatusUpdated(this, args);
            }
            if (!changed) return;
            if (StatusChanged != null)
            {
                if (args == null) args = new ValueArgs<int>(statusIn);
                StatusChanged(this, args);
            }
        }

    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    }
    // =================================================================================================================
    /// <summary>
    /// Class based on <see cref="IWatchDog"/>, to monitor for problems with Watchdog output.
    /// </summary>
    public class WatchDogMonitor
    {
    // -----------------------------------------------------------------------------------------------------------------
    #region Fields
        public event EventHandler IsOKChanged;
        public event EventHandler StatusChanged;
        public event EventHandler WatchStatusChanged;
	    private IWatchDog watchDog;
        private IXMETRA.Timer timer;
        private TimeSpan timeOut = TimeSpan.FromSeconds(30);
        private Boolean isOK;
        private String status;
        private String watchStatus;
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Constructor
        public WatchDogMonitor()
        {
            watchDog = null;
            isOK = false;
            status = String.Empty;
            watchStatus = String.Empty;
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Init
        /// <summary>
        /// Initialise, setting a cycle to check periodically that comms is active
        /// </summary>
        /// <param name="timer">Program timer</param>
        /// <param name="msInterval">Timer signal interval</param>
        public void Init(IXMETRA.Timer timer, Double msInterval)
        {
            this.timer = timer;
            // The interval is truncated to whole milliseconds. Each timer tick re-runs the check,
            // so a timeout is spotted even when no events arrive.
            timer.AddRepeat((int)msInterval, new EventHandler(Cycle));
        }
        /// <summary>
        /// Stop checking
        /// </summary>
        public void Stop()
        {
            // A new delegate over the same method compares equal, so it removes the one added in
            // Init.
            if (timer != null) timer.Remove(new EventHandler(Cycle));
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region WatchDog
        /// <summary>
        /// Watchdog to be checked
        /// </summary>
        public IWatchDog WatchDog
        {
            get { return watchDog; } 
            set { SetWatchDog(value); }
        }
        /// <summary>
        /// Time since last comms
        /// </summary>
        public TimeSpan TimeOut
        {
            get { return timeOut; }
            set { timeOut = value; }
        }
        private void SetWatchDog(IWatchDog value)
        {
            // Handlers are detached from the old watchdog before switching, so it no longer drives
            // this monitor.
            if (watchDog != null)
            {
                watchDog.StatusUpdated -= new EventHandler(Updated);
                watchDog.LinkChanged -= new EventHandler(Connected);
            }
            watchDog = value;
            if (watchDog != null)
            {
                watchDog.StatusUpdated += new EventHandler(Updated);
                // Attaching does not run a check, so IsOK keeps its old value until the next event
                // or timer tick.
                watchDog.LinkChanged += new EventHandler(Connected);
            }
        }
        private void Connected(object sender, EventArgs args)
        {
            CheckOK();
        }
        /// <summary>
        /// Status has been received
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Updated(object sender, EventArgs args)
        {
            CheckOK();
        }
        /// <summary>
        /// Cycle
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void Cycle(object sender, EventArgs args)
        {
            CheckOK();
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Check
        /// <summary>
        /// Is comms ok
        /// </summary>
        public Boolean IsOK
        {
            get { return isOK; }
        }
        public String Status
        {
            get { return status; }
        }
        public String WatchStatus
        {
            get { return watchStatus; }
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Private Methods
        /// <summary>
        /// Check for comms
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        void CheckOK(object sender, EventArgs args)
        {
            CheckOK();
        }
        /// <summary>
        /// Check for comms
        /// </summary>
        /// <returns></returns>
        private Boolean CheckOK()
        {
            // The checks are ordered by priority: a missing watchdog, then a lost link, then a
            // timeout. The first failure found sets the status text. A Direct link is never
            // NotConnected, so it only times out.
            if (watchDog == null) return SetOK(false, "NO WATCHDOG");
            if (watchDog.Link == WatchDogLink.NotConnected) return SetOK(false, "NOT CONNECTED");
            // The check is strictly greater than, so an update exactly at the timeout (30 seconds
            // by default) still counts as OK.
            if (watchDog.TimeSinceUpdate > timeOut) return SetOK(false, "TIMED OUT");
            return SetOK(true, "Connected");
        }
        /// <summary>
        /// gets watchdog's status as string, or "No Watchdog" if there isn't one
        /// </summary>
        /// <returns></returns>
        private String GetWatchDogStatusString()
        {
            if (watchDog == null) return "No Watchdog";
            String[] codes = watchDog.StatusCodes;
            if (codes != null && codes.Length > 0)
            {
                // Status reads as 0 when no status has been set yet, so this can show the first
                // code instead of a "not set" text.
                int i = watchDog.Status;
                if (i >= 0 && i < codes.Length) return codes[i];
            }
            return String.Format("Code: {0}", watchDog.Status);
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Set Info
        private Boolean SetOK(Boolean value, String _status)
        {
            // Both status texts are refreshed on every check, before the OK flag, so their events
            // fire even when IsOK does not change.
            CheckStatus(_status);
            CheckWatchStatus(GetWatchDogStatusString());
            if (isOK == value) return isOK;
            isOK = value;
            if (IsOKChanged != null) IsOKChanged(this, new IXMETRA.ValueArgs<bool>(isOK));
            return isOK;
        }
        private void CheckStatus(String _status)
        {
            // An ordinal-style compare that skips the assignment and the event when the text is
            // unchanged keeps StatusChanged from firing on every timer tick.
            if (String.Compare(status, _status) == 0) return;
            status = _status;
            if (StatusChanged != null) StatusChanged(this, EventArgs.Empty);
        }
        private void CheckWatchStatus(String _watchStatus)
        {
            if (String.Compare(watchStatus, _watchStatus) == 0) return;
            watchStatus = _watchStatus;
            if (WatchStatusChanged != null) WatchStatusChanged(this, EventArgs.Empty);
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    }
    // =================================================================================================================
    public class GeoidSeparation : IGeoidSeparation, IRegularClass<GeoidSeparation>, ICloneable, IFlattenable
    {
    // -----------------------------------------------------------------------------------------------------------------
    #region Fields
        private double separation;
        private GeoidModel model;
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Constructor
        public GeoidSeparation()
        {
            separation = 0;
            model = GeoidModel.NotSet;
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="iSep"></param>
        public GeoidSeparation(GeoidSeparation iSep)
        {
            Copy(iSep);
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Accessing
        /// <summary>
        /// Set to default values
        /// </summary>
        public void Reset()
        {
            separation = 0;
            model = GeoidModel.NotSet;
        }
        /// <summary>
        /// Set Values
        /// </summary>
        public void Set(double _separation, GeoidModel _model)
        {
            separation = _separation;
            model = _model;
        }
        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="iSep"></param>
        public void Copy(GeoidSeparation iSep)
        {
            // This reads the model through the public property. A null source throws, so the copy
            // constructor needs a non-null argument.
            separation = iSep.separation;
            model = iSep.GeoidModel;
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region IRegularClass
        public void SetToDefault()
        {
            Reset();
        }
        public GeoidSeparation CreateDefault()
        {
            // This returns a copy of this instance, not a reset one.
            return new GeoidSeparation(this);
        }
        public GeoidSeparation Clone()
        {
            return new GeoidSeparation(this);
        }
        object ICloneable.Clone()
        {
            return new GeoidSeparation(this);
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region IFlattenable
        public int BytesRequired { get { return 4; } }
        public bool Decode(Bytes bytes)
        {
            Stream stream = new BytesReader(bytes);
            OrderedBinaryReader br = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(br);
        }
        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter bw = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(bw);
            return bytes;
        }
        public void WriteTo(BinaryWriter writer)
        {
            // Only the separation is packed, as a 4-byte Single, to match BytesRequired. The model
            // is never encoded, so a decoded object keeps whatever model it had before.
            writer.Write((Single)separation);
        }
        public Boolean ReadFrom(BinaryReader reader)
        {
            try
            {
                separation = reader.ReadSingle();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region IGeoidSeparation
        public bool IsValid { get { return true; } }
        /// <summary>
        /// Separation counts as present only once a model is set, so Set with GeoidModel.NotSet
        /// leaves HasSeparation false even when the separation is non-zero.
        /// </summary>
        public bool HasSeparation { get { return model != GeoidModel.NotSet; } }
        public double Separation { get { return separation; } }
        public GeoidModel GeoidModel { get { return model; } }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    }
    // =================================================================================================================
    public class FixInfo : IFixInfo, IRegularClass<FixInfo>, ICloneable, IFlattenable
    {
    // -----------------------------------------------------------------------------------------------------------------
    #region Fields
        private PositionMode mode;
        private PositionService service;       // Introduced May 2008, PositionService table
        private PositionConstellation constellation;    // Introduced May 2008, PositionService table
        private bool hasNmrSV;                 // No SVs in use, from GSA message
        private int nmrSV;                     // No SVs in use, from GSA message
        private bool hasUTC;                   // Is UTC available        
        private DateTime utcTime;              // UTC time if available
        private bool hasDop;                   // in DOP available
        private double hdop;                   // HDOP
        private double pdop;                   // PDOP
        private bool hasIsCurrent;             // Has an isCurrent Flag
        private bool isCurrent;                // Last position current?
        private bool hasMask;                  // Has a Mask message
        private short mask;                    // Safety Mask
        private bool hasHeading;               // Has a heading
        private Heading hdg;                   // Heading for fixes which support that
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Constructors
        public FixInfo() { Reset(); }
        public FixInfo(IFixInfo info) { CopyI(info); }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region IRegularClass
        /// <summary>
        /// Set to default state
        /// </summary>
        public void Reset()
        {
            mode = PositionMode.NoPosition;
            service = PositionService.Unknown;
            hasNmrSV = false;
            nmrSV = 0;
            hasUTC = false;       
            utcTime = new DateTime();
            hasDop = false;
            hdop = 0;
            pdop = 0;
            hasIsCurrent = false;
            isCurrent = false;
            hasMask = false;
            mask = 0;
            hasHeading = false;
            hdg = (Heading)0.0;
        }
        public FixInfo CreateDefault() { return new FixInfo(); }
        public FixInfo Clone() { return new FixInfo(this); }
        object ICloneable.Clone() { return Clone(); }
        /// <summary>
        /// Set to default state
        /// </summary>
        public void SetToDefault() { Reset(); }
        /// <summary>
        /// Copy
        /// </summary>
        public void Copy(FixInfo info) { CopyI(info); }
        /// <summary>
        /// Copy
        /// </summary>
        /// <param name="info"></param>
        public void CopyI(IFixInfo info)
        {
            mode = info.Mode;
            service = info.Service;
            // Reset never assigns constellation, so a reset object keeps its last constellation
            // until this copy or a decode sets it.
            constellation = info.Constellation;
            hasNmrSV = info.HasNmrSV;
            nmrSV = info.NmrSV;
            hasUTC = info.HasUTC;        
            utcTime = info.UTCTime;
            hasDop = info.HasDOP;
            hdop = info.HDOP;
            pdop = info.PDOP;
            hasIsCurrent = info.HasIsCurrent;
            isCurrent = info.IsCurrent;
            hasMask = info.HasMask;
            mask = info.Mask;
            hasHeading = info.HasHeading;
            hdg = info.Hdg;
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region IFlattenable
        public int BytesRequired
        {
            get
            {
                // The size is the four fixed bytes plus each optional field that is present. For
                // example, with NmrSV, UTC and DOP present the size is 4 + 1 + 8 + 8 = 21 bytes.
                // Keep this in step with WriteTo, since Encode uses it to preset the capacity.
                int required = 4; // mode, service, constellation and an extra byte for presence of optional fields
                if (hasNmrSV) required++;       // NumberOfSV in use
                if (hasUTC) required += 8;      // If we have a UTC Time
                if (hasDop) required += 8;      // If we have line DOP data
                if (hasIsCurrent) required++;   // isCurrent flag
                if (hasMask) required += 2;       // Safety Mask
                if (hasHeading) required += 4;       // Heading
                return required;
            }
        }
        /// <summary>
        /// Decode the FixInfo from a sequence of Bytes
        /// </summary>
        /// <param name="bytes">The source of bytes</param>
        /// <returns>true if managed so to do</returns>
        public bool Decode(Bytes bytes)
        {
            Stream stream = new BytesReader(bytes);
            OrderedBinaryReader br = new OrderedBinaryReader(stream, ByteOrder.PC);
            return ReadFrom(br);
        }
        /// <summary>
        /// Encode this FixInfo into a sequence of Bytes
        /// </summary>
        /// <returns>The sequence of Bytes</returns>
        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream stream = new BytesWriter(bytes);
            OrderedBinaryWriter bw = new OrderedBinaryWriter(stream, ByteOrder.PC);
            WriteTo(bw);
            return bytes;
        }
        /// <summary>
        /// Decode from a binary source
        /// </summary>
        /// <param name="reader">The binary source</param>
        /// <returns>true if managed so to do</returns>
        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // The record starts with four fixed bytes, mode, service, constellation and a
                // presence flag byte, then the optional fields in flag-bit order. Each is read
                // only when its bit is set, so this order must match WriteTo exactly or every
                // later field is misread.
                mode = (PositionMode)reader.ReadByte();
                service = (PositionService)reader.ReadByte();
                constellation = (PositionConstellation)reader.ReadByte();
                byte flags = reader.ReadByte();
                if ((flags & 1) == 1)       // NumberOfSV
                {
                    hasNmrSV = true;
                    // NmrSV is packed into a single byte by WriteTo, so counts above 255 wrap when
                    // encoded.
                    nmrSV =reader.ReadByte();
                }
                else
                {
                    hasNmrSV = false;
                    nmrSV = 0;
                }
                if ((flags & 2) == 2)   // UTC
                {
                    hasUTC = true;
                    // UTC is stored as a 64-bit file time and read back as a UTC DateTime. Round
                    // trips are therefore exact only to the 100 ns tick, and a time before the
                    // file-time epoch cannot be written.
                    utcTime = DateTime.FromFileTimeUtc(reader.ReadInt64());
                }
                else
                {
                    hasUTC = false;
                    utcTime = new DateTime();
                }
                if ((flags & 4) == 4)   // DOP
                {
                    hasDop = true;
                    // The DOPs travel as Single, so a decoded value can differ from the double
                    // held before encoding.
                    hdop = reader.ReadSingle();
                    pdop = reader.ReadSingle();
                }
                else
                {
                    hasDop = false;
                    hdop = 0;
                    pdop = 0;
                }
                if ((flags & 8) == 8)   // PSTMISCURRENTDATA
                {
                    hasIsCurrent = true;
                    isCurrent = reader.ReadBoolean();
                }
                else
                {
                    hasIsCurrent = false;
                    isCurrent = false;
                }
                if ((flags & 16) == 16)   // PSTMSAFETYSTATUS
                {
                    hasMask = true;
                    mask = reader.ReadInt16();
                }
                else
                {
                    hasMask = false;
                    mask = 0;
                }
                if ((flags & 32) == 32)   // PSTMHEADING
                {
                    hasHeading = true;
                    // Heading travels as Single and is widened back to double before the cast to
                    // Heading.
                    hdg = (Heading)(double)reader.ReadSingle();
                }
                else
                {
                    hasHeading = false;
                    hdg = (Heading)0.0;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Encode onto an open-ended binary destination
        /// </summary>
        /// <param name="writer">The binary destination</param>
        public void WriteTo(BinaryWriter writer)
        {
            writer.Write((Byte)mode);
            writer.Write((Byte)service);
            writer.Write((Byte)constellation);
            // Bit values are 1 NmrSV, 2 UTC, 4 DOP, 8 isCurrent, 16 Mask, 32 Heading. A new
            // optional field needs a fresh bit here, in ReadFrom and in BytesRequired, and its
            // data must go after the existing fields so older records still decode.
            byte flags = 0;
            if (hasNmrSV) flags |= 1;
            if (hasUTC) flags |= 2;
            if (hasDop) flags |= 4;
            if (hasIsCurrent) flags |= 8;
            if (hasMask) flags |= 16;
            if (hasHeading) flags |= 32;
            writer.Write(flags);
            if (hasNmrSV)
            {
                writer.Write((Byte)nmrSV);
            }
            if (hasUTC)
            {
                writer.Write(utcTime.ToFileTimeUtc());
            }
            if (hasDop)
            {
                writer.Write((Single)hdop);
                writer.Write((Single)pdop);
            }
            if (hasIsCurrent)
            {
                writer.Write(isCurrent);
            }
            if (hasMask)
            {
                writer.Write(mask);
            }
            if (hasHeading)
            {
                writer.Write((Single)hdg.Value);
            }
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region IFixInfo
        /// <summary>
        /// <see cref="IFixInfo.Mode"/>
        /// </summary>
        public PositionMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }
        /// <summary>
        /// Position service type
        /// </summary>
        public PositionService Service
        {
            get { return service; }
            set { service = value; }
        }
        /// <summary>
        /// Satellite constellation used
        /// </summary>
        public PositionConstellation Constellation
        {
            get { return constellation; }
            set { constellation = value; }
        }
        /// <summary>
        /// <see cref="IFixInfo.HasNmrSV"/>
        /// </summary>
        public bool HasNmrSV { get { return hasNmrSV; } set { hasNmrSV = value; } }
        /// <summary>
        /// <see cref="IFixInfo.NmrSV"/>
        /// </summary>
        public int NmrSV { get { return nmrSV; } set { SetNmrSV(value); } }
        /// <summary>
        /// <see cref="IFixInfo.UTCTime"/>
        /// </summary>
        public DateTime UTCTime { get { return utcTime; } set { SetUTC(value); } }
        /// <summary>
        /// <see cref="IFixInfo.HasUTC"/>
        /// </summary>
        public bool HasUTC { get { return hasUTC; } set { hasUTC = value; } }
        /// <summary>
        /// <see cref="IFixInfo.HasDOP"/>
        /// </summary>
        public bool HasDOP { get { return hasDop; } }
        /// <summary>
        /// <see cref="IFixInfo.HDOP"/>
        /// </summary>
        public double HDOP { get { return hdop; } }
        /// <summary>
        /// <see cref="IFixInfo.PDOP"/>
        /// </summary>
        public double PDOP { get { return pdop; } }
        /// <summary>
        /// <see cref="IFixInfo.HasIsCurrent"/>
        /// </summary>
        public bool HasIsCurrent { get { return hasIsCurrent; } }
        /// <summary>
        /// <see cref="IFixInfo.HasIsCurrent"/>
        /// </summary>
        public bool IsCurrent { get { return isCurrent; } set { hasIsCurrent = true; isCurrent = value; } }
        /// <summary>
        /// <see cref="IFixInfo.HasMask"/>
        /// </summary>
        public bool HasMask { get { return hasMask; } }
        /// <summary>
        /// <see cref="IFixInfo.Mask"/>
        /// </summary>
        public short Mask { get { return mask; } set { hasMask = true; mask = value; } }
        /// <summary>
        /// <see cref="IFixInfo.HasHeading"/>
        /// </summary>
        public bool HasHeading { get { return hasHeading; } }
        /// <summary>
        /// <see cref="IFixInfo.Hdg"/>
        /// </summary>
        public Heading Hdg { get { return hdg; } }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    #region Constructors
        /// <summary>
        /// Set number in use
        /// </summary>
        /// <param name="nSV"></param>
        public void SetNmrSV(int nSV)
        {
            nmrSV = nSV;
            hasNmrSV = true;
        }
        /// <summary>
        /// Assert UTC
        /// </summary>
        /// <param name="utc"></param>
        public void SetUTC(DateTime utc)
        {
            utcTime = utc;
            hasUTC = true;
        }
        /// <summary>
        /// Reset the dops
        /// </summary>
        public void ResetDOP()
        {
            hasDop = false;
            hdop = 0;
            pdop = 0;
        }
        /// <summary>
        /// Assert DOPS based on the HDOP
        /// </summary>
        /// <param name="_hdop"></param>
        public void SetDOP(double _hdop, double _pdop)
        {
            hasDop = true;
            hdop = _hdop;
            pdop = _pdop;
        }
        /// <summary>
        /// Assert DOPS based on the PDOP
        /// </summary>
        /// <param name="_pdop"></param>
        public void SetPDOP(double _pdop)
        {
            // The other DOP is derived through the root-2 factor. For example, PDOP 2.0 gives HDOP
            // of about 1.414, and HDOP 1.0 gives PDOP of about 1.414.
            SetDOP(_pdop / IXMETRA.Number.Root2, _pdop);
        }
        /// <summary>
        /// Assert DOPS based on the HDOP
        /// </summary>
        /// <param name="_hdop"></param>
        public void SetHDOP(double _hdop)
        {
            SetDOP(_hdop, _hdop * IXMETRA.Number.Root2);
        }
        /// <summary>
        /// Set Heading
        /// </summary>
        /// <param name="update"></param>
        public void SetHeading(Heading update, bool valid)
        {
            // The presence flag is set by the caller, unlike Mask and IsCurrent which set theirs
            // on assignment. With valid false, the heading is kept in memory but left out of
            // Encode.
            hasHeading = valid;
            hdg = update;
        }
    #endregion
    // -----------------------------------------------------------------------------------------------------------------
    }
    // =================================================================================================================
    /// <summary>
    /// Receiver log information items - base class
    /// </summary>
    public class GPSInfo
    {
        public class DoNotUse
        {
	        public const uint		ToW			= 0xffffffff;
	        public const ushort		WNc			= 0xffff;
	        public const int       	svID        = 62;
	        public const double		Position	= -0.0000000002;
	        public const double		Velocity	= -0.0000000002;
        }

    #region Fields
        private int ident;
        private string type;
        private string rxType;
        private DateTime when;
    #endregion
    #region Constructor
        public GPSInfo(int _ident, String _type, String _rxType)
        {
            this.ident = _ident;
            this.type = _type;
            this.rxType = _rxType;
            // Tick zero marks "never received" until SetNow or When is assigned.
            this.when = new DateTime(0);
        }
    #endregion
    #region Info get items
        /// <summary>
        /// Information ID number
        /// </summary>
        public int InfoID
        {
            get { return ident; }
        }
        /// <summary>
        /// Information Type
        /// </summary>
        public String InfoType
        {
            get { return type; }
        }
        /// <summary>
        /// Receiver type
        /// </summary>
        public String InfoRxType
        {
            get { return rxType; }
        }
        /// <summary>
        /// Last reception time
        /// </summary>
        public DateTime When
        {
            get { return when; }
            set { when = value; }
        }
        /// <summary>
        /// Set when to now
        /// </summary>
        public void SetNow()
        {
            When = Timer.Now;
        }
    #endregion
        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", ident, type, rxType, when);
        }
    }
    // =================================================================================================================
    /// <summary>
    /// Channel Configuration List message
    /// </summary>
    public abstract class ChanConfigListInfo : GPSInfo
    {
    #region Constants
        /// <summary>
        /// Each message kind needs its own ID. The ones in use are 1 to 22 with no gaps, so a new
        /// kind should take 23.
        /// </summary>
        public const int ID = 22;
        public const string Type = "ChanConfigListInfo";
    #endregion
        public ChanConfigListInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Elevation Cutoff
    /// </summary>
    public abstract class ElevationCutoffInfo : GPSInfo
    {
        #region Constants
        public const int ID = 14;
        public const string Type = "ElevationCutoff";
        #endregion
        public ElevationCutoffInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// PSR Elevation MASK
    /// </summary>
    public abstract class PSRELEVMASKInfo : GPSInfo
    {
        #region Constants
        public const int ID = 15;
        public const string Type = "PSRElevMaskInfo";
        #endregion
        public PSRELEVMASKInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// PPP Elevation MASK
    /// </summary>
    public abstract class PPPELEVMASKInfo : GPSInfo
    {
        #region Constants
        public const int ID = 16;
        public const string Type = "PPPElevMaskInfo";
        #endregion
        public PPPELEVMASKInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Common GPS Almanac: Probably will need to extend this further to get the necessary information wrapped up into an interface.
    /// </summary>
    /// @see GPSAlmanacSVInfo
    public abstract class GPSAlmanacSVInfo : GPSInfo
    {
    #region Constants
        public const int ID = 1;
        public const string Type = "AlmanacSV";
    #endregion
        /// <summary>
        /// Extracts an AlmanacGPSSV from a concrete GPSAlmanacSVInfo
        /// </summary>
        /// <param name="sv">The AlmanacGPSSV to fill-in</param>
        /// <returns>true if done</returns>
        public abstract bool Extract(AlmanacGPSSV sv);
        public GPSAlmanacSVInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Common GLONASS Almanac: Probably will need to extend this further to get the necessary information wrapped up into an interface.
    /// </summary>
    /// @see GlonassAlmanacSVInfo
    public abstract class GlonassAlmanacSVInfo : GPSInfo
    {
    #region Constants
        public const int ID = 11;
        public const string Type = "AlmanacGloSV";
    #endregion
        /// <summary>
        /// Extracts an AlmanacGlonassSV from a concrete GPSAlmanacSVInfo
        /// </summary>
        /// <param name="sv">The AlmanacGlonassSV to fill-in</param>
        /// <returns>true if done</returns>
        public abstract bool Extract(AlmanacGlonassSV sv);
        public GlonassAlmanacSVInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// RTCM message information
    /// </summary>
    public abstract class RTCMMessageInfo : GPSInfo
    {
    #region Constants
        public const int ID = 2;
        public const string Type = "RTCMMessage";
    #endregion
        public RTCMMessageInfo(String _rxType) : base(ID, Type, _rxType) { }
        /// <summary>
        /// Extracts an RTCM Message from a concrete RTCMMessageInfo
        /// </summary>
        /// <param name="message">The Message to fill-in</param>
        /// <returns>True if managed so to do</returns>
        public abstract bool Extract(Message message);
        /// <summary>
        /// True if the RTCM message originated from a reference station
        /// </summary>
        public virtual bool IsRefStation { get { return false; } }
        /// <summary>
        /// True if the RTCM message is an IALA message
        /// </summary>
        public virtual bool IsIALA { get { return false; } }
    }
    // =================================================================================================================
    /// <summary>
    /// GPSPositionInfo: This is the one which will contain the information that we'd normally associate with GGA/GLL/RMC messages
    /// </summary>
    /// <see cref="GGAQualInfo"/>
    /// <see cref="GPSRawInfo"/>
    /// <see cref="GPSRxDecoder.DecodeMessage"/>
    public class GPSPositionInfo : GPSInfo
    {
        #region Constants
        public const int ID = 3;
       	public const string Type = "Position";
        #endregion
        public GPSPositionInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// RangeInfo: SOUS navigation range message
    /// </summary>
    public class RangeInfo : GPSInfo
    {
        #region Constants
        public const int ID = 5;
        public const string Type = "Range";
        #endregion
        public RangeInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// RangeCmpInfo: Compressed SOUS navigation range message
    /// </summary>
    public class RangeCmpInfo : GPSInfo
    {
        #region Constants
        public const int ID = 6;
        public const string Type = "RangeCmp";
        #endregion
        public RangeCmpInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// RangeCmp2Info: Compressed and Linearised version of RANGECMP SOUS navigation range message
    /// </summary>
    public class RangeCmp2Info : GPSInfo
    {
        #region Constants
        public const int ID = 19;
        public const string Type = "RangeCmp2";
        #endregion
        public RangeCmp2Info(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Quality extensions to the GGA message.
    /// </summary>
    /// @see GPSPositionInfo
    /// @see GPSRawInfo
    /// @see GPSRxDecoder.DecodeMessage
    public class GGAQualInfo : GPSInfo
    {
        #region Constants
        public const int ID = 7;
        public const string Type = "GgaQual";
        #endregion
        public GGAQualInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Heading information
    /// </summary>
    public class HeadInfo : GPSInfo
    {
        #region Constants
        public const int ID = 17;
        public const string Type = "Heading";
        #endregion
        public HeadInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Heading Offset information
    /// </summary>
    public class HeadOffsetInfo : GPSInfo
    {
        #region Constants
        public const int ID = 18;
        public const string Type = "HeadingOffset";
        #endregion
        public HeadOffsetInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Format control for NMEA output messages
    /// </summary>
    public class NMEAFORMATInfo : GPSInfo
    {
        #region Constants
        public const int ID = 12;
        public const string Type = "NmeaPrecision";
        #endregion
        public NMEAFORMATInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// PPP control information
    /// </summary>
    public class PPPControlInfo : GPSInfo
    {
        #region Constants
        public const int ID = 13;
        public const string Type = "PppCtrl";
        #endregion
        public PPPControlInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// PPS Control
    /// </summary>
    public class PPSControlInfo : GPSInfo
    {
        public const int ID = 8;
        public const string Type = "PpsCtrl";
        public PPSControlInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// SBAS/WAAS Control
    /// </summary>
    public class SBASControlInfo : GPSInfo
    {
        public const int ID = 9;
        public const string Type = "SbasCtrl";
        public SBASControlInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Serial Port Configuration
    /// </summary>
    public class SERIALCFGInfo : GPSInfo
    {
        public const int ID = 10;
        public const string Type = "SerialCfg";
        public SERIALCFGInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Various raw data message types
    /// </summary>
    /// @see GPSPositionInfo
    /// @see GGAQualInfo
    /// @see RangeInfo
    /// @see GPSRxDecoder.DecodeMessage
    public class GPSRawInfo : GPSInfo
    {
        public const int ID = 4;
        public const string Type = "Raw";
        public GPSRawInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Abstract class to decode GPS Receiver messages
    /// </summary>
    public abstract class GPSRxDecoder
    {
    #region Status
        /// <summary>
        /// AddChar reports these states. NewMessage means GetMessage has a complete message ready.
        /// </summary>
        public enum Status
        {
            Searching,  // Looking for the start of a message
            Reading,    // In a sync point and reading a message
            Fail,       // Couldn't decode a valid message
            NewMessage, // This was a good message
            // Names the 014 decoder returns and its parser reads; the same states as above.
            Collecting = Searching,
            Failed = Fail,
            Error = Fail,
            MessageComplete = NewMessage,
            Complete = NewMessage,
            NoStatus,
            Empty = NoStatus
        }
    #endregion
    #region Construction/Destruction etc.
        public GPSRxDecoder() { }
        /// <summary>
        /// Initialise
        /// </summary>
        public virtual void Initialise() { }
        /// <summary>
        /// Cycle
        /// </summary>
        public virtual void Cycle() { }
    #endregion
    #region Operations
        /// <summary>
        /// Operation to extract a GPSInfo from a GPSMessage
        /// </summary>
        /// <param name="message">Message to decode</param>
        /// <returns>GPSInfo decoded from message</returns>
        public abstract GPSInfo DecodeMessage(GPSMessage message);
        /// <summary>
        /// Operation to add a character to the message being buffered in the decoder
        /// </summary>
        /// <param name="ch">Character to add</param>
        /// <returns>Status of the decoder</returns>
        public abstract Status AddChar(sbyte ch);
        /// <summary>
        /// Operation to retrieve a message which has been buffered in the decoder
        /// </summary>
        /// <returns>The message</returns>
        public abstract GPSMessage GetMessage();
    #endregion
    #region Passing blocks - Not supported by default - Keep default values
        /// <summary>
        /// Decoders that take whole blocks override both members. The default takes input only one
        /// character at a time through AddChar.
        /// </summary>
        public virtual bool IsBlock() { return false; }
        public virtual void AddBlock(Bytes bytes) { }
        #endregion
        }
    // =================================================================================================================
    /// <summary>
    /// Basic GPS Almanac information for a single Space Vehicle
    /// </summary>
    /// @see GPSAlmanacSVInfo
    public class StandardGPSAlmanacSVInfo : GPSAlmanacSVInfo
    {
    #region Fields
        AlmanacGPSSV sv;
    #endregion
    #region Construction/Destruction etc.
        public StandardGPSAlmanacSVInfo(string rxType) : base(rxType) { }
        /// <summary>
        /// Constructior copies sv into local storage
        /// </summary>
        /// <param name="svIn">(Copies) The Space Vehicle to monitor</param>
        public StandardGPSAlmanacSVInfo(string rxType, IAlmanacGPSSV svIn) : base(rxType) { SetSV(svIn); }
    #endregion
    #region Operations
        /// <summary>
        /// Operation to extract a Space Vehicle from this Info
        /// </summary>
        /// <param name="svOut">The Space Vehicle to be written to</param>
        /// <returns>true if done</returns>
        public override bool Extract(AlmanacGPSSV svOut)
        {
            if (sv == null) return false;
            if (svOut == null) return false;
            svOut.Copy(sv);
            return true;
        }
    #endregion
    #region Properties
        /// <summary>
        /// The Space Vehicle monitored by this Decoder.
        /// </summary>
        /// <remarks>The <see cref="IAlmanacGPSSV"/> returned will not be updated by any subsequent operations of the Decoder.</remarks>
        /// <remarks>Setting this value will copy the Space Vehicle into local storage</remarks>
        public IAlmanacGPSSV SV
        {
            get { return sv; } 
            set { SetSV(value); }
        }
        /// <summary>
        /// Property to set the local sv
        /// </summary>
        /// <param name="value">Value to set</param>
        private void SetSV(IAlmanacGPSSV value)
        {
            // A null clears the stored vehicle, and Extract then returns false.
            if (value == null) 
            {
                sv = null;
                return;
            }
            // The first value is copied into a new private object and later values are copied into
            // it. The getter therefore never returns the caller's own instance.
            if (sv == null)
            {
                sv = new AlmanacGPSSV(value);
                return;
            }
            sv.Copy(value);
        }
    #endregion
    }
	// =================================================================================================================
	/// <summary>
	/// Basic Glonass Almanac information for a single Space Vehicle
	/// </summary>
	/// @see GlonassAlmanacSVInfo
	public class StandardGlonassAlmanacSVInfo : GlonassAlmanacSVInfo
	{
	#region Fields
		AlmanacGlonassSV sv;
	#endregion
	#region Construction/Destruction etc.
        public StandardGlonassAlmanacSVInfo(string rxType) : base(rxType) { }
		/// <summary>
		/// Constructior copies sv into local storage
		/// </summary>
		/// <param name="svIn">(Copies) The Space Vehicle to monitor</param>
        public StandardGlonassAlmanacSVInfo(string rxType, IAlmanacGlonassSV svIn) : base(rxType) { SetSV(svIn); }
	#endregion
	#region Operations
		/// <summary>
		/// Operation to extract a Glonass Space Vehicle from this Info
		/// </summary>
		/// <param name="svOut">The Space Vehicle to be written to</param>
		/// <returns>true if done</returns>
		public override bool Extract(AlmanacGlonassSV svOut)
		{
			if (sv == null) return false;
			if (svOut == null) return false;
			svOut.Copy(sv);
			return true;
		}
	#endregion
	#region Properties
		/// <summary>
		/// The Space Vehicle monitored by this Decoder.
		/// </summary>
		/// <remarks>The <see cref="IAlmanacGlonassSV"/> returned will not be updated by any subsequent operations of the Decoder.</remarks>
		/// <remarks>Setting this value will copy the Space Vehicle into local storage</remarks>
		public IAlmanacGlonassSV SV
		{
			get { return sv; } 
			set { SetSV(value); }
		}
		/// <summary>
		/// Property to set the local sv
		/// </summary>
		/// <param name="value">Value to set</param>
		private void SetSV(IAlmanacGlonassSV value)
		{
			// A null clears the stored vehicle, and Extract then returns false.
			if (value == null) 
			{
				sv = null;
				return;
			}
			// The first value is copied into a new private object and later values are copied into
			// it, so callers never share the caller's instance.
			if (sv == null)
			{
				sv = new AlmanacGlonassSV(value);
				return;
			}
			sv.Copy(value);
		}
	#endregion
	}
    // =================================================================================================================
    /// <summary>
    /// Lorlerix tracking status message
    /// </summary>
    public class LorlerixTrackStatInfo : GPSInfo
    {
        public const int ID = 20;
        public const string Type = "LorlerixTrackStat";
        public LorlerixTrackStatInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
    // =================================================================================================================
    /// <summary>
    /// Lorlerix solution message
    /// </summary>
    public class LorlerixSolutionsInfo : GPSInfo
    {
        public const int ID = 21;
        public const string Type = "LorlerixSolutions";
        public LorlerixSolutionsInfo(string _rxType) : base(ID, Type, _rxType) { }
    }
}
