/*
 * Mirrors a set of receiver control settings on the host side and keeps them in step with the
 * device over a telegram link. Each setting lives in a DataItem. A local change raises
 * ValueChanged, whose handler serializes the value into a telegram of the matching message type
 * and sends it through the TelegramDevice. Incoming telegrams that pass the filter are dispatched
 * by message type, decoded into a temporary item and copied into the stored item while
 * suppressEvent is set, so received values are not echoed back. Until an InitData telegram has
 * been read in full, each Cycle call sends an InitRequest at most once per RequestInterval. The
 * TelegramDevice must be assigned before that, and it is also handed on to the port, parser,
 * device, observation and PPS sub-proxies.
 */
using System;
using IXMETRA;

using Lorlerix.API;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.GNSSDevice
{
	/// <summary>
	/// Implements both interfaces with the same DataItem instances: IControlViewer exposes them as
	/// read views and IControl as config views, so a value written through one is seen through the
	/// other.
	/// </summary>
	public class ControlProxy : IControl, IControlViewer
	{
		/// <summary>
		/// Minimum gap in milliseconds between two InitRequest telegrams sent by SendInitRequest.
		/// </summary>
		public const int RequestInterval = 2000;
		
		/// <summary>
		/// Set only by HandleInitData after all nine initial values were read; while it is false,
		/// Cycle keeps requesting them.
		/// </summary>
		bool                      isInit;
		
		/// <summary>
		/// Each of these six masks has a ValueChanged handler wired in the constructor, so a local
		/// change is sent to the device.
		/// </summary>
		DataItem<Degree>          pvtElevMask;
		DataItem<Degree>          trackingElevMask;
		DataItem<Degree>          psrElevMask;
		DataItem<Degree>          pppElevMask;
		DataItem<double>          dopMask;
		DataItem<int>             snrMask;
		
		DeviceDirectProxy         device;
		
		PortsProxy                port;
		PPSParametersProxy        pps;
		
		DataItem<string>          accessCode;
		DataItem<PPPSolutionType> pppType;
		DataItem<string>          pvtMode;
		
		DataItem<int>             nmeaPrecision;
		DataItem<uint>            pppDqi;
		DataItem<string>          sbasMode;
		
		DataItem<string>          rtkEnabled;
		
		DataItem<string> com2DataInOut;
		DataItem<string> rtcmv2Compatibility;
		DataItem<string> com1BaudRate;
		DataItem<string> com2BaudRate;
		
		DataItem<string> nmeaMsg;
		DataItem<Degree> headingOffset;
		DataItem<uint>   constellationChannel;
		
		/// <summary>
		/// True while an incoming telegram is being applied; every change handler returns early
		/// while it is set, so values taken from the device are not sent back to it.
		/// </summary>
		bool                      suppressEvent;
		ParserProxy               parser;
		ObsControlProxy           obsControl;
		
		TelegramDevice            teleDevice;
		/// <summary>
		/// Timer age of the last InitRequest. It starts at 0, so the first request goes out only
		/// once the timer age passes RequestInterval.
		/// </summary>
		double                    lastInitRequestTimeMS;
		/// <summary>
		/// Set in the constructor from the two control IDs; it both creates outgoing telegrams and
		/// decides which incoming telegrams belong to this control.
		/// </summary>
		TelegramFilter            filter;
		
		/// <summary>
		/// Subscribers of ParserOutput; HandleParserOutput forwards each block from the parser to
		/// them.
		/// </summary>
		ParserBlockHandler        pHandler;
		
		event EventHandler        onInitialised;
		
		/// <summary>
		/// Raised after each successfully read InitData telegram, so a handler can run more than
		/// once if the device sends InitData again.
		/// </summary>
		public event EventHandler Initialised
		{
			add
			{
				// Adds and removes lock the instance so concurrent subscribers do not lose each
				// other's handlers; the raising code copies the delegate before calling it.
				lock(this)
				{
					this.onInitialised += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.onInitialised -= value;
				}
			}
		}
		
		public ControlProxy()
		{
			this.isInit  = false;
			
			// The filter is set before anything else, because every send and receive path below
			// creates or matches telegrams through it.
			this.filter.Set(ControlStub.OneID, ControlStub.TwoID);
			
			this.pvtElevMask      = new DataItem<Degree>();
			this.trackingElevMask = new DataItem<Degree>();
			this.psrElevMask      = new DataItem<Degree>();
			this.pppElevMask      = new DataItem<Degree>();
			this.dopMask          = new DataItem<double>();
			this.snrMask          = new DataItem<int>();
			
			
			this.nmeaPrecision    = new DataItem<int>();
			this.pppDqi           = new DataItem<uint>();
			this.accessCode       = new DataItem<string>();
			this.pppType          = new DataItem<PPPSolutionType>();
			this.pvtMode          = new DataItem<string>();
			this.sbasMode         = new DataItem<string>();
			
			this.rtkEnabled          = new DataItem<string>();
			this.com2DataInOut       = new DataItem<string>();
			this.rtcmv2Compatibility = new DataItem<string>();
			this.com1BaudRate        = new DataItem<string>();
			this.com2BaudRate        = new DataItem<string>();
			
			this.nmeaMsg       = new DataItem<string>();
			this.headingOffset = new DataItem<Degree>();
			this.constellationChannel = new DataItem<uint>();
			
			this.device           = new DeviceDirectProxy();
			this.port             = new PortsProxy();
			
			this.parser           = new ParserProxy();
			// Blocks produced by the parser reach ParserOutput subscribers through
			// HandleParserOutput.
			this.parser.ParserOutput += this.HandleParserOutput;
			
			this.obsControl       = new ObsControlProxy();
			
			this.pps              = new PPSParametersProxy();
			
			// Each subscription turns a local change of that item into one outgoing telegram;
			// items without a subscription here, such as nmeaMsg, are never sent from this class.
			this.pvtElevMask.ValueChanged      += this.HandleControlPvtElevMaskValueChanged;
			this.trackingElevMask.ValueChanged += this.HandleControlTrackingElevMaskValueChanged;
			this.psrElevMask.ValueChanged      += this.HandleControlPSRElevMaskValueChanged;
			this.pppElevMask.ValueChanged      += this.HandleControlPPPElevMaskValueChanged;
			this.dopMask.ValueChanged          += this.HandleDOPMaskValueChanged;
			this.snrMask.ValueChanged          += this.HandleSNRMaskValueChanged;
			
			this.nmeaPrecision.ValueChanged    += this.HandleNMEAPrecisionValueChanged;
			this.pppDqi.ValueChanged           += this.HandlePPPDQIValueChanged;
			this.accessCode.ValueChanged       += this.HandleAccessCodeValueChanged;
			this.headingOffset.ValueChanged    += this.HandleHeadingOffsetValueChanged;
			this.pvtMode.ValueChanged          += this.HandlePVTModeValueChanged;
			this.sbasMode.ValueChanged         += this.HandleSBASModeValueChanged;
			
			this.pppType.ValueChanged          += this.HandlePPPTypeValueChanged;
			this.constellationChannel.ValueChanged += this.HandleConstellationChannelValueChanged;
		}
		
		public bool IsInit
		{
			get {return this.isInit;}
		}
		
		
		
		/// <summary>
		/// Sends the new PVT elevation mask as a PvtElevMaskChange telegram whose body is the item
		/// serialized in Telegram.Order. The other change handlers repeat these steps for their own
		/// item and message type.
		/// </summary>
		void HandleControlPvtElevMaskValueChanged(object sender, EventArgs e)
		{
			// Skipped while a received value is being applied; otherwise the device's own value
			// would be sent straight back to it.
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.PvtElevMaskChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			// Telegram.Order fixes the byte order, and the receive path reads bodies with the same
			// order.
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.pvtElevMask.WriteTo(writer);
			// The writer is closed before its buffer is attached, so the telegram carries the
			// completed bytes.
			writer.Close();
			
			telegram.Add(bytes);
			
			// TelegramDevice must be assigned before any setting is changed locally, since the
			// telegram is sent through it here.
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps as the PVT handler, for the tracking elevation mask and
		/// TrackingElevMaskChange.
		/// </summary>
		void HandleControlTrackingElevMaskValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.TrackingElevMaskChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.trackingElevMask.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps for the PSR elevation mask and PSRElevMaskChange.
		/// </summary>
		void HandleControlPSRElevMaskValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.PSRElevMaskChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.psrElevMask.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps for the PPP elevation mask and PPPElevMaskChange.
		/// </summary>
		void HandleControlPPPElevMaskValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.PPPElevMaskChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.pppElevMask.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps for the DOP mask, whose value is a double.
		/// </summary>
		void HandleDOPMaskValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.DOPMaskChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.dopMask.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps for the SNR mask, whose value is an int.
		/// </summary>
		void HandleSNRMaskValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.SNRMaskChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.snrMask.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		void HandlePSRElevMaskValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.PSRElevMaskChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.psrElevMask.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		void HandlePPPElevMaskValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.PPPElevMaskChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.pppElevMask.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps for the PPP DQI value and PPPDQIChange.
		/// </summary>
		void HandlePPPDQIValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.PPPDQIChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.pppDqi.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps for the NMEA precision and NMEAPrecisionChange.
		/// </summary>
		void HandleNMEAPrecisionValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.NMEAPrecisionChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.nmeaPrecision.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps for the access code string and AccessCodeChange.
		/// </summary>
		void HandleAccessCodeValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.AccessCodeChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.accessCode.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same steps for the heading offset and HeadingOffsetChange.
		/// </summary>
		void HandleHeadingOffsetValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.HeadingOffsetChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			this.headingOffset.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Same pattern, with type 17.
		/// </summary>
		void HandleConstellationChannelValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.ConstellationChannelChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  bwriter = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(bwriter, Telegram.Order);
			// Written with Telegram.Order, which matches how the ConstellationChannelChange case
			// in HandleTeleDeviceTelegramReceived reads it back.
			this.constellationChannel.WriteTo(writer);
			writer.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Sends the PVT mode string as a PVTModeChange telegram, built the same way as the
		/// handlers above.
		/// </summary>
		void HandlePVTModeValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.PVTModeChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  btwriter = new BytesWriter(bytes);
			OrderedBinaryWriter bwriter = new OrderedBinaryWriter(btwriter);
			this.pvtMode.WriteTo(bwriter);
			bwriter.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Sends the SBAS mode string as an SBASModeChange telegram.
		/// </summary>
		void HandleSBASModeValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.SBASModeChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  btwriter = new BytesWriter(bytes);
			OrderedBinaryWriter bwriter = new OrderedBinaryWriter(btwriter);
			this.sbasMode.WriteTo(bwriter);
			bwriter.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		/// <summary>
		/// Sends the PPP solution type as a PPPTypeChange telegram.
		/// </summary>
		void HandlePPPTypeValueChanged(object sender, EventArgs e)
		{
			if(this.suppressEvent) return;
			
			Telegram  telegram = this.filter.Create((int)ControlMessageType.PPPTypeChange);
			
			Bytes        bytes = new Bytes();
			BytesWriter  btwriter = new BytesWriter(bytes);
			OrderedBinaryWriter bwriter = new OrderedBinaryWriter(btwriter);
			this.pppType.WriteTo(bwriter);
			bwriter.Close();
			
			telegram.Add(bytes);
			
			this.teleDevice.SendTelegram(telegram);
		}
		
		
		
		/// <summary>
		/// Copies the delegate to a local before testing it, so a subscriber removed on another
		/// thread between the test and the call cannot leave a null to invoke.
		/// </summary>
		void HandleParserOutput(ParserBlock block)
		{
			ParserBlockHandler h = this.pHandler;
			if(h!=null) h(block);
		}
		
		/// <summary>
		/// Meant to be called repeatedly. Each call may send an InitRequest and then advances the
		/// ports, parser, device and PPS proxies in that order.
		/// </summary>
		public void Cycle(object sender, EventArgs args)
		{
			// Once InitData has been read, this step stops, and later values from the device
			// arrive only through change telegrams.
			if(!this.isInit) this.SendInitRequest();
			
			this.port.Cycle(sender,args);
			this.parser.Cycle(sender,args);
			this.device.Cycle();
			this.pps.Cycle(sender,args);
		}
		
		public event ParserBlockHandler ParserOutput
		{
			add
			{
				lock(this)
				{
					this.pHandler += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.pHandler -= value;
				}
			}
		}
		
		/// <summary>
		/// Viewer side of the masks; IControl returns the same objects as config interfaces further
		/// down.
		/// </summary>
		public IDataItem<Degree> PvtElevMask
		{
			get {return this.pvtElevMask;}
		}
		
		public IDataItem<Degree> TrackingElevMask
		{
			get {return this.trackingElevMask;}
		}
		
		public IDataItem<Degree> PSRElevMask
		{
			get {return this.psrElevMask;}
		}
		
		public IDataItem<Degree> PPPElevMask
		{
			get {return this.pppElevMask;}
		}
		
		public IDataItem<double> DOPMask
		{
			get {return this.dopMask;}
		}
		
		public IDataItem<int> SNRMask
		{
			get {return this.snrMask;}
		}
		
		/// <summary>
		/// Device, Port and PPS hand out the sub-proxies that SetTeleDevice keeps connected to the
		/// same TelegramDevice.
		/// </summary>
		public IDeviceListener Device
		{
			get {return this.device;}
		}
		
		public IPorts Port
		{
			get {return this.port;}
		}
		
		public IPPSParameters PPS
		{
			get {return this.pps;}
		}
		
		public IDataItem<string> AccessCode
		{
			get {return this.accessCode;}
		}
		
		public IDataItem<PPPSolutionType> PPPType
		{
			get {return this.pppType;}
		}
		
		public IDataItem<string> PVTMode
		{
			get {return this.pvtMode;}
		}
		
		public IDataItem<string> SBASMode
		{
			get {return this.sbasMode;}
		}
		
		public IDataItem<uint> DQI
		{
			get {return this.pppDqi;}
		}
		
		public IDataItem<int> Precision
		{
			get {return this.nmeaPrecision;}
		}
		
		public IDataItem<string> RTKEnabled
		{
			get {return this.rtkEnabled;}
		}
		
		public IDataItem<string> COM1BaudRate
		{
			get {return this.com1BaudRate;}
		}
		
		public IDataItem<string> COM2BaudRate
		{
			get {return this.com2BaudRate;}
		}
		
		public IDataItem<string> Com2DataInOut
		{
			get {return this.com2DataInOut;}
		}
		
		public IDataItem<string> RTCMv2Compatibility
		{
			get {return this.rtcmv2Compatibility;}
		}
		
		public IObsControl ObsControl
		{
			get {return this.obsControl;}
		}
		
		public IDataItem<Degree> HeadOffset
		{
			get {return this.headingOffset;}
		}
		
		public IDataItem<uint> ConstellationChannel
		{
			get {return this.constellationChannel;}
		}
		
		/// <summary>
		/// NmeaMsg is reachable only through the interfaces. It is filled by NMEAMsgChange
		/// telegrams and has no outgoing change handler.
		/// </summary>
		IDataItem<string> IControlViewer.NmeaMsg
		{
			get {return this.nmeaMsg;}
		}
		
		public void UpdateNMEAInterval(string port, IPortsConfig ports, string interval)
		{
		}

		
		/// <summary>
		/// Config views of the same DataItem fields, so a value change made through them reaches
		/// the change handlers wired in the constructor.
		/// </summary>
		IDataItemConfig<Degree>          IControl.PvtElevMask
		{
			get {return this.pvtElevMask;}
		}
		
		IDataItemConfig<Degree>          IControl.TrackingElevMask
		{
			get {return this.trackingElevMask;}
		}
		
		IDataItemConfig<Degree>          IControl.PSRElevMask
		{
			get {return this.psrElevMask;}
		}
		
		IDataItemConfig<Degree>          IControl.PPPElevMask
		{
			get {return this.pppElevMask;}
		}
		
		IDataItemConfig<double>          IControl.DOPMask
		{
			get {return this.dopMask;}
		}
		
		IDataItemConfig<int>             IControl.SNRMask
		{
			get {return this.snrMask;}
		}
		
		IDataItemConfig<int>             IControl.Precision
		{
			get {return this.nmeaPrecision;}
		}
		
		IDataItemConfig<uint>            IControl.DQI
		{
			get {return this.pppDqi;}
		}
		
		/// <summary>
		/// The device and port are exposed here under different interfaces than in the viewer
		/// properties, but they are the same instances.
		/// </summary>
		IDeviceDirect          IControl.Device
		{
			get {return this.device;}
		}
		
		IPortsConfig           IControl.Port
		{
			get {return this.port;}
		}
		
		IPPSParametersConfig   IControl.PPS
		{
			get {return this.pps;}
		}

		IDataItemConfig<string>          IControl.AccessCode
		{
			get {return this.accessCode;}
		}
		
		IDataItemConfig<string>          IControl.NmeaMsg
		{
			get {return this.nmeaMsg;}
		}
		
		
		
		IDataItemConfig<PPPSolutionType> IControl.PPPType
		{
			get {return this.pppType;}
		}
		
		IDataItemConfig<Degree>       IControl.HeadOffset
		{
			get {return this.headingOffset;}
		}
		
		IDataItemConfig<string>       IControl.PVTMode
		{
			get {return this.pvtMode;}
		}
		
		IDataItemConfig<string>       IControl.SBASMode
		{
			get {return this.sbasMode;}
		}
		
		IDataItemConfig<uint>         IControl.ConstellationChannel
		{
			get {return this.constellationChannel;}
		}

		/// <summary>
		/// Assignment goes through SetTeleDevice so the event subscription moves with the device.
		/// </summary>
		public TelegramDevice TelegramDevice
		{
			get {return this.teleDevice;}
			set {this.SetTeleDevice(value);}
		}
		
		void SetTeleDevice(TelegramDevice _teleDevice)
		{
			// Reassigning the same device returns early, which keeps TelegramReceived from being
			// subscribed twice.
			if(this.teleDevice==_teleDevice) return;
			
			// The handler is detached from the old device before the field changes, so telegrams
			// from it no longer reach this instance. Assigning null detaches without attaching
			// anything.
			if(this.teleDevice!=null) this.teleDevice.TelegramReceived -= this.HandleTeleDeviceTelegramReceived;
			this.teleDevice = _teleDevice;
			if(this.teleDevice!=null) this.teleDevice.TelegramReceived += this.HandleTeleDeviceTelegramReceived;
			
			// Every sub-proxy is pointed at the same device, null included, so all of them use one
			// link.
			this.port.TelegramDevice      = this.teleDevice;
			this.parser.TelegramDevice    = this.teleDevice;
			this.device.TelegramDevice    = this.teleDevice;
			this.obsControl.TelegramDevice= this.teleDevice;
			this.pps.TelegramDevice       = this.teleDevice;
		}





		
		void HandleTeleDeviceTelegramReceived(Telegram telegram)
		{
			// Telegrams that do not match the filter are ignored before the flag is touched.
			if(!this.filter.Matches(telegram)) return;
			
			try
			{
				// Set for the whole dispatch so that values copied in by UpdateDataItem do not
				// trigger change telegrams. The finally clears it even if a helper throws.
				this.suppressEvent = true;
				
				// Head.three carries the message type. Types not listed here, and StayAlive, cause
				// no change.
				switch((ControlMessageType)telegram.Head.three)
				{
				case ControlMessageType.InitData            : this.HandleInitData(telegram.Body);            break;
				case ControlMessageType.PvtElevMaskChange   : this.HandlePvtElevMaskData(telegram.Body);     break;
				case ControlMessageType.TrackingElevMaskChange: this.HandleTrackingElevMaskData(telegram.Body);     break;
				case ControlMessageType.PSRElevMaskChange   : this.HandlePSRElevMaskData(telegram.Body);  break;
				case ControlMessageType.PPPElevMaskChange   : this.HandlePPPElevMaskData(telegram.Body);     break;
				case ControlMessageType.DOPMaskChange       : this.HandleDOPMaskData(telegram.Body);         break;
				case ControlMessageType.SNRMaskChange       : this.HandleSNRMaskData(telegram.Body);         break;
				case ControlMessageType.NMEAPrecisionChange : this.HandleNMEAPrecisionData(telegram.Body);   break;
				case ControlMessageType.PPPDQIChange        : this.HandlePPPDqiData(telegram.Body);          break;
				case ControlMessageType.AccessCodeChange    : this.HandleAccessCodeData(telegram.Body);      break;
				case ControlMessageType.PPPTypeChange       : this.HandlePPPTypeData(telegram.Body);         break;
				case ControlMessageType.PVTModeChange       : this.HandlePVTModeData(telegram.Body);         break;
				case ControlMessageType.SBASModeChange      : this.HandleSBASModeData(telegram.Body);        break;
				case ControlMessageType.NMEAMsgChange       : this.HandleNMEAData(telegram.Body);            break;
				case ControlMessageType.HeadingOffsetChange : this.HandleHeadingOffsetData(telegram.Body);  break;
				// Decoded inline with Telegram.Order, in the same way the other cases do inside
				// their helper methods.
				case ControlMessageType.ConstellationChannelChange: this.UpdateDataItem(this.constellationChannel, new OrderedBinaryReader(new BytesReader(telegram.Body), Telegram.Order)); break;
				case ControlMessageType.StayAlive           : break;
				}
			}
			finally
			{
				this.suppressEvent = false;
			}
		}
		
		/// <summary>
		/// Each of these helpers wraps the body in a reader with Telegram.Order and copies one
		/// value in via UpdateDataItem. A read failure leaves the stored value unchanged and is not
		/// reported to the caller.
		/// </summary>
		void HandleDOPMaskData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.dopMask, reader);
		}
		
		void HandleSNRMaskData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.snrMask, reader);
		}
		
		void HandleNMEAPrecisionData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.nmeaPrecision, reader);
		}
		
		void HandlePPPDqiData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.pppDqi, reader);
		}
		
		void HandlePvtElevMaskData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.pvtElevMask, reader);
		}
		
		void HandleTrackingElevMaskData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.trackingElevMask, reader);
		}
		
		void HandlePSRElevMaskData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.psrElevMask, reader);
		}
		
		void HandlePPPElevMaskData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.pppElevMask, reader);
		}
		
		void HandleAccessCodeData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.accessCode, reader);
		}
		
		void HandlePPPTypeData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.pppType, reader);
		}
		
		void HandlePVTModeData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.pvtMode, reader);
		}
		
		void HandleSBASModeData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			this.UpdateDataItem(this.sbasMode, reader);
		}
		
		/// <summary>
		/// The only path in this class that sets nmeaMsg.
		/// </summary>
		void HandleNMEAData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);

			this.UpdateDataItem(this.nmeaMsg, reader);
		}
		
		void HandleHeadingOffsetData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);

			this.UpdateDataItem(this.headingOffset, reader);
		}
		
		/// <summary>
		/// Reads the initial snapshot. The nine values must be read in exactly this order because
		/// they share one reader, and each read starts where the previous one ended.
		/// </summary>
		void HandleInitData(Bytes bytes)
		{
			BytesReader         breader = new BytesReader(bytes);
			OrderedBinaryReader reader  = new OrderedBinaryReader(breader, Telegram.Order);
			
			bool okay = true;
			
			// The call stands to the left of && so it always runs: after a failed read, okay stays
			// false but the remaining items are still attempted. For example, if sbasMode fails,
			// pppType keeps its new value, nmeaPrecision and the later items are still read from
			// the reader's current position, and okay ends false.
			okay = this.UpdateDataItem(this.pppType, reader)           && okay;
			okay = this.UpdateDataItem(this.sbasMode, reader)          && okay;
			okay = this.UpdateDataItem(this.nmeaPrecision, reader)     && okay;
			okay = this.UpdateDataItem(this.pppDqi, reader)            && okay;
			okay = this.UpdateDataItem(this.trackingElevMask, reader)  && okay;
			okay = this.UpdateDataItem(this.psrElevMask, reader)       && okay;
			okay = this.UpdateDataItem(this.pppElevMask, reader)       && okay;
			okay = this.UpdateDataItem(this.headingOffset, reader)     && okay;
			okay = this.UpdateDataItem(this.constellationChannel, reader) && okay;
			
			// On any failure isInit stays false, so Cycle requests InitData again after
			// RequestInterval. Items already updated keep their new values.
			if(!okay)
			{
				System.Diagnostics.Trace.WriteLine("Failed to read InitData message.");
				return;
			}
			
			
			// Set before Initialised is raised, so handlers already see IsInit as true.
			this.isInit = true;
			// Copied to a local for the same reason as in HandleParserOutput.
			EventHandler h = this.onInitialised;
			if(h!=null) h(this, EventArgs.Empty);
		}
		
		/// <summary>
		/// Reads into a fresh item first, so the stored item is assigned only after a successful
		/// read. Returns false on a failed read or on any exception.
		/// </summary>
		bool UpdateDataItem<T>(DataItem<T> item, OrderedBinaryReader reader)
		{
			try
			{
				DataItem<T> tmp = new DataItem<T>();
				if(!tmp.ReadFrom(reader)) return false;

				// While the dispatcher has suppressEvent set, any ValueChanged raised by this
				// assignment does not send a telegram.
				item.Value = tmp.Value;
			}
			catch(Exception) {return false;}
			
			return true;
		}
		
		/// <summary>
		/// Limits InitRequest telegrams to one per RequestInterval.
		/// </summary>
		void SendInitRequest()
		{
			double dt = Timer.AgeMS - this.lastInitRequestTimeMS;
			// dt<0 covers a timer age below the stored time, which would otherwise block requests
			// until the timer caught up. For example, with the last request at 5000 ms, dt is 1500
			// at 6500 and nothing is sent; at 7100 dt is 2100 and a request goes out.
			if(dt > RequestInterval || dt<0)
			{
				// The request carries only the header created by the filter; no body is added.
				Telegram  telegram = this.filter.Create((int)ControlMessageType.InitRequest);
				
				this.teleDevice.SendTelegram(telegram);
				// The time is recorded only when a request is actually sent.
				this.lastInitRequestTimeMS = Timer.AgeMS;
			}
		}
		
	}
}
