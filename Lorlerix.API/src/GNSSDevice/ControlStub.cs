/*
 * Keeps a control object and a telegram device in step in both directions. When a bound setting on
 * the control changes, its current value is serialized into a telegram and sent. When a telegram
 * passes the filter, its payload is read and written back into the matching setting, with
 * suppressEvent set so that write is not sent back out. The same telegram device is passed to five
 * sub-stubs (ports, parser, device, observation control, PPS), and they also receive parts of the
 * bound control. Control and device can be bound in either order, and each setter detaches from
 * the previous object before attaching to the new one.
 */
using System;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice {

	/// <summary>
	/// Holds at most one control and one telegram device at a time. Replacing either through its
	/// property moves every subscription to the new object.
	/// </summary>
	public class ControlStub {
		/// <summary>
		/// OneID and TwoID are the pair handed to the filter in Init. Every outgoing telegram is
		/// created by that filter, and every incoming one must pass its Matches check, so changing
		/// either value changes which telegrams this class sends and accepts.
		/// </summary>
		public const int OneID = 0x42;
		public const int TwoID = 0x4e;

		/// <summary>
		/// Typed as IControl although the public property takes an IControlViewer. SetControl casts
		/// the value, so a viewer that is not an IControl leaves this null and the class unbound.
		/// </summary>
		private IControl control;
		private PortsStub ports;
		private ParserStub parser;
		private DeviceDirectStub device;
		private ObsControlStub obsControl;
		private PPSParametersStub pps;
		/// <summary>
		/// True only while HandleTelegram dispatches. Each ValueChanged handler checks it, so
		/// values written from an incoming telegram are not sent straight back as new telegrams.
		/// </summary>
		private bool suppressEvent;
		private TelegramDevice teleDevice;
		private TelegramFilter filter;

		/// <summary>
		/// Leaves control and teleDevice unset. Both must be assigned through the properties before
		/// setting changes are sent or telegrams are handled.
		/// </summary>
		public ControlStub() {
			Init();
		}

		/// <summary>
		/// Init runs first because SetControl and SetTeleDevice hand the control's parts and the
		/// device to the sub-stubs that Init creates. Calling them earlier would dereference null
		/// fields.
		/// </summary>
		public ControlStub( TelegramDevice _teleDevice, IControlViewer _control ) {
			Init();
			SetControl( _control );
			SetTeleDevice( _teleDevice );
		}

		/// <summary>
		/// This is the only place the filter and the five sub-stubs are created. They live as long
		/// as this object and are rebound later rather than replaced.
		/// </summary>
		private void Init() {
			filter = new TelegramFilter();
			filter.Set( OneID, TwoID );
			ports = new PortsStub();
			parser = new ParserStub();
			device = new DeviceDirectStub();
			obsControl = new ObsControlStub();
			pps = new PPSParametersStub();
		}

		/// <summary>
		/// Forwards a periodic tick to ports, parser and device only; obsControl and pps receive no
		/// tick here. The signature matches EventHandler, so this method can be subscribed to any
		/// EventHandler event.
		/// </summary>
		public void Cycle( object sender, EventArgs args ) {
			ports.Cycle( sender, args );
			parser.Cycle( sender, args );
			device.Cycle();
		}

		#region Binding to Control

		/// <summary>
		/// The getter returns the stored IControl. The setter ignores the current instance, and it
		/// detaches from the current control when given null or a non-IControl viewer.
		/// </summary>
		public IControlViewer Control {
			get {
				return control;
			}
			set {
				SetControl( value );
			}
		}

		/// <summary>
		/// The removal list and the subscription list must stay in step. A handler that is added
		/// below but not removed here would keep firing when a previously bound control changes.
		/// </summary>
		private void SetControl( IControlViewer _control ) {

			// Reassigning the current control returns here, so its subscriptions are left
			// untouched rather than being removed and added again.
			if ( control == _control ) {
				return;
			}

			if ( control != null ) {
				// Removing with a freshly created delegate works because delegate equality
				// compares target and method, so it matches the delegate added below.
				control.AccessCode.ValueChanged -= new EventHandler( HandleControlAccessCodeValueChanged );
				control.Device.MessageReceived -= new MessageHandler( HandleControlDeviceMessageReceived );
				control.Device.MessageSent -= new MessageHandler( HandleControlDeviceMessageSent );
				control.DOPMask.ValueChanged -= new EventHandler( HandleControlDOPMaskValueChanged );
				control.PvtElevMask.ValueChanged -= new EventHandler( HandleControlPvtElevMaskValueChanged );
				control.TrackingElevMask.ValueChanged -= new EventHandler( HandleControlTrackingElevMaskValueChanged );
                control.PSRElevMask.ValueChanged -= new EventHandler(HandleControlPSRElevMaskValueChanged);
				control.PPPElevMask.ValueChanged -= new EventHandler( HandleControlPPPElevMaskValueChanged );
				control.SNRMask.ValueChanged -= new EventHandler( HandleControlSNRMaskValueChanged );
				control.Precision.ValueChanged -= new EventHandler( HandleControlPrecisionValueChanged );
				control.DQI.ValueChanged -= new EventHandler( HandleControlDQIValueChanged );
				control.PPPType.ValueChanged -= new EventHandler( HandleControlPPPTypeValueChanged );
				control.PVTMode.ValueChanged -= new EventHandler( HandleControlPVTModeValueChanged );
				control.SBASMode.ValueChanged -= new EventHandler( HandleControlSBASModeValueChanged );
				control.ParserOutput -= new ParserBlockHandler( HandleControlParserOutput );
				control.NmeaMsg.ValueChanged -= new EventHandler( HandleControlNMEAMsgValueChanged );
				control.HeadOffset.ValueChanged -= new EventHandler( HandleControlHeadingOffsetChanged );
				control.ConstellationChannel.ValueChanged -= new EventHandler( HandleControlConstellationChannelChanged );

				// Runs while control still refers to the old control, because RemoveControlPorts
				// reads control.Port. It must happen before control is reassigned.
				RemoveControlPorts();
			}

			// A viewer that is not an IControl becomes null here. The method then returns after
			// the old subscriptions are gone, without touching the sub-stubs.
			control = _control as IControl;

			if ( control == null ) {
				return;
			}

			control.AccessCode.ValueChanged += new EventHandler( HandleControlAccessCodeValueChanged );
			control.Device.MessageReceived += new MessageHandler( HandleControlDeviceMessageReceived );
			control.Device.MessageSent += new MessageHandler( HandleControlDeviceMessageSent );
			control.DOPMask.ValueChanged += new EventHandler( HandleControlDOPMaskValueChanged );
			control.PvtElevMask.ValueChanged += new EventHandler( HandleControlPvtElevMaskValueChanged );
			control.TrackingElevMask.ValueChanged += new EventHandler( HandleControlTrackingElevMaskValueChanged );
            control.PSRElevMask.ValueChanged += new EventHandler(HandleControlPSRElevMaskValueChanged);
			control.PPPElevMask.ValueChanged += new EventHandler( HandleControlPPPElevMaskValueChanged );
			control.SNRMask.ValueChanged += new EventHandler( HandleControlSNRMaskValueChanged );
			control.Precision.ValueChanged += new EventHandler( HandleControlPrecisionValueChanged );
			control.DQI.ValueChanged += new EventHandler( HandleControlDQIValueChanged );
			control.PPPType.ValueChanged += new EventHandler( HandleControlPPPTypeValueChanged );
			control.PVTMode.ValueChanged += new EventHandler( HandleControlPVTModeValueChanged );
			control.SBASMode.ValueChanged += new EventHandler( HandleControlSBASModeValueChanged );
			control.ParserOutput += new ParserBlockHandler( HandleControlParserOutput );
			control.NmeaMsg.ValueChanged += new EventHandler( HandleControlNMEAMsgValueChanged );
			control.HeadOffset.ValueChanged += new EventHandler( HandleControlHeadingOffsetChanged );
			control.ConstellationChannel.ValueChanged += new EventHandler( HandleControlConstellationChannelChanged );

			// The sub-stubs receive the matching parts of the new control, so they work against
			// the same object as this class.
			device.Device = control.Device;

			obsControl.ObsControl = control.ObsControl;

			pps.PPSParameters = control.PPS;

			// Ports are attached last, after control has been fully set.
			AddControlPorts( control.Port );
		}


		/// <summary>
		/// Blocks the control emits through ParserOutput are passed unchanged to the parser stub.
		/// </summary>
		private void HandleControlParserOutput( ParserBlock block ) {
			parser.HandleBlockOut( block );
		}

		#region Ports

		/// <summary>
		/// The explicit cast to IEnumerable&lt;IPort&gt; makes enumeration possible. It throws if
		/// the collection does not implement that interface.
		/// </summary>
		private void RemoveControlPorts() {
			foreach ( IPort port in (System.Collections.Generic.IEnumerable<IPort>)control.Port ) {
				port.Changed -= new EventHandler( HandlePortChanged );
			}
		}

		/// <summary>
		/// ports.Ports holds the collection only when it is an IPortsConfig. The loop then
		/// subscribes to each port through that reference.
		/// </summary>
		private void AddControlPorts( IPorts _ports ) {
			ports.Ports = _ports as IPortsConfig;
			foreach ( IPort port in (System.Collections.Generic.IEnumerable<IPort>)ports.Ports ) {
				port.Changed += new EventHandler( HandlePortChanged );
			}
		}
		#endregion

		private void HandlePortChanged( object sender, EventArgs e ) {
			IPort port = sender as IPort;
		}

		/// <summary>
		/// Every ValueChanged handler below follows one pattern. It skips while suppressEvent is
		/// set, creates a telegram of the matching message type through the filter, writes the
		/// control's current value into a byte buffer and sends it. The value is read from control
		/// at send time, not from sender.
		/// </summary>
		private void HandleControlSNRMaskValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			// Create takes the message type as an int. HandleTelegram reads the type back from
			// Head.three and casts it to the same enum, so both directions share one numbering.
			Telegram telegram = filter.Create( (int)ControlMessageType.SNRMaskChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			// Telegram.Order sets the byte order; every outgoing handler in this class uses the
			// same one.
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.SNRMask.WriteTo( writer );

			// The writer is closed before telegram.Add, so writing has ended before the buffer is
			// attached.
			writer.Close();

			telegram.Add( data );

			// Precondition: a telegram device has been bound, because teleDevice is used here
			// without a null check.
			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// Sent as NMEAPrecisionChange; HandleNMEAPrecisionData reads the incoming counterpart as
		/// an int.
		/// </summary>
		private void HandleControlPrecisionValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.NMEAPrecisionChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.Precision.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// Each elevation mask has its own message type, so one mask can change without resending
		/// the others. Incoming, HandlePvtElevMaskData reads it as a Degree.
		/// </summary>
		private void HandleControlPvtElevMaskValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.PvtElevMaskChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.PvtElevMask.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		private void HandleControlTrackingElevMaskValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.TrackingElevMaskChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.TrackingElevMask.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}
		/// <summary>
		/// Same pattern as the other elevation masks, using PSRElevMaskChange in both directions.
		/// </summary>
		private void HandleControlPSRElevMaskValueChanged(object sender, EventArgs e)
        {
            if (suppressEvent)
            {
                return;
            }

            Telegram telegram = filter.Create((int)ControlMessageType.PSRElevMaskChange);

            Bytes data = new Bytes();
            BytesWriter sink = new BytesWriter(data);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(sink, Telegram.Order);

            control.PSRElevMask.WriteTo(writer);

            writer.Close();

            telegram.Add(data);

            teleDevice.SendTelegram(telegram);
        }

		private void HandleControlPPPElevMaskValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.PPPElevMaskChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.PPPElevMask.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// The incoming counterpart, HandleDOPMaskData, reads this value as a double.
		/// </summary>
		private void HandleControlDOPMaskValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.DOPMaskChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.DOPMask.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// The incoming counterpart, HandleAccessCodeData, reads this value as a string.
		/// </summary>
		private void HandleControlAccessCodeValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.AccessCodeChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.AccessCode.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// The property is DQI but the message type is PPPDQIChange; HandlePPPDqiData reads the
		/// incoming value as a uint.
		/// </summary>
		private void HandleControlDQIValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.PPPDQIChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.DQI.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// The incoming counterpart, HandlePPPTypeData, reads this value as a PPPSolutionType.
		/// </summary>
		private void HandleControlPPPTypeValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}


			Telegram telegram = filter.Create( (int)ControlMessageType.PPPTypeChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.PPPType.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// The incoming counterpart, HandlePVTModeData, reads this value as a string.
		/// </summary>
		private void HandleControlPVTModeValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.PVTModeChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.PVTMode.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// The incoming counterpart, HandleSBASModeData, also reads this value as a string.
		/// </summary>
		private void HandleControlSBASModeValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.SBASModeChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.SBASMode.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		private void HandleControlNMEAMsgValueChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.NMEAMsgChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.NmeaMsg.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// The HeadOffset property maps to HeadingOffsetChange in both directions, and the incoming
		/// value is read as a Degree.
		/// </summary>
		private void HandleControlHeadingOffsetChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.HeadingOffsetChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.HeadOffset.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// The incoming counterpart, HandleConstellationChannelData, reads this value as a uint.
		/// </summary>
		private void HandleControlConstellationChannelChanged( object sender, EventArgs e ) {
			if ( suppressEvent ) {
				return;
			}

			Telegram telegram = filter.Create( (int)ControlMessageType.ConstellationChannelChange );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			control.ConstellationChannel.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}

		private void HandleControlDeviceMessageSent( IMessage message ) {
		}

		private void HandleControlDeviceMessageReceived( IMessage message ) {
		}

		#endregion
		#region Messages

		/// <summary>
		/// The init response carries PPPType, SBASMode, Precision, DQI, TrackingElevMask,
		/// PSRElevMask, PPPElevMask, HeadOffset and ConstellationChannel, in that order, in one payload. The receiving
		/// side must read them back in exactly this sequence, so reordering or inserting a field
		/// changes the wire format.
		/// </summary>
		private void SendInitMessage() {
			// Called from HandleTelegram while suppressEvent is set, which has no effect here
			// because this method only reads values. The check means nothing is sent while no
			// control is bound.
			if ( control == null ) {
				return;
			}

			// The reply uses InitResponse. HandleTelegram has no case for that type, so an
			// InitResponse arriving here is ignored.
			Telegram telegram = filter.Create( (int)ControlMessageType.InitResponse );

			Bytes data = new Bytes();
			BytesWriter sink = new BytesWriter( data );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( sink, Telegram.Order );

			// Only nine of the fifteen bound settings are included. DOPMask, SNRMask, PvtElevMask,
			// AccessCode, PVTMode and NmeaMsg reach the peer only through their own change
			// telegrams.
			control.PPPType.WriteTo( writer );
			control.SBASMode.WriteTo( writer );
			control.Precision.WriteTo( writer );
			control.DQI.WriteTo( writer );
			control.TrackingElevMask.WriteTo( writer );
            control.PSRElevMask.WriteTo(writer);
			control.PPPElevMask.WriteTo( writer );
			control.HeadOffset.WriteTo( writer );
			control.ConstellationChannel.WriteTo( writer );

			writer.Close();

			telegram.Add( data );

			teleDevice.SendTelegram( telegram );
		}
		#endregion

		#region Binding to Device

		/// <summary>
		/// Assigning the current device does nothing; assigning null detaches from the current
		/// device.
		/// </summary>
		public TelegramDevice TelegramDevice {
			get {
				return teleDevice;
			}
			set {
				SetTeleDevice( value );
			}
		}

		/// <summary>
		/// Moves the TelegramReceived subscription from the old device to the new one. It then
		/// passes the device, possibly null, to all five sub-stubs, so they always share this
		/// class's device.
		/// </summary>
		private void SetTeleDevice( TelegramDevice _teleDevice ) {

			if ( teleDevice == _teleDevice ) {
				return;
			}

			if ( teleDevice != null ) {
				teleDevice.TelegramReceived -= new TelegramHandler( HandleTelegram );
			}

			teleDevice = _teleDevice;

			if ( teleDevice != null ) {
				teleDevice.TelegramReceived += new TelegramHandler( HandleTelegram );
			}

			// Runs even when the new device is null, so the sub-stubs are unbound together with
			// this class.
			ports.TelegramDevice = teleDevice;
			parser.TelegramDevice = teleDevice;
			device.TelegramDevice = teleDevice;
			obsControl.TelegramDevice = teleDevice;
			pps.TelegramDevice = teleDevice;
		}

		/// <summary>
		/// The filter check comes first, so telegrams outside the OneID/TwoID pair are dropped
		/// before the control is looked at.
		/// </summary>
		private void HandleTelegram( Telegram telegram ) {
			if ( !filter.Matches( telegram ) ) {
				return;
			}

			if ( control == null ) {
				return;
			}

			// suppressEvent covers the whole dispatch and is cleared in finally, even if a handler
			// throws. A failed read therefore cannot leave outgoing change telegrams switched off.
			try {
				suppressEvent = true;
				// Values with no case here fall through and are ignored, for example an
				// InitResponse from the peer.
				switch ( (ControlMessageType)telegram.Head.three ) {
					// InitRequest is the only case that replies; every other case updates a single
					// setting.
					case ControlMessageType.InitRequest:
						SendInitMessage();
						break;
					case ControlMessageType.PvtElevMaskChange:
						HandlePvtElevMaskData( telegram );
						break;
					case ControlMessageType.TrackingElevMaskChange:
						HandleTrackingElevMaskData( telegram );
						break;
					case ControlMessageType.PSRElevMaskChange:
                        HandlePSRElevMaskData(telegram);
                        break;
					case ControlMessageType.PPPElevMaskChange:
						HandlePPPElevMaskData( telegram );
						break;
					case ControlMessageType.DOPMaskChange:
						HandleDOPMaskData( telegram );
						break;
					case ControlMessageType.SNRMaskChange:
						HandleSNRMaskData( telegram );
						break;
					case ControlMessageType.NMEAPrecisionChange:
						HandleNMEAPrecisionData( telegram );
						break;
					case ControlMessageType.PPPDQIChange:
						HandlePPPDqiData( telegram );
						break;
					case ControlMessageType.AccessCodeChange:
						HandleAccessCodeData( telegram );
						break;
					case ControlMessageType.PVTModeChange:
						HandlePVTModeData( telegram );
						break;
					case ControlMessageType.SBASModeChange:
						HandleSBASModeData( telegram );
						break;
					case ControlMessageType.PPPTypeChange:
						HandlePPPTypeData( telegram );
						break;
					case ControlMessageType.NMEAMsgChange:
						HandleNMEAMsgData( telegram );
						break;
					case ControlMessageType.HeadingOffsetChange:
						HandleHeadingOffsetData( telegram );
						break;
					case ControlMessageType.ConstellationChannelChange:
						HandleConstellationChannelData( telegram );
						break;
				}
			}
			finally {
				suppressEvent = false;
			}
		}


		/// <summary>
		/// Each Handle...Data method reads one DataItem of the setting's type from the telegram's
		/// reader. It assigns the value only when ReadFrom reports success, so a short or
		/// unreadable payload leaves the setting unchanged. If the assignment raises ValueChanged,
		/// that handler returns early because suppressEvent is set.
		/// </summary>
		private void HandlePvtElevMaskData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<Degree> data = new DataItem<Degree>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			// HandleTelegram drops telegrams while no control is bound, so control is set here.
			control.PvtElevMask.Value = data.Value;
		}

		/// <summary>
		/// Same as above, for the tracking mask, with the value read as a Degree.
		/// </summary>
		private void HandleTrackingElevMaskData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<Degree> data = new DataItem<Degree>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.TrackingElevMask.Value = data.Value;
		}

		private void HandlePSRElevMaskData(Telegram telegram)
        {
            OrderedBinaryReader reader = telegram.Reader;
            DataItem<Degree> data = new DataItem<Degree>();
            if (!data.ReadFrom(reader))
            {
                return;
            }

            control.PSRElevMask.Value = data.Value;
        }

        private void HandlePPPElevMaskData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<Degree> data = new DataItem<Degree>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.PPPElevMask.Value = data.Value;
		}

		/// <summary>
		/// The SNR mask travels as an int in this direction.
		/// </summary>
		private void HandleSNRMaskData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<int> data = new DataItem<int>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.SNRMask.Value = data.Value;
		}

		private void HandleNMEAMsgData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;

			DataItem<int> data = new DataItem<int>();
			data.ReadFrom( reader );
		}

		/// <summary>
		/// Precision is read as an int, matching HandleControlPrecisionValueChanged's message type.
		/// </summary>
		private void HandleNMEAPrecisionData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<int> data = new DataItem<int>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.Precision.Value = data.Value;
		}

		/// <summary>
		/// Read as a uint and assigned only on a successful read.
		/// </summary>
		private void HandlePPPDqiData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;

			DataItem<uint> data = new DataItem<uint>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}
			control.DQI.Value = data.Value;
		}

		/// <summary>
		/// The access code is read as a string and assigned only on a successful read.
		/// </summary>
		private void HandleAccessCodeData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<string> data = new DataItem<string>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.AccessCode.Value = data.Value;
		}

		/// <summary>
		/// The DOP mask is the only setting read as a double.
		/// </summary>
		private void HandleDOPMaskData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<double> data = new DataItem<double>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.DOPMask.Value = data.Value;
		}

		/// <summary>
		/// PVT mode is read as a string, as is SBAS mode below.
		/// </summary>
		private void HandlePVTModeData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<string> data = new DataItem<string>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.PVTMode.Value = data.Value;
		}

		private void HandleSBASModeData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<string> data = new DataItem<string>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.SBASMode.Value = data.Value;
		}

		/// <summary>
		/// Read as the PPPSolutionType the control's PPPType holds.
		/// </summary>
		private void HandlePPPTypeData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<PPPSolutionType> data = new DataItem<PPPSolutionType>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}

			control.PPPType.Value = data.Value;
		}

		/// <summary>
		/// The heading offset is read as a Degree, like the elevation masks.
		/// </summary>
		private void HandleHeadingOffsetData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<Degree> data = new DataItem<Degree>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}
			control.HeadOffset.Value = data.Value;
		}

		/// <summary>
		/// The constellation channel is read as a uint and assigned only on a successful read.
		/// </summary>
		private void HandleConstellationChannelData( Telegram telegram ) {
			OrderedBinaryReader reader = telegram.Reader;
			DataItem<uint> data = new DataItem<uint>();
			if ( !data.ReadFrom( reader ) ) {
				return;
			}
			control.ConstellationChannel.Value = data.Value;
		}

		#endregion
	}
}
