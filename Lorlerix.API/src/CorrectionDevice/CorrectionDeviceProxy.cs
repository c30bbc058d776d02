/*
 * Mirrors the state of a remote correction device over a telegram link: requests go out as
 * telegrams built through a shared filter, and replies rebuild the local operating mode, stream
 * IDs, channels, active channel and station list. Until the first complete init data arrives,
 * Cycle resends an init request at most once per InitRequestInterval, and most incoming handlers
 * drop telegrams. Property setters do not change local state; they send a telegram, and the local
 * value changes when the device's reply comes back through HandleTelegramReceived. The station
 * list is copied from the active channel and pushed back into every other channel. Module,
 * watchdog and device-direct proxies share the same telegram device, and their events are
 * re-raised here.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Lorlerix.API;
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{
	//--------------------------------------------------------------------------
	public class CorrectionDeviceProxy : ICorrectionDeviceConfig
	{
		public CorrectionDeviceProxy()
		{
			// Every outgoing telegram is created from this filter, and an incoming telegram is
			// handled only if it matches the same two IDs.
			filter = new IXMETRA.IO.TelegramFilter( CorrectionDeviceStub.OneID, CorrectionDeviceStub.TwoID );

			// Stays false until HandleInitData accepts a complete init telegram; until then
			// ActiveChannelIndex returns -1, ActiveChannel returns null and most incoming handlers
			// ignore telegrams.
			isInit = false;

			// Gives empty collections so ChannelCount and lookups work before init; streamIDs is
			// left null, so StreamIDs returns null until init data arrives.
			InitDeviceMembers();

			watchDog = new WatchDogProxy();
			watchDog.SetFilter( CorrectionDeviceStub.OneID, (int)WatchDogStubMessageType.Heartbeat );

			module = new ModuleProxy();

			// Module events are re-raised through this object's own events, so subscribers need
			// only listen here.
			module.BootloaderVersionChanged += new DataUpdateHandler( OnBootloaderVersionChanged );
			module.DecoderVersionChanged +=new DataUpdateHandler( OnDecoderVersionChanged );
			module.DisplayNameChanged += new DataUpdateHandler( OnDisplayNameChanged );
			module.FirmwareVersionChanged += new DataUpdateHandler( OnFirmwareVersionChanged );
			module.SerialNumberChanged += new DataUpdateHandler( OnSerialNumberChanged );

			deviceDirect = new DeviceDirectProxy();
			deviceDirect.MessageReceived += new MessageHandler( OnDeviceDirectMessageReceived );
		}
	
		private void InitDeviceMembers()
		{
			operatingMode = string.Empty;
			stations = new List<StdStation>();
			channels = new List<StdChannel>();
			activeChannelIndex = 0;
		}

		/// <summary>
		/// Must be called regularly: it drives the sub-proxies and, while not initialised,
		/// throttles init requests. Example: with lastInitRequestSentTime 0 and AgeMS 2500, 2500 -
		/// 0 &lt; 4000 so nothing is sent; at AgeMS 4000 a request goes out. With no telegram
		/// device, SendInitRequest does not update the timestamp, so the check passes on every
		/// later cycle.
		/// </summary>
		public void Cycle( object sender, EventArgs args )
		{
			module.Cycle( sender, args );
			watchDog.Cycle( sender, args );
			deviceDirect.Cycle();

			if ( !isInit )
			{
				// Not initialised - send another request?
				if ( IXMETRA.Timer.AgeMS - lastInitRequestSentTime < InitRequestInterval )
					return;

				SendInitRequest();
			}
		}

	// ICorrectionDeviceConfig  *//
	//-----------------------------------------------------------------------*/
		public string OperatingMode
		{
			get { return operatingMode; }
			// Only sends the request; operatingMode and OperatingModeChanged update when the
			// device answers with an OperatingModeChanged telegram.
			set { SendOperatingModeUpdateTelegram( value ); }
		}

		/// <summary>
		/// Events start with an empty delegate so they can be raised without a null check.
		/// </summary>
		public event DataUpdateHandler OperatingModeChanged = delegate { };

		protected void OnOperatingModeChanged()
		{
			OperatingModeChanged();
		}
	
		public event ChannelDeletedHandler ChannelDeleted = delegate { };

		protected void OnChannelDeleted( string channelID )
		{
			ChannelDeleted( channelID );
		}

	// ICorrectionDevice  *//
	//-----------------------------------------------------------------------*/
		public IWatchDog WatchDog
		{
			get { return watchDog; }
		}
	
		public int Slot { get; set; }

	// IModuleInformation  *//
	//-----------------------------------------------------------------------*/
		public string DisplayName
		{
			get { return module.DisplayName; }
		}

		public event DataUpdateHandler DisplayNameChanged = delegate { };

		private void OnDisplayNameChanged()
		{
			DisplayNameChanged();
		}

		public string SerialNumber
		{
			get { return module.SerialNumber; }
		}
			
		public event DataUpdateHandler SerialNumberChanged = delegate { };

		private void OnSerialNumberChanged()
		{
			SerialNumberChanged();
		}

		public string FirmwareVersion
		{
			get { return module.FirmwareVersion; }
		}

		public event DataUpdateHandler FirmwareVersionChanged = delegate { };

		private void OnFirmwareVersionChanged()
		{
			FirmwareVersionChanged();
		}
	
		public string BootloaderVersion
		{
			get { return module.BootloaderVersion; }
		}
	
		public event DataUpdateHandler BootloaderVersionChanged = delegate { };

		private void OnBootloaderVersionChanged()
		{
			BootloaderVersionChanged();
		}

		public string DecoderVersion
		{
			get { return module.DecoderVersion; }
		}
	
		public event DataUpdateHandler DecoderVersionChanged = delegate { };

		private void OnDecoderVersionChanged()
		{
			DecoderVersionChanged();
		}

	// IChannelCollection  *//
	//-----------------------------------------------------------------------*/
		public int ChannelCount
		{
			get { return channels.Count; }
		}
	
		public event DataUpdateHandler ActiveChannelChanged = delegate { };

		private void OnActiveChannelIndexChanged()
		{
			ActiveChannelChanged();
		}

		public ICollection<string> StreamIDs
		{
			get { return streamIDs; }
		}
	
		/// <summary>
		/// Out-of-range indexes give null instead of throwing, including before init when the list
		/// is empty.
		/// </summary>
		public IChannel GetChannel( int channelIndex )
		{
			if ( ( channelIndex < 0 ) || ( channelIndex >= channels.Count ) )
				return null;

			return channels[channelIndex];
		}
		
		public void StartChannelMonitor( int channelIndex )
		{
			SendStartChannelMonitorTelegram( channelIndex ); 
		}
		
		private void SendStartChannelMonitorTelegram( int channelIndex )
		{
			if ( null == teleDevice )
				return;

			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.StartChannelMonitor );
			IXMETRA.IO.OrderedBinaryWriter writer = telegram.Writer;
			// The index is written as a 32-bit int, the same width HandleActiveChannelChanged
			// reads.
			writer.Write( channelIndex );

			teleDevice.SendTelegram( telegram );
		}
		
		public void StartChannelMonitor( IChannel channel )
		{
			if ( channel != null )
				SendStartChannelMonitorTelegram( channel );
		}

		private void SendStartChannelMonitorTelegram( IChannel channel )
		{
			if ( null == teleDevice )
				return;
			
			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.StartChannelMonitorWithChannel );
			
			// The channel is serialised into a separate buffer in Telegram.Order byte order; the
			// writer is closed before the bytes are appended to the telegram.
			IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
			IXMETRA.IO.BytesWriter byteWriter = new IXMETRA.IO.BytesWriter( bytes );
			IXMETRA.IO.OrderedBinaryWriter writer = new IXMETRA.IO.OrderedBinaryWriter( byteWriter, IXMETRA.IO.Telegram.Order );
			
			channel.WriteTo( writer );
			writer.Close();
			telegram.Add( bytes );
			
			teleDevice.SendTelegram( telegram );
		}
	
		public void StopChannelMonitors()
		{
			SendStopChannelMonitorsTelegram();
		}
	
		private void SendStopChannelMonitorsTelegram()
		{
			if ( null == teleDevice )
				return;
			
			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.StopChannelMonitors );
			
			teleDevice.SendTelegram( telegram );
		}
	
		public event IndexedDataUpdateHandler ChannelChanged = delegate { };

		/// <summary>
		/// When the active channel changes, the station list is rebuilt from it and copied into
		/// every other channel. Example: with three channels and active index 1, the list becomes
		/// copies of channel 1's stations, channels 0 and 2 receive them and raise ChannelChanged,
		/// and ChannelChanged(1) is raised last. The nested calls carry other indexes, so they skip
		/// this branch and only raise the event.
		/// </summary>
		private void OnChannelChanged( int index )
		{
			// Check that the active channel is valid (since stations may be selected)
			if ( ( activeChannelIndex >= 0 ) && ( index == activeChannelIndex ) )
			{
				ICollection<IStation> allStations = ActiveChannel.AllStations;
				stations.Clear();
				AddStations( allStations );

				for ( int channelIndex = 0; channelIndex < channels.Count; channelIndex++ )
				{
					if ( ( channelIndex != activeChannelIndex )  && ( !isInChannelStationUpdate ) )
						SetChannelStations( channels[channelIndex] );
				}
			}

			ChannelChanged( index );
		}

	// IStationLookup  *//
	//-----------------------------------------------------------------------*/
		private StdStation FindStationByID( string uid )
		{
			// Linear search by UID over the active channel's station copies; returns the first
			// match or null.
			foreach ( StdStation station in stations )
			{
				if ( station.UID.Equals( uid ) )
					return station;
			}

			return null;
		}

		public IStation GetStation( string uid )
		{
			return FindStationByID( uid );
		}
	
		public event KeyedDataUpdateHandler<string> StationChanged = delegate { };

	// IStationUpdate  *//
	//-----------------------------------------------------------------------*/
		public IStationConfig GetStationConfig( string uid )
		{
			return FindStationByID( uid );
		}
	
		public void UpdateStation( IStation station )
		{
			SendStationUpdateTelegram( station );
		}
	
	// Channel/Stream-specific config
		public void UpdateStationForStream( string streamID, IStation station )
		{
			SendStationUpdateTelegram( streamID, station );
		}

	// IDeviceDirect  *//
	//-----------------------------------------------------------------------*/
		public void SendMessage( IMessage message )
		{
			deviceDirect.SendMessage( message );
		}

	// IDeviceListener  *//
	//-----------------------------------------------------------------------*/
		public event MessageHandler MessageReceived = delegate { };

		private void OnDeviceDirectMessageReceived( IMessage message )
		{
			MessageReceived( message );
		}
	
		public event MessageHandler MessageSent = delegate { };

		private void OnDeviceDirectMessageSent( IMessage message )
		{
			MessageSent( message );
		}

	// IChannel  *//
	//-----------------------------------------------------------------------*/
		public int ActiveChannelIndex
		{
			get
			{
				// -1 signals that no init data has been accepted yet.
				if ( !isInit ) return -1;
				return activeChannelIndex;
			}
			set { SetActiveChannelIndex( value ); }
		}
	
		private void SetActiveChannelIndex( int value )
		{
			SendActiveChannelChangedTelegram( value );
		}
	
		public IChannel ActiveChannel
		{
			get
			{
				if ( !isInit ) return null;
				return GetActiveChannel();
			}
			set { SetActiveChannelIndex( value ); }
		}

		private StdChannel GetActiveChannel()
		{
			if ( activeChannelIndex < 0 ) return null;
			if ( channels.Count <= activeChannelIndex ) return null;
			return channels[activeChannelIndex];
		}

		private void SetActiveChannelIndex( IChannel value )
		{
			// A channel whose ChannelID is not in the local list is ignored, and no telegram is
			// sent.
			int index = FindChannel( value );
			if ( index < 0 ) return;
			SetActiveChannelIndex( index );
		}

		/// <summary>
		/// Matches by ChannelID rather than by reference, so a caller's separate copy of a channel
		/// still resolves to its local index.
		/// </summary>
		private int FindChannel( IChannel value )
		{
			foreach ( StdChannel channel in channels )
			{
				if ( channel.ChannelID.Equals( value.ChannelID ) )
					return channels.IndexOf( channel );
			}

			return -1;
		}

		/// <summary>
		/// Decides local handling from the "channelAdd" and "channelDelete" extras, then sends the
		/// channel to the device. A known channel marked delete is removed locally; a known one
		/// without delete is overwritten via Clone; an unknown one is sent only when marked add or
		/// delete and gets no local change. Anything else, or any call before init, sends nothing.
		/// </summary>
		public void UpdateChannel( IChannel channel )
		{
			if ( !isInit ) return;

			bool channelFound = false;
			bool channelAdd = false;
			bool channelDelete = false;
			int channelIndex = FindChannel( channel );
			
			if ( channelIndex >= 0 )
			{
				channelFound = true;
			}
			else
			{
				if ( channel.ChannelExtras.Keys.Contains ("channeladd") )
				{
					channelAdd = ( channel.ChannelExtras["channeladd"] == "true");
				}
			}

			if ( channel.ChannelExtras.Keys.Contains ("channeldelete") )
			{
				channelDelete = ( channel.ChannelExtras["channeldelete"] == "true");
			}
			
			if ( channelFound || channelAdd || channelDelete )
			{
				if ( channelDelete && ( channelFound != false ) )
				{
					channels.RemoveAt (channelIndex);
				}
				else if ( channelFound ) 
				{
					channels[channelIndex].Clone( channel );
				}

				SendChannelUpdateTelegram( channel );
			}
		}

		public IXMETRA.IO.TelegramDevice TelegramDevice
		{
			get	{ return teleDevice; }
			set { SetTeleDevice(value); }
		}
	
		private void SetTeleDevice( IXMETRA.IO.TelegramDevice _teleDevice )
		{
			// Re-setting the same device returns early so the receive handler is never subscribed
			// twice.
			if (teleDevice == _teleDevice)
				return;

			// Detaches from the old device before attaching to the new one; a null device leaves
			// this proxy and its sub-proxies detached.
			if (teleDevice != null)
				teleDevice.TelegramReceived -= new IXMETRA.IO.TelegramHandler(HandleTelegramReceived);
			
			teleDevice = _teleDevice;
			
			if (teleDevice != null)
				teleDevice.TelegramReceived += new IXMETRA.IO.TelegramHandler(HandleTelegramReceived);

			// The sub-proxies always use the same device as this proxy.
			watchDog.TelegramDevice = teleDevice;
			module.TelegramDevice = teleDevice;
			deviceDirect.TelegramDevice = teleDevice;
		}
		
		private void HandleTelegramReceived( IXMETRA.IO.Telegram telegram )
		{
			if (!filter.Matches(telegram))
				return;

			// The message type is taken from the telegram head; types not listed here are ignored.
			switch ((RemoteCorrectionDeviceMessageType)telegram.Head.three)
			{
				case RemoteCorrectionDeviceMessageType.InitData:
					HandleInitData( telegram );
					break;
				
				case RemoteCorrectionDeviceMessageType.StatusValueChanged:
					HandleStatusChanged( telegram );
					break;
				
				case RemoteCorrectionDeviceMessageType.ActiveChannelChanged:
					HandleActiveChannelChanged( telegram );
					break;
				
				case RemoteCorrectionDeviceMessageType.ChannelChanged:
					HandleChannelChanged( telegram );
					break;
				
				case RemoteCorrectionDeviceMessageType.StationUpdate:
					UpdateStation( telegram );
					break;
				
				case RemoteCorrectionDeviceMessageType.OperatingModeChanged:
					HandleOperatingModeChanged( telegram );
					break;

				case RemoteCorrectionDeviceMessageType.ChannelDeleted:
					HandleChannelDeleted( telegram );
					break;
			}
		}

		public event EventHandler Initialised = delegate { };

		private void OnInitialised()
		{
			// Initialised is raised first, then the change events (bootloader version not among
			// them) so subscribers read the freshly loaded state.
			Initialised( this, EventArgs.Empty );

			OnActiveChannelIndexChanged();
			OnChannelChanged( 0 );
			OnDecoderVersionChanged();
			OnDisplayNameChanged();
			OnFirmwareVersionChanged();
			OnOperatingModeChanged();
			OnSerialNumberChanged();
		}

		/// <summary>
		/// Expected layout: mode string, Int32 stream count and that many strings, Int32 channel
		/// count, Int32 active index, then the channels. Nothing is committed until every part has
		/// parsed and the active index is in range, so a bad telegram leaves isInit unchanged and
		/// Cycle keeps requesting.
		/// </summary>
		private void HandleInitData( IXMETRA.IO.Telegram telegram )
		{
			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;

			try
			{
				string mode = reader.ReadString();

				int streamCount = reader.ReadInt32();
				// A negative count aborts without changing state.
				if ( streamCount < 0 )
					return;

				List<string> ids = new List<string>();
				for ( int index = 0; index < streamCount; index++ )
					ids.Add( reader.ReadString() );

				int channelCount = reader.ReadInt32();
				if ( channelCount < 0 )
					return;

				int activeIndex = reader.ReadInt32();

				List<StdChannel> newChannels = new List<StdChannel>();
				for ( int index = 0; index < channelCount; index++ )
				{
					StdChannel channel = new StdChannel();
					if ( channel.ReadFrom( reader ) )
					{
						newChannels.Add( channel );
					}
					else
					{
						// A channel that fails to parse clears the current channel list, while
						// mode, stream IDs and stations keep their previous values.
						channels.Clear();
						return;
					}
				}

				// Example: a channel count of 2 with active index 2 is rejected, since valid
				// indexes are 0 and 1.
				if ( ( activeIndex < 0 ) || ( activeIndex >= newChannels.Count ) )
					return;

				operatingMode = mode;
				streamIDs = ids;
				channels.Clear();
				channels.AddRange( newChannels );
				activeChannelIndex = activeIndex;

				stations.Clear();

				// The station list holds copies of the active channel's stations only.
				ICollection<IStation> activeStations = channels[activeChannelIndex].AllStations;
				AddStations( activeStations );
			}
			catch ( EndOfStreamException )
			{
				return;
			}
			catch ( ObjectDisposedException )
			{
				return;
			}
			catch ( IOException )
			{
				return;
			}
			catch ( Exception )
			{
				return;
			}

			// The first accepted init raises the full Initialised sequence; later init data raises
			// only the active-channel and channel-0 events.
			if ( isInit )
			{
				OnActiveChannelIndexChanged();
				OnChannelChanged( 0 );
			}
			else
			{
				isInit = true;
				OnInitialised();	
			}
		}

		private void AddStations( IEnumerable<IStation> _stations )
		{
			foreach ( IStation station in _stations )
				stations.Add( new StdStation( station ) );
		}

		/// <summary>
		/// The payload is a single double, the active channel's signal-to-noise ratio.
		/// </summary>
		private void HandleStatusChanged( IXMETRA.IO.Telegram telegram )
		{
			if ( !isInit ) return;

			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;

			StdChannel activeChannel = GetActiveChannel();
			if ( null == activeChannel ) return;

			double oldSNRatio = activeChannel.SNRatio;
			try
			{
				// The new value is stored even when it lies within tolerance of the old one; only
				// the event depends on the comparison.
				activeChannel.SNRatio = reader.ReadDouble();
			}
			catch ( Exception )
			{
				return;
			}

			// ChannelChanged is raised only when Compare reports a difference at tolerance
			// 0.00001, so tiny fluctuations stay quiet.
			if ( IXMETRA.Number.Compare( oldSNRatio, activeChannel.SNRatio, 0.00001 ) != 0 )
				OnChannelChanged( activeChannelIndex );
		}
		
		private void HandleChannelChanged( IXMETRA.IO.Telegram telegram )
		{
			if ( !isInit ) return;

			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;
			int index;
			try
			{
				// The index here is read as Int16, unlike the Int32 used for the active index; an
				// index outside the list throws and the telegram is dropped by the catch below.
				index = reader.ReadInt16();
				// The return value of ReadFrom is not checked, so a partial read still raises
				// ChannelChanged.
				channels[index].ReadFrom( reader );
			}
			catch ( Exception )
			{
				return;
			}

			OnChannelChanged( index );
		}

		private void HandleActiveChannelChanged( IXMETRA.IO.Telegram telegram )
		{
			if ( !isInit ) return;

			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;
			
			int index;
			try
			{
				index = reader.ReadInt32();
			}
			catch ( Exception )
			{
				return;
			}

			// Out-of-range indexes are dropped, so activeChannelIndex stays valid for the current
			// list.
			if ( ( index < 0 ) || ( index >= channels.Count ) )
				return;

			activeChannelIndex = index;
			
			OnActiveChannelIndexChanged();
		}

		private void HandleOperatingModeChanged( IXMETRA.IO.Telegram telegram )
		{
			if ( !isInit ) return;

			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;

			try
			{
				operatingMode = reader.ReadString();
			}
			catch ( Exception )
			{
				return;
			}

			OnOperatingModeChanged();
		}

		/// <summary>
		/// Only raises ChannelDeleted with the received ID; the local channel list is not changed
		/// here.
		/// </summary>
		private void HandleChannelDeleted( IXMETRA.IO.Telegram telegram )
		{
			if ( !isInit ) return;

			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;

			string channelID = "";

			try
			{
				channelID = reader.ReadString();
			}
			catch ( Exception )
			{
				return;
			}

			OnChannelDeleted( channelID );
		}

		/// <summary>
		/// Only the Selected flag is copied onto the existing station; a station whose UID is not
		/// in the list is ignored.
		/// </summary>
		private void UpdateStation( IXMETRA.IO.Telegram telegram )
		{
			if ( !isInit ) return;

			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;

			StdStation station = new StdStation();
			if ( station.ReadFrom( reader ) )
			{
				StdStation oldStation = FindStationByID( station.UID );

				if ( oldStation != null )
				{
					oldStation.Selected = station.Selected;
					OnStationChanged( oldStation.UID );
				}
			}
		}

		/// <summary>
		/// Writes the station list into the active channel, then OnChannelChanged rebuilds the list
		/// as new copies from that channel and spreads it to the other channels before
		/// StationChanged is raised.
		/// </summary>
		private void OnStationChanged( string uid )
		{
			StdChannel activeChannel = GetActiveChannel();
			if ( activeChannel != null )
			{
				activeChannel.ClearStations();
				foreach ( IStation station in stations )
					activeChannel.AddStation( station );

				OnChannelChanged( activeChannelIndex );
			}

			StationChanged( uid );
		}

		/// <summary>
		/// Replaces the channel's stations with the current list and raises ChannelChanged for its
		/// index, with the flag set so the nested call does not propagate further.
		/// </summary>
		private void SetChannelStations( StdChannel chan )
		{
			if ( null == chan ) return;

			chan.ClearStations();
			foreach ( IStation station in stations )
				chan.AddStation( station );

			int index = FindChannel( chan );

			if ( index < 0 ) return;

			isInChannelStationUpdate = true;
			OnChannelChanged( index );
			isInChannelStationUpdate = false;
		}

		private void SendInitRequest()
		{
			if ( null == teleDevice )
				return;

			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.InitRequest );
			teleDevice.SendTelegram( telegram );
			// The timestamp is recorded only when a request is actually sent, which is what Cycle
			// measures against.
			lastInitRequestSentTime = IXMETRA.Timer.AgeMS;
		}

		private void SendStationUpdateTelegram( IStation station )
		{
			if ( null == teleDevice )
				return;

			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.SinglePointStationUpdate );
			IXMETRA.IO.OrderedBinaryWriter writer = telegram.Writer;
			// The station is copied into a StdStation so its WriteTo serialisation is used
			// whatever IStation type the caller passed.
			StdStation stationChange = new StdStation( station );
			stationChange.WriteTo( writer );
			teleDevice.SendTelegram( telegram );
		}
		
		private void SendStationUpdateTelegram( string streamID, IStation station )
		{
			if ( null == teleDevice )
				return;

			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.SinglePointStationUpdateForStream );
			IXMETRA.IO.OrderedBinaryWriter writer = telegram.Writer;
			StdStation stationChange = new StdStation( station );
			// The stream ID precedes the station data in the payload.
			writer.Write( streamID );
			stationChange.WriteTo( writer );
			teleDevice.SendTelegram( telegram );
		}

		private void SendChannelUpdateTelegram( IChannel channel )
		{
			if ( null == teleDevice ) return;

			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.ChannelUpdate );
			
			// The writer is sized from the channel's BytesRequired, and the telegram is sent
			// inside the using block after the writer is closed.
			using ( BinaryWriter writer = telegram.GetWriter( channel.BytesRequired ) )
			{
				channel.WriteTo( writer );
				writer.Close();
				teleDevice.SendTelegram( telegram );
			}
		}

		private void SendOperatingModeUpdateTelegram( string newMode) 
		{
			if ( null == teleDevice )
				return;
			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.OperatingModeUpdate );
			IXMETRA.IO.OrderedBinaryWriter writer = telegram.Writer;
			writer.Write( newMode );
			teleDevice.SendTelegram( telegram );
		}

		private void SendActiveChannelChangedTelegram( int index )
		{
			if ( null == teleDevice )
				return;

			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.SetActiveChannel );
			IXMETRA.IO.OrderedBinaryWriter writer = telegram.Writer;
			writer.Write( index );
			teleDevice.SendTelegram( telegram );
		}

		private void SendAccessCodeUpdateTelegram( string value )
		{
			if ( null == teleDevice )
				return;

			IXMETRA.IO.Telegram telegram = filter.Create( (int)RemoteCorrectionDeviceMessageType.AccessCodeUpdate );
			IXMETRA.IO.OrderedBinaryWriter writer = telegram.Writer;
			writer.Write( value );
			teleDevice.SendTelegram( telegram );
		}

		/// <summary>
		/// Minimum gap between init requests, in the same units as IXMETRA.Timer.AgeMS.
		/// </summary>
		public const int InitRequestInterval = 4000;

		/// <summary>
		/// True only while SetChannelStations raises ChannelChanged for a non-active channel.
		/// </summary>
		private bool
			isInChannelStationUpdate;
		private	string
			operatingMode;
	
		private ModuleProxy
				module;
		private WatchDogProxy
				watchDog;
		private DeviceDirectProxy
				deviceDirect;

		/// <summary>
		/// Copies of the active channel's stations; station lookups and station updates all use
		/// this list.
		/// </summary>
		private List<StdStation>
			stations;

		/// <summary>
		/// Replaced wholesale by init data, edited by UpdateChannel and read in place by
		/// ChannelChanged telegrams.
		/// </summary>
		private List<StdChannel>
			channels;

		/// <summary>
		/// Meaningful only together with isInit; the update handlers accept only indexes inside the
		/// channel list.
		/// </summary>
		private int
			activeChannelIndex;
		private List<string>
			streamIDs;
		
		private bool
			isInit;

		/// <summary>
		/// Starts at 0, so the first request waits until AgeMS reaches InitRequestInterval.
		/// </summary>
		private double
			lastInitRequestSentTime;
		private IXMETRA.IO.TelegramDevice
			teleDevice;
		private IXMETRA.IO.TelegramFilter
			filter;
	}
}
