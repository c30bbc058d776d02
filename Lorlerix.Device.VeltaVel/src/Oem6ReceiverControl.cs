using System;
using System.Collections.Generic;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// This class represents the implementation of the IControl interface for the VeltaVel
    /// 
    /// Kept as close as possible to legacy device class.
    /// </summary>
    public class Oem6ReceiverControl : IControl, IControlViewer
    {
        private const string cNone = "none";

        /// <summary>
        /// Handler for device messages.
        /// </summary>
        private ParserBlockHandler mParse;

        // Commands.
        private DataItem<Degree> mPvtElevMask;
        private DataItem<Degree> mTrackingElevMask;
        private DataItem<Degree> mPSRElevMask;
        private DataItem<Degree> mPPPElevMask;
        private DataItem<int> mSNRMask;
        private DataItem<int> mPrecision;
        private NotSupportedDataItem<double> mDOPMask;

        private Oem6Controller mReceiver;
        private Oem6Ports mPorts;
        private NotSupportedDataItem<string> mAccessCode;

        private DataItem<PPPSolutionType> mPPPType;
        private DataItem<string> mPVTMode;

        private DataItem<string> mSBASMode;
        private DataItem<uint> mDQI;
        private DataItem<string> mRTKEnabled;
        private DataItem<string> mCOM1BaudRate;
        private DataItem<string> mCOM2BaudRate;
        private DataItem<string> mCom2DataInOut;
        private DataItem<string> mRTCMv2Compatibility;
        private DataItem<string> mNmeaMsg;

        private PPSParameters mPPSParams;

        private DataItem<Degree> mHeadingOffset;
        private DataItem<uint> mConstellationChannel;

        /// <summary>
        /// Flag to record that someone has updated a available port
        /// </summary>
        private bool mCardIsUpdatingPort = false;

        /// <summary>
        /// These defaults for every instance are set once, before any constructor runs.
        /// InitialPPPType is read by each constructor.
        /// </summary>
        static Oem6ReceiverControl()
        {
            InitialPPPType = PPPSolutionType.Apex;
            ControlPortNMEAStream = "Stream1";
        }

        public Oem6ReceiverControl(Oem6Controller _receiver, Settings settings)
        {
            mPvtElevMask = new DataItem<Degree>(Degree.Zero, "°");
            mTrackingElevMask = new DataItem<Degree>(Degree.Zero, "°");
            mPSRElevMask = new DataItem<Degree>(Degree.Zero, "°");
            mPPPElevMask = new DataItem<Degree>(Degree.Zero, "°");

            mDOPMask = new NotSupportedDataItem<double>();

            mSNRMask = new DataItem<int>(28, "dB/Hz");
            mPrecision = new DataItem<int>(2);

            // Create configurations
            mAccessCode = new NotSupportedDataItem<string>();

            //	This depends on a device set-up (external).
            mPPPType = new DataItem<PPPSolutionType>(InitialPPPType);

            mPVTMode = new DataItem<string>("");

            
            mDQI = new DataItem<uint>(2);

            // Set to "True" or "False" on configuration.
            mSBASMode = new DataItem<string>("False");

            mRTKEnabled = new DataItem<string>("0");


            mCom2DataInOut = new DataItem<string>("");
            mRTCMv2Compatibility = new DataItem<string>("");

            mCOM1BaudRate = new DataItem<string>("");
            mCOM2BaudRate = new DataItem<string>("");

            mNmeaMsg = new DataItem<string>("");

            mHeadingOffset = new DataItem<Degree>(Degree.Zero);
            mConstellationChannel = new DataItem<uint>();

            // Only values changed from outside send commands to the receiver. Device replies go
            // through InternalSetValue and do not trigger these handlers. PSR/PPP elevation masks
            // and SBAS mode have setter methods but are not wired here, so outside changes to them
            // are not sent by this class.
            mPvtElevMask.ChangedFromOutside += new EventHandler(SetPvtElevMask);
            mTrackingElevMask.ChangedFromOutside += new EventHandler(SetTrackingElevationMask);
            mSNRMask.ChangedFromOutside += new EventHandler(SetSNRMask);
            mPrecision.ChangedFromOutside += new EventHandler(SetPrecision);
            mDQI.ChangedFromOutside += new EventHandler(SetDqi);
            mPPPType.ChangedFromOutside += new EventHandler(SetPPPType);
            mCom2DataInOut.ChangedFromOutside += new EventHandler(SetCom2DataInOut);
            mRTCMv2Compatibility.ChangedFromOutside += new EventHandler(SetRTCMv2Compatibility);

            mHeadingOffset.ChangedFromOutside += new EventHandler(SetHeadingOffset);

            mCOM1BaudRate.ChangedFromOutside += new EventHandler(SetCOM1BaudRate);
            mCOM2BaudRate.ChangedFromOutside += new EventHandler(SetCOM2BaudRate);

            mConstellationChannel.ChangedFromOutside += new EventHandler(SetConstellationChannel);

            mReceiver = _receiver;

            //This will update with receiver
            mPPSParams = new PPSParameters();
            mPPSParams.ParametersChanged += OnPPSParamsChanged;

            pppSolutionSupported = settings.PPPSolutionSupported;

            // Ports
            CreatePorts();

            // The receiver is queried on the first Cycle, not in the constructor.
            initialised = false;
        }

        private bool pppSolutionSupported = true;

        public static PPPSolutionType InitialPPPType
        {
            get;
            set;
        }

        public static string ControlPortNMEAStream
        {
            get;
            set;
        }

        void OnPPSParamsChanged()
        {
            mReceiver.UpdatePPSParams( mPPSParams );
        }

        private void CreatePorts()
        {
            // Slot indices matter: the update methods map a port name's trailing digit to a slot,
            // so COM1 to COM3 must stay in slots 1 to 3.
            mPorts = new Oem6Ports(6);

            mPorts.SetPort(0, new Oem6Port("DSK1", "Stream6"));
            mPorts.SetPort(1, new Oem6Port("COM1", "Stream1"));
            mPorts.SetPort(2, new Oem6Port("COM2", "Stream2"));
            mPorts.SetPort(3, new Oem6Port("COM3", "Stream3"));
            mPorts.SetPort(4, new Oem6Port("USB1", "Stream4"));
            mPorts.SetPort(5, new Oem6Port("USB2", "Stream5"));

            // Every port reports local edits through UpdatePort, which sends them to the receiver
            // unless mCardIsUpdatingPort is set.
            mPorts[0].Changed += new EventHandler(UpdatePort);
            mPorts[1].Changed += new EventHandler(UpdatePort);
            mPorts[2].Changed += new EventHandler(UpdatePort);
            mPorts[3].Changed += new EventHandler(UpdatePort);
            mPorts[4].Changed += new EventHandler(UpdatePort);
            mPorts[5].Changed += new EventHandler(UpdatePort);

        }

        /// <summary>
        /// Update the ports with the port setting controls values.
        /// Used for a unilogall command (NMEA settings)
        /// </summary>
        /// <param name="line">Data supplied by device</param>
        /// <param name="updateResponse">Flag for update acknowledgements.</param>
        public void UpdatePorts(string line, bool updateResponse)
        {
            // Fields are comma separated: index 1 is the stream ID, 2 the port name, 3 the message
            // list, 4 the interval. Fewer than five fields means the reply is ignored.
            string[] args = line.Split(',');

            // Data sent from device has to be formatted correctly
            if (args.Length < 5)
            {
                return;
            }


            //set the current port
            string newPort = Message.ControlPort;
            // The current port is taken from Message.ControlPort on every reply, before the
            // reply's own port is checked, so it is updated even when the reply is later
            // discarded.
            if (!String.IsNullOrEmpty(newPort))
            {
                IPortConfig p = mPorts.Find(newPort);
                if (p != null)
                    mPorts.Current = p;
            }

            string port = args[2].Trim();

            // A port of "none" (in any letter case) means the reply has no output port, so nothing
            // on any port changes.
            if (port.ToLower() == cNone)
                return;

            Oem6Port oem6Port = (mPorts.Find(port) as Oem6Port);

            if (oem6Port == null)
                return;

            // The stream ID is stored before the index check below, so ports other than COM1 to
            // COM3 still get their stream ID updated.
            oem6Port.StreamID = args[1].Trim();


            // Nmea port configuration (dsk x currently)
            string lastChar = port.Substring(port.Length - 1);
            int index = 0;

            StringTo.Int(lastChar, ref index);

            // Only indices 1 to 3 pass, so messages and interval are applied only to mPorts[1] to
            // mPorts[3] (COM1 to COM3). DSK1, USB1 and USB2 are skipped, and so is COM3 if "COM3"
            // is not found by name.
            if (index < 1 || index > 3)
                return;

            // The first character of the message field is dropped before splitting on '+'. For
            // example "X GGA+RMC" would become "GGA+RMC", which gives the messages GGA and RMC.
            string sval = args[3].Substring(1);
            List<string> messages = new List<string>(sval.Split('+'));

            // While this flag is set, UpdatePort does not send changes back to the receiver.
            // Without it, each IsEnabled change made here would echo a command to the device.
            mCardIsUpdatingPort = true;

            foreach (string message in messages)
            {
                IMessageSupportConfig m = mPorts[index].Find(message);
                if (m != null)
                    m.IsEnabled = true;
            }

            // Any supported message that is enabled but missing from the reply is turned off, so
            // the port ends up matching the reply exactly.
            foreach (IMessageSupportConfig m in mPorts[index].Configs)
            {
                if ((m.IsSupported == true) && (m.IsEnabled == true) && (messages.Contains( ((IMessageSupport)m).Name ) == false) )
                {
                    m.IsEnabled = false;
                }
            }
            oem6Port.Interval = args[4].Trim();

            mCardIsUpdatingPort = false;

            // Logging and persisting happen only when the reply acknowledges a change; routine
            // status replies update local state silently.
            if (updateResponse == true)
            {
                Oem6App.Log("Port output updated", "Port " + lastChar + " - " + sval, EventType.Information);
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the configured ports with response from the device
        /// Used for an on time unilog command (RTCM settings)
        /// </summary>
        /// <param name="log"></param>
        /// <param name="enabled"></param>
        public void UpdatePorts(LogList.LL log, bool enabled)
        {
            string port = System.Convert.ToString(log.port);
            string message = System.Convert.ToString(log.id);

            // A leading "GP" is removed so that an id such as "GPGGA" matches the config named
            // "GGA".
            if (message.StartsWith("GP"))
                message = message.Substring(2);
            Oem6Port oem6Port = (mPorts.Find(port) as Oem6Port);

            if (oem6Port == null)
                return;

            // The flag is set before the index check, so an early return at the range check leaves
            // it true. After that, UpdatePort stops sending port changes until another update
            // clears it.
            mCardIsUpdatingPort = true;

            string lastChar = port.Substring(port.Length - 1);
            int index = 0;

            StringTo.Int( lastChar, ref index);

            // Only COM1 to COM3 (indices 1 to 3) are handled here, as in the line-based overload.
            if (index < 1 || index > 3)
                return;

            IMessageSupportConfig m = mPorts[index].Find(message);
            if (m != null)
            {
                if (enabled) m.IsEnabled = true;
                else m.IsEnabled = false;
            }

            mCardIsUpdatingPort = false;
        }

        public void ResetPorts(string port)
        {
            string lastChar = port.Substring(port.Length - 1);
            int index = 0;

            StringTo.Int(lastChar, ref index);

            if (index < 1 || index > 3)
                return;

            // This suppresses the device echo while every message on the port is disabled locally.
            mCardIsUpdatingPort = true;
            foreach (IMessageSupportConfig m in mPorts[index].Configs)
            {
                m.IsEnabled = false;
            }
            mCardIsUpdatingPort = false;
        }

        /// <summary>
        /// Update the configured PPS parameters with response from the device
        /// </summary>
        /// <param name="replyLine"></param>
        public void UpdatePPSParams(string replyLine, bool updateResponse)
        {
            // The reply is split on spaces. Fields 1 to 4 are the interval, polarity, delay in ns
            // and timing alignment.
            string[] args = replyLine.Split(' ');

            // Data sent from device has to be formatted correctly
            if (args.Length < 5)
            {
                return;
            }

            // Each new value starts from the current setting, so a field that cannot be parsed
            // leaves that setting unchanged instead of resetting it.
            PPSInterval newInterval = mPPSParams.Interval;

            string sval = args[1].Trim();
            // "DISABLE" is compared without case and mapped directly, because it is not parsed as
            // a PPSInterval name.
            if (String.Compare(sval, "DISABLE", true) == 0)
            {
                newInterval = PPSInterval.PPS_INTERVAL_DISABLED;
            }
            else
            {
                StringTo.Enumeration(sval, ref newInterval);
            }

            MarkerPolarity newPolarity = mPPSParams.Polarity;
            sval = args[2].Trim();
            // Polarity values other than POSITIVE or NEGATIVE keep the previous polarity.
            if (String.Compare(sval, "POSITIVE", true) == 0)
            {
                newPolarity = MarkerPolarity.POSITIVE;
            }
            else if (String.Compare(sval, "NEGATIVE", true) == 0)
            {
                newPolarity = MarkerPolarity.NEGATIVE;
            }

            double newDelay = mPPSParams.DelayNS;
            sval = args[3].Trim();
            StringTo.Double(sval, ref newDelay);

            PPSTimingAlignment newAlignment = mPPSParams.TimingAlignment;
            sval = args[4].Trim();
            StringTo.Enumeration(sval, ref newAlignment);

            // All four fields are assigned before UpdateFromDevice, so the parameters are applied
            // as one set and not one field at a time.
            mPPSParams.Interval = newInterval;
            mPPSParams.Polarity = newPolarity;
            mPPSParams.DelayNS = newDelay;
            mPPSParams.TimingAlignment = newAlignment;

            mPPSParams.UpdateFromDevice();

            if (updateResponse == true)
            {
                Oem6App.Log("PPS settings updated", args[1] + ", " + args[2] + ", " + args[3] + ", " + args[4], EventType.Information );
                mReceiver.Persist();
            }

        }


        /// <summary>
        /// Start initialisation if still waiting for it.
        /// </summary>
        public void Cycle()
        {
            // Each Cycle call re-sends the queries only while initialised is false, which is the
            // case after construction and after Refresh.
            if (initialised == false)
                this.Initialise();
        }

        /// <summary>
        /// Ask for the current state of the receiver.
        /// This routine is currently invoked from Cycle() only while 'initialised'
        /// is false.
        /// </summary>
        private void Initialise()
        {
            // These two logs are requested on a timer (ONTIME 5). The rest are one-off queries
            // whose replies fill in the local settings.
            mReceiver.SendAscii("LOG LORLERIXTRACKSTATB ONTIME 5", null, 26, LorlerixTrackStat.Ident);
            mReceiver.SendAscii("LOG LORLERIXBESTSOLUTIONB ONTIME 5", null, 27, LorlerixBestSolution.Ident);
            
            mReceiver.SendAscii("LOG NMEAFORMATB", "Query NMEA Precision", 8, NMEAFORMAT.Ident);
            mReceiver.SendAscii("LOG VERSIONB", "LOG VERSIONB", 3, RxVersion.Ident);

            mReceiver.SendAscii("LOG PPSCONTROLB", "Query PPS Config", 34, PPSControl.Ident);
            mReceiver.SendAscii("LOG CHANCONFIGLISTB", "Query Constellation Channel Config", 36);
            mReceiver.SendAscii("LOG SBASCONTROLB", "Query SBAS Config", 20);
         
            // Get GGAQUALITY (DQI)
            mReceiver.SendAscii("LOG GGAQUALITYB", "Query DQI", 33, GGAQuality.Ident);

            // Get PPPCONTROL
            mReceiver.SendAscii("LOG PPPSOURCEB", "Query PPP configuration", 17, PPPControl.Ident);


            // Turn on message echo
            mReceiver.SendAscii("ECHO ON", "Turn Echo On", 202, -1);

            // This is set right after the queries are queued, not when the replies arrive, so
            // replies that are lost are not asked for again until Refresh.
            initialised = true;
        }

        /// <summary>
        /// Re-initialize during next Cycle() if possible.
        /// </summary>
        public void Refresh()
        {
            initialised = false;
        }


        /// <summary>
        /// Indicate if initialised.
        /// </summary>
        private bool initialised;

        /// <summary>
        /// Update NMEA message for port.
        /// </summary>
        public void UpdateNMEAInterval(string port, IPortsConfig ports, string interval)
        {
            mReceiver.UpdateNMEAInterval(port, ports, interval);
        }

        private void UpdatePort(object sender, EventArgs args)
        {
            IPortConfig c = sender as IPortConfig;

            // When the change comes from a device reply, it is not written back to the receiver.
            if (mCardIsUpdatingPort == false)
            {
                mReceiver.UpdatePort(c.Ident, mPorts);
            }

        }



        #region IControlViewer Members

        public IDataItemConfig<Degree> PvtElevMask
        {
            get { return mPvtElevMask; }
        }

        IDataItem<Degree> IControlViewer.PvtElevMask
        {
            get { return mPvtElevMask; }
        }

        public IDataItemConfig<Degree> TrackingElevMask
        {
            get { return mTrackingElevMask; }
        }

        IDataItem<Degree> IControlViewer.TrackingElevMask
        {
            get { return mTrackingElevMask; }
        }

        public IDataItemConfig<Degree> PSRElevMask
        {
            get { return mPSRElevMask; }
        }

        IDataItem<Degree> IControlViewer.PSRElevMask
        {
            get { return mPSRElevMask; }
        }

        public IDataItemConfig<Degree> PPPElevMask
        {
            get { return mPPPElevMask; }
        }

        IDataItem<Degree> IControlViewer.PPPElevMask
        {
            get { return mPPPElevMask; }
        }

        public IDataItemConfig<double> DOPMask
        {
            get { return mDOPMask; }
        }

        IDataItem<double> IControlViewer.DOPMask
        {
            get { return mDOPMask; }
        }

        public IDataItemConfig<int> SNRMask
        {
            get { return mSNRMask; }
        }

        IDataItem<int> IControlViewer.SNRMask
        {
            get { return mSNRMask; }
        }

        public IDataItemConfig<int> Precision
        {
            get { return mPrecision; }
        }

        IDataItem<int> IControlViewer.Precision
        {
            get { return mPrecision; }
        }

        public Lorlerix.API.Device.IDeviceDirect Device
        {
            get
            {
                return mReceiver.DeviceDirect;
            }
        }

        Lorlerix.API.Device.IDeviceListener IControlViewer.Device
        {
            get
            {
                return mReceiver.DeviceDirect;
            }
        }

        public IObsControl ObsControl
        {
            get { return mReceiver; }
        }
        #endregion
        #region IControl Members
        public event ParserBlockHandler ParserOutput
        {
            add
            {
                // Subscribing and unsubscribing are locked on this instance, so concurrent changes
                // to the delegate are not lost.
                lock( this )
                    mParse += value;
            }
            remove
            {
                lock( this )
                    mParse -= value;
            }
        }

        public void SendParserBlock(ParserBlock block)
        {
            // A local copy is taken so that a handler removed between the null check and the call
            // cannot cause a null invocation.
            ParserBlockHandler handle = mParse;
            if( handle != null ){
                handle( block ); }
        }

        public IPortsConfig Port
        {
            get { return mPorts; }
        }

        IPorts IControlViewer.Port
        {
            get { return mPorts; }
        }

        public IPPSParametersConfig PPS
        {
            get { return mPPSParams; }
        }

        IPPSParameters IControlViewer.PPS
        {
            get { return mPPSParams; }
        }


        public IDataItemConfig<string> AccessCode
        {
            get { return mAccessCode; }
        }


        IDataItem<string> IControlViewer.AccessCode
        {
            get { return mAccessCode; }
        }

        public IDataItemConfig<PPPSolutionType> PPPType
        {
            get { return mPPPType; }
        }

        IDataItem<PPPSolutionType> IControlViewer.PPPType
        {
            get { return mPPPType; }
        }

        public IDataItemConfig<string> PVTMode
        {
            get { return mPVTMode; }
        }

        IDataItem<string> IControlViewer.PVTMode
        {
            get { return mPVTMode; }
        }

        #region DQI

        public IDataItemConfig<uint> DQI
        {
            get { return mDQI; }
        }

        IDataItem<uint> IControlViewer.DQI
        {
            get { return mDQI; }
        }
        #endregion

        #region SBAS mode enabled

        public IDataItemConfig<string> SBASMode
        {
            get { return mSBASMode; }
        }

        IDataItem<string> IControlViewer.SBASMode
        {
            get { return mSBASMode; }
        }
        #endregion
        #region Auto RTK
        public IDataItemConfig<string> RTKEnabled
        {
            get { return mRTKEnabled; }
        }

        IDataItem<string> IControlViewer.RTKEnabled
        {
            get { return mRTKEnabled; }
        }

        #endregion
        #region COM Port Baud Rate
        public IDataItemConfig<string> COM1BaudRate
        {
            get { return mCOM1BaudRate; }
        }

        IDataItem<string> IControlViewer.COM1BaudRate
        {
            get { return mCOM1BaudRate; }
        }


        public IDataItemConfig<string> COM2BaudRate
        {
            get { return mCOM2BaudRate; }
        }

        IDataItem<string> IControlViewer.COM2BaudRate
        {
            get { return mCOM2BaudRate; }
        }
        #endregion

        public IDataItemConfig<string> Com2DataInOut
        {
            get { return mCom2DataInOut; }
        }

        IDataItem<string> IControlViewer.Com2DataInOut
        {
            get { return mCom2DataInOut; }
        }

        public IDataItemConfig<string> RTCMv2Compatibility
        {
            get { return mRTCMv2Compatibility; }
        }

        IDataItem<string> IControlViewer.RTCMv2Compatibility
        {
            get { return mRTCMv2Compatibility; }
        }

        public IDataItemConfig<string> NmeaMsg
        {
            get { return mNmeaMsg; }
        }

        IDataItem<string> IControlViewer.NmeaMsg
        {
            get { return mNmeaMsg; }
        }

        public IDataItemConfig<Degree> HeadOffset
        {
            get { return mHeadingOffset; }
        }

        IDataItem<Degree> IControlViewer.HeadOffset
        {
            get { return mHeadingOffset; }
        }

        public IDataItemConfig<uint> ConstellationChannel
        {
            get { return mConstellationChannel; }
        }

        IDataItem<uint> IControlViewer.ConstellationChannel
        {
            get { return mConstellationChannel; }
        }
        
        #endregion


        #region Methods
        /// <summary>
        /// Confirm the PVT Elevation Mask
        /// </summary>
        /// <param name="mask"></param>
        public void ConfirmPvtElevMask(Degree mask)
        {
            mPvtElevMask.InternalSetValue(mask);
        }

        /// <summary>
        /// Confirm the Tracking Elevation Mask
        /// </summary>
        /// <param name="mask"></param>
        public void ConfirmTrackingElevationMask(Degree mask)
        {
            mTrackingElevMask.InternalSetValue(mask);
        }

        /// <summary>
        /// Confirm the Precision
        /// </summary>
        /// <param name="value"></param>
        public void ConfirmPrecision(int value)
        {
            mPrecision.InternalSetValue(value);
        }

        /// <summary>
        /// Update the OEM6 if PVT elevation mask is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetPvtElevMask(object sender, EventArgs args)
        {
            mReceiver.SetPvtElevMask(mPvtElevMask.Value);
        }

        /// <summary>
        /// Update the OEM6 if Tracking elevation mask is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetTrackingElevationMask(object sender, EventArgs args)
        {
            mReceiver.SetTrackingElevMask(mTrackingElevMask.Value);
        }

        /// <summary>
        /// Update the OEM6 if PSR elevation mask is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetPSRElevationMask(object sender, EventArgs args)
        {
            mReceiver.SetPSRElevMask(mPSRElevMask.Value);
        }

        /// <summary>
        /// Update the OEM6 if PPP elevation mask is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetPPPElevationMask(object sender, EventArgs args)
        {
            mReceiver.SetPPPElevMask(mPPPElevMask.Value);
        }

        /// <summary>
        /// Update the OEM6 if SNR mask is updated
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetSNRMask(object sender, EventArgs args)
        {
            mReceiver.SetSNRMask(mSNRMask.Value);
        }

        /// <summary>
        ///  Update the OEM6 if the precision is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetPrecision(object sender, EventArgs args)
        {
            mReceiver.SetPrecision(mPrecision.Value);
        }

        /// <summary>
        /// Update the device if the PPP type has been changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetPPPType(object sender, EventArgs args)
        {
            mReceiver.SetPPPType(mPPPType.Value);
        }

        /// <summary>
        /// Update the device if the DQI has been changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetDqi(object sender, EventArgs args)
        {
            mReceiver.SetDqi(mDQI.Value);
        }

        /// <summary>
        /// Update the device if the sbas mode has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetSBASMode(object sender, EventArgs args)
        {
            mReceiver.SetSBASMode(mSBASMode.Value.ToString());
        }

        /// <summary>
        /// Update the device if the Com 1 Baud rate changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetCOM1BaudRate(object sender, EventArgs args)
        {
            mReceiver.SetCOM1BaudRate(mCOM1BaudRate.Value);
        }

        /// <summary>
        /// Update the device if the Com 2 Baud rate changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void SetCOM2BaudRate(object sender, EventArgs args)
        {
            mReceiver.SetCOM2BaudRate(mCOM2BaudRate.Value);
        }


        public void SetCom2DataInOut(object sender, EventArgs args)
        {
            mReceiver.SetCom2DataInOut(mCom2DataInOut.Value);
        }

        public void SetRTCMv2Compatibility(object sender, EventArgs args)
        {
            mReceiver.SetRTCMv2Compatibility(mRTCMv2Compatibility.Value);
        }

        public void SetHeadingOffset(object sender, EventArgs e)
        {
            mReceiver.SetHeadingOffset(mHeadingOffset.Value);
        }

        public void SetConstellationChannel(object sender, EventArgs args)
        {
            mReceiver.SetConstellationChannel(mConstellationChannel.Value);
        }


        public void UpdateNMEA(string msg)
        {
        }

        /// <summary>
        /// Update the Solution Elevation Mask configuration based on the device response.
        /// </summary>
        /// <param name="update">Elevation mask supplied from device.</param>
        /// <param name="updateResponse">Flag for change acknowledgment.</param>
        public void UpdatePvtElevMask(Degree update, bool updateResponse)
        {
            mPvtElevMask.InternalSetValue(update);

            if (updateResponse == true)
            {
                Oem6App.Log("Solution Elevation mask updated", update.ToString(), EventType.Information);
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the Tracking Elevation Mask configuration based on the device response.
        /// </summary>
        /// <param name="update">Elevation angle supplied from device.</param>
        /// <param name="updateResponse">Flag for change acknowledgment.</param>
        public void UpdateTrackingElevMask(Degree update, bool updateResponse)
        {
            mTrackingElevMask.InternalSetValue(update);

            if (updateResponse == true)
            {
                Oem6App.Log("Tracking Elevation mask updated", update.ToString(), EventType.Information);
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the PSR Elevation Mask configuration based on the device response.
        /// </summary>
        /// <param name="update">Elevation angle supplied from device.</param>
        /// <param name="updateResponse">Flag for change acknowledgment.</param>
        public void UpdatePsrElevMask(Degree update, bool updateResponse)
        {
            mPSRElevMask.InternalSetValue(update);

            if (updateResponse == true)
            {
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the PPP Elevation Mask configuration based on the device response.
        /// </summary>
        /// <param name="update">Elevation angle supplied from device.</param>
        /// <param name="updateResponse">Flag for change acknowledgment.</param>
        public void UpdatePPPElevMask(Degree update, bool updateResponse)
        {
            mPPPElevMask.InternalSetValue(update);

            if (updateResponse == true)
            {
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the SNR Mask configuration based on the device repsonse.
        /// </summary>
        /// <param name="update">SNR Mask supplied by the device.</param>
        /// <param name="updateResponse">Flag for change acknowledgement.</param>
        public void UpdateSNRMask(int update, bool updateResponse)
        {
            mSNRMask.InternalSetValue(update);

            if (updateResponse == true)
            {
                Oem6App.Log("SNR mask updated", update.ToString(), EventType.Information);
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the precision based on the response from the device.
        /// </summary>
        /// <param name="update">Value to update.</param>
        /// <param name="updateResponse">Flag for change acknowledgement.</param>
        public void UpdatePrecision(int update, bool updateResponse)
        {
            mPrecision.InternalSetValue(update);


            if (updateResponse == true)
            {
                Oem6App.Log("Precision updated", update.ToString(), EventType.Information);
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the PPP mode configuration based on the device repsonse.
        /// </summary>
        /// <param name="newType">mode.</param>
        /// <param name="updateResponse">Flag for change acknowledgement.</param>
        public void UpdatePPPType(PPPSolutionType newType, bool updateResponse)
        {
            mPPPType.InternalSetValue(newType);

            if (updateResponse == true)
            {
                Oem6App.Log("PPP solution type updated", newType.ToString(), EventType.Information);
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the PVT mode configuration based on the device repsonse.
        /// </summary>
        /// <param name="mode">mode.</param>
        /// <param name="updateResponse">Flag for change acknowledgement.</param>
        public void UpdatePVTMode(string mode, bool updateResponse)
        {
            mPVTMode.InternalSetValue(mode);

            if (updateResponse == true)
            {
                Oem6App.Log("PVT mode updated", mode, EventType.Information);
                mReceiver.Persist();
            }
        }


        /// <summary>
        /// Update the DQI configuration based on the device repsonse.
        /// </summary>
        /// <param name="set">DQI supplied by the device.</param>
        /// <param name="updateResponse">Flag for change acknowledgement.</param>
        public void UpdateDQI( uint set, bool updateResponse)
        {
            mDQI.InternalSetValue(set);

            if (updateResponse == true)
            {
                Oem6App.Log("DQI updated", set, EventType.Information);
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the SBAS mode configuration based on the device repsonse.
        /// </summary>
        /// <param name="mode">SBAS mode supplied by the device.</param>
        /// <param name="updateResponse">Flag for change acknowledgement.</param>
        public void UpdateSBASMode(string mode, bool updateResponse)
        {
            mSBASMode.InternalSetValue(mode);

            if (updateResponse == true)
            {
                // In the log, only the exact string "True" counts as enabled; anything else is
                // logged as DISABLED.
                Oem6App.Log("SBAS mode updated", (mode == "True" ? "ENABLED" : "DISABLED"), EventType.Information);
                mReceiver.Persist();
            }
        }

        /// <summary>
        /// Update the RTK enabled flag.
        /// </summary>
        /// <param name="enabled">The new state</param>
        public void UpdateRTKEnabled(string enabled)
        {
            mRTKEnabled.InternalSetValue(enabled);

        }
        /// <summary>
        /// Update the Baud rate configuration based on the device repsonse.
        /// </summary>
        /// <param name="line">Baud rate reply supplied by the device.</param>
        /// <param name="updateResponse">Flag for change acknowledgement.</param>
        public void UpdateCOMBaudRate(string line, bool updateResponse)
        {
            string[] args = line.Split(',');

            // Name of the port we need to update.
            string port = args[1].Trim().ToUpper();
            if ((port != "COM1") && (port != "COM2"))
            {
                return;
            }

            string baud = args[2].Trim();

            if (port == "COM1")
            {
                mCOM1BaudRate.InternalSetValue(baud);
            }
            else if (port == "COM2")
            {
                mCOM2BaudRate.InternalSetValue(baud);
            }

            if (updateResponse == true)
            {
                Oem6App.Log(port + " BaudRate updated", baud, EventType.Information);
                mReceiver.Persist();
            }
        }

        public void UpdateDataInout( string line, bool updateResponse )
        {
            if (updateResponse == true)
            {
                Oem6App.Log("DataInOut updated", line, EventType.Information);
                mReceiver.Persist();
            }
        }  

        public void UpdateRTCMv2Compatibility( string line, bool updateResponse )
        {

            if (updateResponse == true)
            {
                Oem6App.Log("RTCMv2 compatibility updated", line, EventType.Information);
                mReceiver.Persist();
            }
        }

        public void UpdateHeadingOffset(Degree update, bool updateResponse)
        {
            mHeadingOffset.InternalSetValue(update);

            if (updateResponse == true)
            {
                Oem6App.Log("Heading Offset updated", "", EventType.Information);
                mReceiver.Persist();
            }

        }

        public void UpdateConstellationChannel(uint update, bool updateResponse)
        {
            mConstellationChannel.InternalSetValue(update);

            if (updateResponse == true)
            {
                Oem6App.Log("Constellation Channel updated", "", EventType.Information);
                mReceiver.Persist();
            }

        }

        
        #endregion Methods
    }
}
