/*
 * Keeps a local copy of a remote demodulator's state, including lock and sync flags, access codes,
 * RTCM message types, geo-gating, stream IDs, user beams, and channels with their stations. That
 * copy is filled and kept current from telegrams arriving on a shared TelegramDevice. Assigning
 * TelegramDevice subscribes to incoming telegrams and hands the same device to the watchdog,
 * module and device-direct helpers. Cycle must be called periodically: it drives those helpers
 * and, until an InitData telegram has been read completely, sends an init request every
 * InitRequestInterval milliseconds. After initialisation, status, L-band and station telegrams
 * update fields and raise the matching change events only when a value differs. The public setters
 * and requests only send telegrams; local state changes when the device reports back, and a
 * watchdog disconnect drops the initialised flag so init requests resume.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Timers;

using IXMETRA.GNSS;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// 
	/// </summary>
	public class DemodulatorProxy : IDemodulatorConfig, IStationUpdate, IChannelCollectionConfig
	{
		/// <summary>
		/// Interval in milliseconds between init requests while not initialised.
		/// </summary>
		public const int InitRequestInterval = 4000;

		/// <summary>
		/// Replaced as a whole by InitData and by L-band Access messages, and handed out directly
		/// by RTCMMessageTypes, so callers receive the live list instance.
		/// </summary>
		private List<int> rtcmMessageTypes;
		private GeoGatingMode geoGatingMode;
		private GeoGatingStatus geoGatingStatus;
		private string operatingMode;
		/// <summary>
		/// Source of StdStation objects for stations that first appear in a station list. The
		/// setter casts, so assigning an IStationDatabase that is not a StdStationDatabase throws
		/// InvalidCastException.
		/// </summary>
		private StdStationDatabase stationsDB = new StdStationDatabase();
		private Lorlerix.API.Device.ModuleProxy module;
		private Lorlerix.API.Device.DeviceDirectProxy deviceDirect;
		private WatchDogProxy watchDog;
		/// <summary>
		/// Positions in this list are the channel indices used by ChannelChanged,
		/// ActiveChannelIndex and the StartChannelMonitor and SendActiveChannel telegrams. Any
		/// insert or removal therefore shifts the meaning of those indices.
		/// </summary>
		private List<StdChannel> channels;
		/// <summary>
		/// -1 means no active channel. The value is set only by InitData and CurrentChannel
		/// messages and is shifted by AdjustActiveIndexForRemoval. It can point past the end of
		/// channels, which GetActiveChannel treats as no channel.
		/// </summary>
		private int activeChannelIndex;
		private Dictionary<string, List<StdStation>> stationLists =
			new Dictionary<string, List<StdStation>>();
		/// <summary>
		/// Starts as the single entry "Primary" until InitData replaces it. Newly created stations
		/// get their per-stream state reset from this list.
		/// </summary>
		private List<string> streamIDs;
		/// <summary>
		/// Beam IDs listed here are removed from channels when the device reports them disabled.
		/// Disabled beams that are not listed stay as channels marked not enabled.
		/// </summary>
		private List<string> userBeams;
		/// <summary>
		/// Becomes true only after an InitData telegram has been read to the end, and becomes false
		/// again on a watchdog disconnect. Most public operations and incoming-telegram handlers do
		/// nothing while it is false.
		/// </summary>
		private bool isInit;
		/// <summary>
		/// Measured on the IXMETRA.Timer.AgeMS clock and updated only when a request is actually
		/// sent. With the initial 0, the first request goes out on the first Cycle after AgeMS
		/// passes 4000.
		/// </summary>
		private double lastInitRequestSentTime;
		private IXMETRA.IO.TelegramDevice teleDevice;
		/// <summary>
		/// Create stamps outgoing telegrams with the TargetDemod and RoB bytes, and Matches decides
		/// which incoming telegrams HandleTelegramReceived processes.
		/// </summary>
		private IXMETRA.IO.TelegramFilter filter;

		/// <summary>
		/// 
		/// </summary>
		public DemodulatorProxy()
		{
			filter = new IXMETRA.IO.TelegramFilter(
				(byte)IXMETRA.Device.RemoteMessageType.TargetDemod,
				(byte)IXMETRA.Device.RemoteMessageType.RoB);
			isInit = false;
			InitDemodMembers();
			
			streamIDs = new List<string>();
			streamIDs.Add("Primary");
			userBeams = new List<string>();
			// The watchdog uses the same target byte as filter but RoCd in place of RoB. Its
			// LinkChanged event is what resets isInit on disconnect.
			this.watchDog = new WatchDogProxy();
			this.watchDog.LinkChanged += new EventHandler(WatchDogLinkChanged);
			this.watchDog.SetFilter((byte)IXMETRA.Device.RemoteMessageType.TargetDemod,
				(byte)IXMETRA.Device.RemoteMessageType.RoCd);
			// The module's change events are relayed to this proxy's events of the same names, and
			// its Slot, name and version properties are read through unchanged.
			this.module = new Lorlerix.API.Device.ModuleProxy();
			this.module.BootloaderVersionChanged +=new DataUpdateHandler(OnBootloaderVersionChanged);
			this.module.DecoderVersionChanged += new DataUpdateHandler(OnDecoderVersionChanged);
			this.module.DisplayNameChanged += new DataUpdateHandler(OnDisplayNameChanged);
			this.module.FirmwareVersionChanged += new DataUpdateHandler(OnFirmwareVersionChanged);
			this.module.SerialNumberChanged += new DataUpdateHandler(OnSerialNumberChanged);
			// Messages from the device-direct helper are re-raised unchanged as this proxy's
			// MessageReceived event.
			this.deviceDirect = new Device.DeviceDirectProxy();
			this.deviceDirect.MessageReceived += new Device.MessageHandler(OnDeviceDirectMessageReceived);
		}

		/// @name IsInitialised
		//@{ 
		/// <summary>
		/// Determines if true if the proxy is initialised.
		/// </summary>
		public bool IsInitialised
		{
			get { return isInit; }
		}
		//@}

		private void InitDemodMembers()
		{
			// Resets only the status flags, codes and collections. Geo-gating values, streamIDs
			// and userBeams keep whatever values they already had.
			signalLock = false;
			frameSync = false;
			accessEnabled = false;
			newFormatCode = String.Empty;
			serviceCode = String.Empty;
			operatingMode = String.Empty;
			rtcmMessageTypes = new List<int>();
			channels = new List<StdChannel>();
			activeChannelIndex = -1;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		public void Cycle(object sender, EventArgs args)
		{
			// The helpers are cycled on every call, whether or not the proxy is initialised.
			this.module.Cycle(sender, args);
			this.watchDog.Cycle(sender, args);
			this.deviceDirect.Cycle();
			if (!this.isInit)
			{
				// Example: with the last request at 10000 and AgeMS at 14500, elapsed is 4500,
				// which exceeds 4000, so a new request is sent. A negative elapsed value, where
				// AgeMS is below the stored time, also triggers a send so the retry loop cannot
				// stall.
				double elapsed =
					IXMETRA.Timer.AgeMS - this.lastInitRequestSentTime;
				if (elapsed > InitRequestInterval || elapsed < 0)
				{
					SendInitRequest();
				}
			}
		}

		///@name StationsDB
		//@{ 
		/// <summary>
		/// 
		/// </summary>
		public IStationDatabase StationsDB
		{
			get { return stationsDB; }
			set { this.stationsDB = (StdStationDatabase)value; }
		}
		//@}

		private bool signalLock;
		/// <summary>
		/// 
		/// </summary>
		public bool SignalLock
		{
			get { return this.signalLock; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler SignalLockChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnSignalLockChanged()
		{
			// The handler is copied to a local first so that an unsubscribe between the null check
			// and the call cannot leave a null delegate to invoke.
			DataUpdateHandler handler = this.SignalLockChanged;
			if (handler != null)
			{
				handler();
			}
		}


		private bool frameSync;
		/// <summary>
		/// 
		/// </summary>
		public bool FrameSync
		{
			get { return this.frameSync; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler FrameSyncChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnFrameSyncChanged()
		{
			DataUpdateHandler handler = this.FrameSyncChanged;
			if (handler != null)
			{
				handler();
			}
		}

		private bool accessEnabled;
		/// <summary>
		/// 
		/// </summary>
		public bool AccessEnabled
		{
			get { return this.accessEnabled; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler AccessEnabledChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnAccessEnabledChanged()
		{
			DataUpdateHandler handler = this.AccessEnabledChanged;
			if (handler != null)
			{
				handler();
			}
		}

		private string newFormatCode;
		/// <summary>
		/// 
		/// </summary>
		public string NewFormatCode
		{
			get { return this.newFormatCode; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler NewFormatCodeChanged;

		/// <summary>
		/// 
		/// </summary>
		private void OnNewFormatCodeChanged()
		{
			DataUpdateHandler handler = this.NewFormatCodeChanged;
			if (handler != null)
			{
				handler();
			}
		}

		private string serviceCode;
		/// <summary>
		/// 
		/// </summary>
		public string ServiceCode
		{
			get { return this.serviceCode; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler ServiceCodeChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnServiceCodeChanged()
		{
			DataUpdateHandler handler = this.ServiceCodeChanged;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public List<int> RTCMMessageTypes
		{
			get { return this.rtcmMessageTypes; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler RTCMMessageTypesChanged;

		/// <summary>
		/// 
		/// </summary>
		private void OnRTCMMessageTypesChanged()
		{
			DataUpdateHandler handler = this.RTCMMessageTypesChanged;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void RequestDemodInfo()
		{
			// Sends only and changes no local state; nothing is sent while TelegramDevice is null.
			// Unlike most operations this does not check isInit, and any reply is processed when
			// it arrives through HandleTelegramReceived.
			SendRequestDemodInfoTelegram();
		}

		/// <summary>
		/// 
		/// </summary>
		public void RequestAccessInfo()
		{
			// Fire-and-forget like RequestDemodInfo: no isInit check, and nothing is sent without
			// a TelegramDevice.
			SendRequestAccessInfoTelegram();
		}

		/// <summary>
		/// 
		/// </summary>
		public void RequestStatusInfo()
		{
			// Fire-and-forget; any reply updates state only through the incoming-telegram
			// handlers.
			SendRequestStatusInfoTelegram();
		}

		/// <summary>
		/// 
		/// </summary>
		public void StartStatusMonitor()
		{
			// Sends the start request whether or not the proxy is initialised.
			SendStartStatusMonitorTelegram();
		}

		/// <summary>
		/// 
		/// </summary>
		public void StopStatusMonitor()
		{
			// Sends the stop request whether or not the proxy is initialised.
			SendStopStatusMonitorTelegram();
		}

		/// <summary>
		/// 
		/// </summary>
		public GeoGatingMode GeoGatingMode
		{
			get { return this.geoGatingMode; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler GeoGatingModeChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnGeoGatingModeChanged()
		{
			DataUpdateHandler handler = this.GeoGatingModeChanged;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public GeoGatingStatus GeoGatingStatus
		{
			get { return geoGatingStatus; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler GeoGatingStatusChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnGeoGatingStatusChanged()
		{
			DataUpdateHandler handler = this.GeoGatingStatusChanged;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public event LBandMessageHandler LBandMessageReceived;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="message"></param>
		private void OnLBandMessageReceived(ILBandMessage message)
		{
			LBandMessageHandler handler = this.LBandMessageReceived;
			if (handler != null)
			{
				// The proxy passes itself as the sender together with the decoded L-band message.
				handler(this, message);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler HardwareInfoChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnHardwareInfoChanged()
		{
			DataUpdateHandler handler = this.HardwareInfoChanged;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public event ChannelDeletedHandler ChannelDeleted;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channelID"></param>
		private void OnChannelDeleted(string channelID)
		{
			ChannelDeletedHandler handler = this.ChannelDeleted;
			if (handler != null)
			{
				handler(channelID);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public string OperatingMode
		{
			get { return this.operatingMode; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler OperatingModeChanged;
		/// <summary>
		/// 
		/// </summary>
		protected void OnOperatingModeChanged()
		{
			DataUpdateHandler handler = this.OperatingModeChanged;
			if (handler != null)
			{
				handler();
			}
		}

		/// @name WatchDog

		/// <summary>
		/// 
		/// </summary>
		public IWatchDog WatchDog
		{
			get { return watchDog; }
		}
		//@}

		/// @name Module
		//@{
		/// <summary>
		/// 
		/// </summary>
		public int Slot
		{
			// The slot is stored on the module helper, so the proxy itself keeps no copy of it.
			get { return this.module.Slot; }
			set { this.module.Slot = value; }
		}
		/// <summary>
		/// 
		/// </summary>
		public string DisplayName
		{
			get { return this.module.DisplayName; }
		}

		///<summary>
		/// 
		/// </summary>
		public event DataUpdateHandler DisplayNameChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnDisplayNameChanged()
		{
			DataUpdateHandler handler = this.DisplayNameChanged;
			if (handler != null)
			{
				handler();
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public string SerialNumber
		{
			get { return this.module.SerialNumber; }
		}
		///<summary>
		/// 
		/// </summary>
		public event DataUpdateHandler SerialNumberChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnSerialNumberChanged()
		{
			DataUpdateHandler handler = this.SerialNumberChanged;
			if (handler != null)
			{
				handler();
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public string FirmwareVersion
		{
			get { return this.module.FirmwareVersion; }
		}
		///<summary>
		/// 
		/// </summary>
		public event DataUpdateHandler FirmwareVersionChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnFirmwareVersionChanged()
		{
			DataUpdateHandler handler = this.FirmwareVersionChanged;
			if (handler != null)
			{
				handler();
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public string BootloaderVersion
		{
			get { return this.module.BootloaderVersion; }
		}
		///<summary>
		/// 
		/// </summary>
		public event DataUpdateHandler BootloaderVersionChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnBootloaderVersionChanged()
		{
			DataUpdateHandler handler = this.BootloaderVersionChanged;
			if (handler != null)
			{
				handler();
			}
		}
		/// <summary>
		/// 
		/// </summary>
		public string DecoderVersion
		{
			get { return this.module.DecoderVersion; }
		}
		///<summary>
		/// 
		/// </summary>
		public event DataUpdateHandler DecoderVersionChanged;
		/// <summary>
		/// 
		/// </summary>
		private void OnDecoderVersionChanged()
		{
			DataUpdateHandler handler = this.DecoderVersionChanged;
			if (handler != null)
			{
				handler();
			}
		}

		//Channels & Stations
		/// <summary>
		/// 
		/// </summary>
		public int ChannelCount
		{
			// Reports 0 while not initialised, even if channels from an earlier InitData are still
			// held after a watchdog disconnect.
			get { return this.isInit == false ? 0 : this.channels.Count; }
		}

		/// <summary>
		/// 
		/// </summary>
		public ICollection<string> StreamIDs
		{
			// InitData replaces the list with a new instance, so a collection obtained before
			// re-initialisation no longer reflects current stream IDs.
			get { return this.streamIDs; }
		}

		/// <summary>
		/// 
		/// </summary>
		public ICollection<string> UserConfigurableBeams
		{
			get { return this.userBeams; }
		}

		/// <summary>
		/// 
		/// </summary>
		public event DataUpdateHandler ActiveChannelChanged;

		/// <summary>
		/// 
		/// </summary>
		private void OnActiveChannelChanged()
		{
			DataUpdateHandler handler = this.ActiveChannelChanged;
			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channelIndex"></param>
		/// <returns></returns>
		public IChannel GetChannel(int channelIndex)
		{
			// No isInit or range check is made: an index outside 0..Count-1 throws
			// ArgumentOutOfRangeException from the list indexer.
			return this.channels[channelIndex];
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channelIndex"></param>
		public void StartChannelMonitor(int channelIndex)
		{
			// Only the upper bound is checked against the local list before the index is sent to
			// the device.
			if (this.isInit && channelIndex < this.channels.Count)
			{
				SendStartChannelMonitorTelegram(channelIndex);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channelIndex"></param>
		private void SendStartChannelMonitorTelegram(int channelIndex)
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.StartChannelMonitor);
			IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
			IXMETRA.IO.BytesWriter writer = new IXMETRA.IO.BytesWriter(bytes);
			// The payload is just the Int32 channel index, written through the telegram's own
			// writer.
			IXMETRA.IO.OrderedBinaryWriter owriter = telegram.Writer;
			owriter.Write(channelIndex);
			teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channel"></param>
		public void StartChannelMonitor(IChannel channel)
		{
			if (this.isInit && channel != null)
			{
				// Matches on ChannelID and does not stop at the first match, so every channel with
				// that ID gets its own start telegram.
				for (int index = 0; index < this.channels.Count; index++)
				{
					if (this.channels[index].ChannelID == channel.ChannelID)
					{
						SendStartChannelMonitorTelegram(index);
					}
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		public void StopChannelMonitors()
		{
			if (this.isInit)
			{
				SendStopChannelMonitorsTelegram();
			}
		}

		/// <summary>
		/// 
		/// </summary>
		private void SendStopChannelMonitorsTelegram()
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.StopChannelMonitors);
			// This telegram carries no payload beyond the header created by filter.
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		public event IndexedDataUpdateHandler ChannelChanged;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="index"></param>
		private void OnChannelChanged(int index)
		{
			// Events are dropped before initialisation and for indices outside the list. This
			// includes -1 when there is no active channel, which happens for example in
			// OnInitialised.
			if (this.isInit == false ||
				index < 0 || index >= this.channels.Count)
			{
				return;
			}
			IndexedDataUpdateHandler handler = this.ChannelChanged;
			if (handler != null)
			{
				handler(index);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uid"></param>
		/// <returns></returns>
		public IStation GetStation(string uid)
		{
			// Searches only the active channel's stations by UID. It returns null when the proxy
			// is not initialised, when there is no active channel, or when no station matches.
			if (this.isInit == false)
			{
				return null;
			}
			StdChannel channel = GetActiveChannel();
			if (channel == null)
			{
				return null;
			}
			foreach (IStation station in channel.AllStations)
			{
				if (station.UID == uid)
				{
					return station;
				}
			}
			return null;
		}

		/// <summary>
		/// 
		/// </summary>
		public event KeyedDataUpdateHandler<string> StationChanged;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="station"></param>
		public void UpdateStation(IStation station)
		{
			// Only sends the station to the device; the local station changes when a StationUpdate
			// telegram comes back.
			if (this.isInit)
			{
				SendStationUpdateTelegram(station);
			}
		}

		/// <summary>
		/// Same as UpdateStation, except the telegram names the stream the update applies to.
		/// </summary>
		public void UpdateStationForStream(string streamID, IStation station)
		{
			if (this.isInit)
			{
				SendStationUpdateTelegram(streamID, station);
			}
		}

		#region IDeviceDirect Members

		/// <exclude/>
		/// <param name="message"></param>
		public void SendMessage(Device.IMessage message)
		{
			// Forwarded without an isInit check; nothing here tracks what was sent.
			this.deviceDirect.SendMessage(message);
		}

		public event Device.MessageHandler MessageReceived;

		private void OnDeviceDirectMessageReceived(Device.IMessage message)
		{
			Device.MessageHandler handler = this.MessageReceived;
			if (handler != null)
			{
				handler(message);
			}
		}
		public event Device.MessageHandler MessageSent;

		private void OnDeviceDirectMessageSent(Device.IMessage message)
		{
			Device.MessageHandler handler = this.MessageSent;
			if (handler != null)
			{
				handler(message);
			}
		}

		#endregion IDeviceDirect Members

		/// <summary>
		/// Callers going through ICorrectionDeviceConfig get null, and their assignments are
		/// discarded. The public OperatingMode property on the class is a separate member that
		/// reads the operatingMode field.
		/// </summary>
		string ICorrectionDeviceConfig.OperatingMode
		{
			get { return null; }
			set {}
		}

		/// @name ActiveChannel
		//@{
		/// <summary>
		/// 
		/// </summary>
		public int ActiveChannelIndex
		{
			// Reads -1 while not initialised, whatever value is stored.
			get { return !this.isInit ? -1 : this.activeChannelIndex; }
			// Sends a request only. The local index and ActiveChannelChanged change when the
			// device answers with a CurrentChannel message.
			set { SetActiveChannelIndex(value); }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		private void SetActiveChannelIndex(int value)
		{
			SendActiveChannelChangedTelegram(value);
		}

		/// <summary>
		/// 
		/// </summary>
		public IChannel ActiveChannel
		{
			get { return !this.isInit ? null : GetActiveChannel(); }
			// Because value is an IChannel, this resolves to the overload that looks the channel
			// up by ID before sending its index.
			set { SetActiveChannelIndex(value); }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		private StdChannel GetActiveChannel()
		{
			// Example: with 3 channels, a stored index of 3 gives null, 2 gives the last channel,
			// and -1 gives null.
			return
				this.activeChannelIndex < 0 ? null :
				this.channels.Count <= this.activeChannelIndex ? null :
				this.channels[this.activeChannelIndex];
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="value"></param>
		private void SetActiveChannelIndex(IChannel value)
		{
			// A channel whose ID is not in the local list is ignored, and no telegram is sent.
			int index = FindChannel(value.ChannelID);
			if (index < 0)
			{
				return;
			}
			SetActiveChannelIndex(index);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channelID"></param>
		/// <returns></returns>
		private int FindChannel(string channelID)
		{
			// The ID comparison uses string.Equals, which is ordinal and case-sensitive. The
			// result is the position of the first channel with an equal ID, or -1 if none matches.
			foreach (StdChannel channel in this.channels)
			{
				if (channel.ChannelID.Equals(channelID))
				{
					return this.channels.IndexOf(channel);
				}
			}
			return -1;
		}

		/// <summary>
		/// Keeps the active index on the same channel after a channel before it is removed.
		/// </summary>
		/// <param name="removedIndex"></param>
		private void AdjustActiveIndexForRemoval(int removedIndex)
		{
			// Example: with active index 4, removing index 2 makes it 3, so it still names the
			// same channel. Removing 4 itself leaves 4, which now names the next channel. Removing
			// 6 leaves it unchanged.
			if (removedIndex < this.activeChannelIndex)
			{
				this.activeChannelIndex--;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channel"></param>
		public void UpdateChannel(IChannel channel)
		{
			// Sends the channel to the device only; the local list is updated when BeamInfo or
			// BeamTable messages arrive.
			if (!this.isInit)
			{
				return;
			}
			SendChannelUpdatedTelegram(channel);
		}
		#region TelegramDevice
		/// <summary>
		/// 
		/// </summary>
		public IXMETRA.IO.TelegramDevice TelegramDevice
		{
			get { return this.teleDevice; }
			set { SetTeleDevice(value); }
		}

		/// <summary>
		/// Assigns the related means of telegram communication (com  port (internal pin),
		/// or network socket (external pin).
		/// </summary>
		/// <param name="_teleDevice">The target telegram device (com port or socket).</param>
		private void SetTeleDevice(IXMETRA.IO.TelegramDevice _teleDevice)
		{
			// Assigning the same device again returns early, so the handler is not subscribed a
			// second time.
			if (this.teleDevice == _teleDevice)
			{
				return;
			}
			// The previous device is unhooked first so it no longer feeds telegrams into this
			// proxy.
			if (this.teleDevice != null)
			{
				this.teleDevice.TelegramReceived -= new IXMETRA.IO.TelegramHandler(
					HandleTelegramReceived);
			}
			this.teleDevice = _teleDevice;
			if (this.teleDevice != null)
			{
				this.teleDevice.TelegramReceived += new IXMETRA.IO.TelegramHandler(
					HandleTelegramReceived);
			}
			// The helpers always share this proxy's device, and a null assignment detaches them as
			// well.
			this.watchDog.TelegramDevice = this.teleDevice;
			this.module.TelegramDevice = this.teleDevice;
			this.deviceDirect.TelegramDevice = this.teleDevice;
		}
		#endregion TelegramDevice

		private void HandleTelegramReceived(IXMETRA.IO.Telegram telegram)
		{
			if (this.filter.Matches(telegram) == false)
			{
				return;
			}
			try
			{
				// The header field named three is cast to the demodulator message type. Values not
				// listed in the switch are ignored.
				switch ((RemoteDemodulatorMessageType)telegram.Head.three)
				{
                    case RemoteDemodulatorMessageType.InitData:
						HandleInitData(telegram);
						break;
					case RemoteDemodulatorMessageType.LBandMessageReceived:
						HandleLBandMessageReceived(telegram);
						break;
					case RemoteDemodulatorMessageType.StatusValueChanged:
						HandleStatusChanged(telegram);
						break;
					case RemoteDemodulatorMessageType.StationUpdate:
						UpdateStation(telegram);
						break;
					case RemoteDemodulatorMessageType.ChannelDeleted:
						HandleChannelDeleted(telegram);
						break;
					case RemoteDemodulatorMessageType.StationUpdateWithStream:
						break;
				}
			}
			catch (Exception ex)
			{
				// Any exception from a handler is traced here so it does not propagate back to the
				// TelegramDevice that raised TelegramReceived.
				Trace.WriteLine(this.GetType().ToString() +
					"Caught exception processiong '" + telegram.ToString() +
					": " + ex.ToString());
			}
		}

		/// @name Signals

		/// <summary>
		/// 
		/// </summary>
		public event System.EventHandler Initialised;

		/// <summary>
		/// 
		/// </summary>
		private void OnInitialised()
		{
			// Every change event is raised once so subscribers can refresh all values together,
			// and Initialised comes last. The OnChannelChanged call is skipped internally when the
			// active index is out of range.
			OnSignalLockChanged();
			OnFrameSyncChanged();
			OnAccessEnabledChanged();
			OnGeoGatingModeChanged();
			OnGeoGatingStatusChanged();
			OnActiveChannelChanged();
			OnChannelChanged(this.activeChannelIndex);
			OnHardwareInfoChanged();
			OnNewFormatCodeChanged();
			OnServiceCodeChanged();
			OnRTCMMessageTypesChanged();
			OnFirmwareVersionChanged();
			OnBootloaderVersionChanged();
			OnDecoderVersionChanged();
			OnDisplayNameChanged();
			OnOperatingModeChanged();
			OnSerialNumberChanged();
			EventHandler handler = this.Initialised;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
		//@}

		/// @name Telegram Handling

		/// <summary>
		/// 
		/// </summary>
		/// <param name="telegram"></param>
		private void HandleInitData(IXMETRA.IO.Telegram telegram)
		{
			// The fields are read in a fixed order that must match what the device writes: three
			// flags, two strings, a count-prefixed RTCM list, two geo-gating Int32 values,
			// count-prefixed stream IDs and user beams, then the channel count, the active index
			// and the channels.
			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;
			try
			{
				this.signalLock = reader.ReadBoolean();
				this.frameSync = reader.ReadBoolean();
				this.accessEnabled = reader.ReadBoolean();
				this.newFormatCode = reader.ReadString();
				this.serviceCode = reader.ReadString();
				int nmrMessageTypes = reader.ReadInt32();
				// Each count-prefixed list is rebuilt from scratch. A count of 0 or a negative
				// count leaves the list empty because the loop body never runs.
				this.rtcmMessageTypes = new List<int>();
				for (int index = 0; index < nmrMessageTypes; index++)
				{
					this.rtcmMessageTypes.Add(reader.ReadInt32());
				}
				this.geoGatingMode = (GeoGatingMode)reader.ReadInt32();
				this.geoGatingStatus = (GeoGatingStatus)reader.ReadInt32();
				int streamCount = reader.ReadInt32();
				this.streamIDs = new List<string>();
				for (int index = 0; index < streamCount; index++)
				{
					this.streamIDs.Add(reader.ReadString());
				}
				int userBeamCount = reader.ReadInt32();
				this.userBeams = new List<string>();
				for (int index = 0; index < userBeamCount; index++)
				{
					this.userBeams.Add(reader.ReadString());
				}
				int channelCount = reader.ReadInt32();
				// The active index is stored as sent, even if it is -1 or beyond the channel
				// count. If any channel fails ReadFrom, the list is emptied and the method returns
				// with isInit unchanged and no events raised.
				this.channels.Clear();
				this.activeChannelIndex = reader.ReadInt32();
				for (int index = 0; index < channelCount; index++)
				{
					StdChannel channel = new StdChannel();
					if (channel.ReadFrom(reader))
					{
						this.channels.Add(channel);
					}
					else
					{
						this.channels.Clear();
						return;
					}
				}
				// isInit is set only after every channel has been read, so the init loop in Cycle
				// stops only after a complete InitData.
				this.isInit = true;
				OnInitialised();
			}
			catch (EndOfStreamException exception)
			{
				// In every catch branch, fields already read keep their new values and isInit
				// keeps whatever it had before.
				Trace.WriteLine(this.GetType().ToString() +
					"Caught end of stream exception in initdata: " + exception.ToString());
			}
			catch (ObjectDisposedException exception)
			{
				Trace.WriteLine(this.GetType().ToString() +
					"Caught object disposed exception in initdata: " + exception.ToString());
			}
			catch (IOException exception)
			{
				Trace.WriteLine(this.GetType().ToString() +
					"Caught IO exception in initdata: " + exception.ToString());
			}
			catch (Exception exception)
			{
				Trace.WriteLine(this.GetType().ToString() +
					"Caught exception in initdata: " + exception.ToString());
			}
}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="telegram"></param>
		private void HandleStatusChanged(IXMETRA.IO.Telegram telegram)
		{
			// The old values are captured so that each event fires only for an actual change. The
			// wire order here is access, frame sync, signal lock, which differs from the InitData
			// order.
			if (!this.isInit)
			{
				return;
			}
			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;
			StdChannel channel = GetActiveChannel();
			bool oldAccessEnabled = this.AccessEnabled;
			bool oldFrameSync = this.FrameSync;
			bool oldSignalLock = this.SignalLock;
			// -1.0 stands in for the SNR when there is no active channel; it is compared below
			// only when a channel exists.
			double oldChannelSNR = channel == null ? -1.0 :
				this.ActiveChannel.SNRatio;
			try
			{
				this.accessEnabled = reader.ReadBoolean();
				this.frameSync = reader.ReadBoolean();
				this.signalLock = reader.ReadBoolean();
				// The SNR double is read only when an active channel exists; otherwise the rest of
				// the payload is left unread.
				if (channel != null)
				{
					channel.SNRatio = reader.ReadDouble();
				}
			}
			catch (Exception)
			{
				// A read failure returns without raising events, but flags read before the failure
				// keep their new values.
				return;
			}
			if (oldAccessEnabled != this.accessEnabled)
			{
				OnAccessEnabledChanged();
			}
			if (oldFrameSync != this.frameSync)
			{
				OnFrameSyncChanged();
			}
			if (oldSignalLock != this.signalLock)
			{
				OnSignalLockChanged();
			}
			if (channel != null &&
				IXMETRA.Number.Compare(oldChannelSNR, channel.SNRatio, 1e-5) != 0)
			{
				OnChannelChanged(this.activeChannelIndex);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="telegram"></param>
		private void HandleLBandMessageReceived(IXMETRA.IO.Telegram telegram)
		{
			// The first Int32 selects the L-band subtype, and each helper reads the rest. An
			// unknown subtype leaves message null, so no event is raised.
			if (!this.isInit)
			{
				return;
			}
			try
			{
				IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;
				RemoteLBandMessageType type =
					(RemoteLBandMessageType)reader.ReadInt32();
				ILBandMessage message = null;
				switch (type)
				{
					case RemoteLBandMessageType.Access:
						message = HandleLBandAccess(reader);
						break;
					case RemoteLBandMessageType.BeamInfo:
						message = HandleLBandBeamInfo(reader);
						break;
					case RemoteLBandMessageType.BeamTable:
						message = HandleLBandBeamTable(reader);
						break;
					case RemoteLBandMessageType.CurrentChannel:
						message = HandleLBandCurrentChannel(reader);
						break;
					case RemoteLBandMessageType.DemodInfo:
						message = HandleLBandDemodInfo(reader);
						break;
					case RemoteLBandMessageType.StationAccess:
						message = HandleLBandStationAccess(reader);
						break;
					case RemoteLBandMessageType.StationList:
						message = HandleLBandStationList(reader);
						break;
					case RemoteLBandMessageType.StatusInfo:
						message = HandleLBandStatusInfo(reader);
						break;
				}
				if (message != null)
				{
					// Raised after local state has been updated, so subscribers see values that
					// already reflect this message.
					OnLBandMessageReceived(message);
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private ILBandMessage HandleLBandAccess(IXMETRA.IO.OrderedBinaryReader reader)
		{
			RemoteAccess message = new RemoteAccess();
			message.ReadFrom(reader);
			// The strings are compared by value. The RTCM list is compared by reference, so any
			// new list instance from the message replaces the field and raises the event.
			if (this.newFormatCode != message.NewFormatCode)
			{
				this.newFormatCode = message.NewFormatCode;
				OnNewFormatCodeChanged();
			}
			if (this.serviceCode != message.ServiceCode)
			{
				this.serviceCode = message.ServiceCode;
				OnServiceCodeChanged();
			}
			if (this.rtcmMessageTypes != message.RTCMMessageTypes)
			{
				this.rtcmMessageTypes = message.RTCMMessageTypes;
				OnRTCMMessageTypesChanged();
			}
			return message;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private ILBandMessage HandleLBandBeamInfo(IXMETRA.IO.OrderedBinaryReader reader)
		{
			// message.Index is used as the channel ID. A disabled beam that is listed in
			// UserConfigurableBeams removes its channel if present. Any other beam is created or
			// updated, including disabled ones, which are kept with channelenabled set to False.
			RemoteBeamInfo message = new RemoteBeamInfo();
			message.ReadFrom(reader);
			int index = FindChannel(message.Index);
			if (message.Enabled == false)
			{
				List<string> beams = new List<string>(this.UserConfigurableBeams);
				if (beams.Contains(message.Index))
				{
					if (index >= 0)
					{
						this.channels.RemoveAt(index);
						AdjustActiveIndexForRemoval(index);
						OnChannelDeleted(message.Index);
					}
					return message;
				}
			}
			StdChannel channel;
			// An unknown beam is appended, and the event carries its new index. Example: with 3
			// channels, the new channel is reported at index 3.
			if (index < 0)
			{
				channel = new StdChannel(message.Index);
				channel.Band = (ChannelBandType)3;
				channel.Frequency = message.Frequency;
				channel.TransmissionRate = message.DataRate;
				channel.ChannelExtrasConfig["channelenabled"] = message.Enabled.ToString();
				channel.ChannelExtrasConfig["channelname"] = message.Name;
				channel.ChannelExtrasConfig["regionid"] = message.RegionID.ToString();
				this.channels.Add(channel);
				OnChannelChanged(this.channels.Count - 1);
				return message;
			}
			else
			{
				channel = this.channels[index];
			}
			bool changedChannel = false;
			string channelID = message.Index;
			if (channel.ChannelID != channelID)
			{
				changedChannel = true;
				channel.ChannelID = channelID;
			}
			string channelName = message.Name;
			if (channel.ChannelExtras["channelname"] != channelName)
			{
				changedChannel = true;
				channel.ChannelExtrasConfig["channelname"] = channelName;
			}
			string regionID = message.RegionID.ToString();
			if (channel.ChannelExtras["regionid"] != regionID)
			{
				changedChannel = true;
				channel.ChannelExtrasConfig["regionid"] = regionID;
			}
			int frequency = message.Frequency;
			// Frequencies are compared as int, after casting the stored channel value.
			if ((int)channel.Frequency != frequency)
			{
				changedChannel = true;
				channel.Frequency = message.Frequency;
			}
			string enabled = message.Enabled.ToString();
			// The comparison is case-insensitive, so stored text such as "true" matches the "True"
			// that bool.ToString produces.
			if (String.Compare(channel.ChannelExtras["channelenabled"], enabled, true) != 0)
			{
				changedChannel = true;
				channel.ChannelExtrasConfig["channelenabled"] = enabled;
			}
			int transmissionRate = message.DataRate;
			if (channel.TransmissionRate != transmissionRate)
			{
				changedChannel = true;
				channel.TransmissionRate = transmissionRate;
			}
			// At most one ChannelChanged event is raised per message, however many fields changed.
			if (changedChannel)
			{
				OnChannelChanged(this.channels.IndexOf(channel));
			}
			return message;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private ILBandMessage HandleLBandBeamTable(IXMETRA.IO.OrderedBinaryReader reader)
		{
			RemoteBeamTable message = new RemoteBeamTable();
			message.ReadFrom(reader);
			//Detect and remove deleted channels
			for (int index = this.channels.Count - 1; index >= 0; index--)
			{
				if (message.BeamExists(this.channels[index].ChannelID) == false)
				{
					string channelId = this.channels[index].ChannelID;
					this.channels.RemoveAt(index);
					AdjustActiveIndexForRemoval(index);
					OnChannelDeleted(channelId);
				}
			}
			//Create or update channels
			foreach (BeamTableEntry entry in message.BeamTable)
			{
				// The lookup runs after the removal pass, so indices refer to the already-pruned
				// list.
				int index = FindChannel(entry.ChannelId);
				if (entry.Enabled == false)
				{
					List<string> beams = new List<string>(this.UserConfigurableBeams);
					if (beams.Contains(entry.ChannelId))
					{
						if (index >= 0)
						{
							this.channels.RemoveAt(index);
							AdjustActiveIndexForRemoval(index);
							// Removing the active channel itself can leave activeChannelIndex pointing at
							// another channel or past the end; GetActiveChannel handles the
							// past-the-end case by returning null.
							OnChannelDeleted(entry.ChannelId);
						}
						continue;
					}
				}
				StdChannel channel;
				// New table entries are appended in table order, each with its own ChannelChanged
				// event at its new index.
				if (index < 0)
				{
					channel = new StdChannel(entry.ChannelId);
					channel.Band = (ChannelBandType)3;
					channel.Frequency = entry.Frequency;
					channel.TransmissionRate = entry.DataRate;
					channel.ChannelExtrasConfig["channelenabled"] = entry.Enabled.ToString();
					channel.ChannelExtrasConfig["channelname"] = entry.Name;
					channel.ChannelExtrasConfig["regionid"] = entry.RegionId.ToString();
					this.channels.Add(channel);
					OnChannelChanged(this.channels.Count - 1);
				}
				else
				{
					channel = this.channels[index];
					bool changedChannel = false;
					string channelID = entry.ChannelId;
					if (channel.ChannelID != channelID)
					{
						changedChannel = true;
						channel.ChannelID = channelID;
					}
					string channelName = entry.Name;
					if (channel.ChannelExtras["channelname"] != channelName)
					{
						changedChannel = true;
						channel.ChannelExtrasConfig["channelname"] = channelName;
					}
					string regionID = entry.RegionId.ToString();
					if (channel.ChannelExtras["regionid"] != regionID)
					{
						changedChannel = true;
						channel.ChannelExtrasConfig["regionid"] = regionID;
					}
					int frequency = entry.Frequency;
					if ((int)channel.Frequency != frequency)
					{
						changedChannel = true;
						channel.Frequency = entry.Frequency;
					}
					string enabled = entry.Enabled.ToString();
					if (String.Compare(channel.ChannelExtras["channelenabled"], enabled, true) != 0)
					{
						changedChannel = true;
						channel.ChannelExtrasConfig["channelenabled"] = enabled;
					}
					int transmissionRate = entry.DataRate;
					if (channel.TransmissionRate != transmissionRate)
					{
						changedChannel = true;
						channel.TransmissionRate = transmissionRate;
					}
					if (changedChannel)
					{
						OnChannelChanged(this.channels.IndexOf(channel));
					}
				}
			}
			return message;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private ILBandMessage HandleLBandCurrentChannel(IXMETRA.IO.OrderedBinaryReader reader)
		{
			RemoteCurrentChannel message = new RemoteCurrentChannel();
			message.ReadFrom(reader);
			StdChannel channel = GetActiveChannel();
			// Nothing changes if the reported channel is already active. Otherwise every channel's
			// stations are cleared, with one ChannelChanged event per channel, before the new
			// index is set.
			if (channel == null || channel.ChannelID != message.Channel)
			{
				//Clear existing stations
				for (int index = 0; index < this.channels.Count; index++)
				{
					StdChannel thisChannel = this.channels[index];
					thisChannel.ClearStations();
					OnChannelChanged(index);
				}
				//Search for and set the new active channel index
				int channelIndex = FindChannel(message.Channel);
				// This becomes -1 if the reported channel is not in the local list. In that case
				// every later CurrentChannel message repeats the clearing.
				this.activeChannelIndex = channelIndex;
				OnActiveChannelChanged();
			}
			return message;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private ILBandMessage HandleLBandDemodInfo(IXMETRA.IO.OrderedBinaryReader reader)
		{
			RemoteDemodInfo message = new RemoteDemodInfo();
			message.ReadFrom(reader);
			// The decoded content is not stored; only HardwareInfoChanged is raised, and the
			// message is passed on to subscribers.
			OnHardwareInfoChanged();
			return message;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private ILBandMessage HandleLBandStationAccess(IXMETRA.IO.OrderedBinaryReader reader)
		{
			// Without an active channel the method returns null before reading, so the payload is
			// skipped and no LBandMessageReceived event follows.
			if (this.ActiveChannel == null)
			{
				return null;
			}
			RemoteStationAccess message = new RemoteStationAccess();
			message.ReadFrom(reader);
			Dictionary<int,bool> updates =
				new Dictionary<int, bool>();
			for (int i = 0; i < message.NmrStation; ++i)
			{
				// Maps station ident to its requested selection. A repeated ident keeps the last
				// value.
				updates[message.Ident(i)] = message.Selected(i);
			}
			StdChannel channel = GetActiveChannel();
			bool dirty = false;
			foreach (IStation iStation in channel.AllStations)
			{
				StdStation station = iStation as StdStation;
				if (station != null)
				{
					bool updateSelection = false;
					string streamID = message.StreamID;
					if (updates.ContainsKey(station.StationID))
					{
						// For a station the message lists, only a difference between the requested
						// selection and the current one counts as a change.
						updateSelection =
							updates[station.StationID] !=
								station.SelectionForStream(streamID);
					}
					else
					{
						// For an unlisted station, AllStationsSelected means it should be selected
						// and NoStationsSelected means it should not. If neither flag is set, the
						// station is left as it is.
						if (message.AllStationsSelected)
						{
							updateSelection = !station.SelectionForStream(streamID);
						}
						else if (message.NoStationsSelected)
						{
							updateSelection = station.SelectionForStream(streamID);
						}
					}
					if (updateSelection)
					{
						dirty = true;
						// Toggling is enough here because updateSelection is true only when the
						// current state differs from the target. Example: currently true, target
						// false, so it becomes false.
						bool isSelected = !station.SelectionForStream(streamID);
						station.SetSelectionForStream(streamID, isSelected);
						OnStationChanged(station.UID);
					}
				}
			}
			if (dirty)
			{
				OnChannelChanged(this.activeChannelIndex);
			}
			return message;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private ILBandMessage HandleLBandStationList(IXMETRA.IO.OrderedBinaryReader reader)
		{
			if (this.ActiveChannel == null)
			{
				return null;
			}
			RemoteStationList message = new RemoteStationList();
			message.ReadFrom(reader);
			// The message lists every station of the active channel. Listed stations missing
			// locally are added, and local stations not listed are removed.
			bool dirty = false;
			StdChannel channel = GetActiveChannel();
			Dictionary<StdStation, bool> deletions = new Dictionary<StdStation, bool>();
			foreach (IStation iStation in channel.AllStations)
			{
				// Every existing station starts marked false, meaning not seen. Stations the
				// message lists are flipped to true below, and anything still false is removed
				// afterwards.
				deletions[iStation as StdStation] = false;
			}
			for (int i = 0; i < message.NmrStation; ++i)
			{
				int stationId = message.Ident(i);
				StdStation station = channel.FindStation(stationId) as StdStation;
				if (station == null)
				{
					if (this.stationsDB != null)
					{
						this.stationsDB.RTCMCollection.EnsureStation(stationId);
						// The station is taken as the first entry Find returns after
						// EnsureStation, so the same object is shared with the station database.
						station = this.stationsDB.RTCMCollection.Find(stationId)[0];
						// A newly seen station starts unselected, and its per-stream state is
						// reset to the current stream IDs.
						station.Selected = false;
					}
					else
					{
						station = new StdStation(stationId, false);
					}
					station.ResetStreams(this.streamIDs);
					channel.AddStation(station);
					dirty = true;
				}
				else
				{
					deletions[station] = true;
				}
			}
			foreach (KeyValuePair<StdStation, bool> pair in deletions)
			{
				if (!pair.Value)
				{
					// Removals happen after the loop, once all listed IDs have been marked.
					channel.RemoveStation(pair.Key);
					dirty = true;
				}
			}
			if (dirty)
			{
				OnChannelChanged(this.activeChannelIndex);
			}
			return message;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="reader"></param>
		/// <returns></returns>
		private ILBandMessage HandleLBandStatusInfo(IXMETRA.IO.OrderedBinaryReader reader)
		{
			// Unlike the station handlers, this one runs even without an active channel; only the
			// SNR update then needs one.
			RemoteStatusInfo message = new RemoteStatusInfo();
			message.ReadFrom(reader);
			if (this.frameSync != message.FrameSynch)
			{
				this.frameSync = message.FrameSynch;
				OnFrameSyncChanged();
			}
			if (this.signalLock != message.SignalLock)
			{
				this.signalLock = message.SignalLock;
				OnSignalLockChanged();
			}
			StdChannel channel = this.GetActiveChannel();
			if (channel != null &&
				Math.Abs(channel.SNRatio - message.QualityPercent) > 0.0001)
			{
				// The channel's SNRatio takes the message's quality percentage whenever they
				// differ by more than 0.0001.
				channel.SNRatio = message.QualityPercent;
				OnChannelChanged(this.activeChannelIndex);
			}
			if (this.geoGatingMode != message.GeoGatingMode)
			{
				this.geoGatingMode = message.GeoGatingMode;
				OnGeoGatingModeChanged();
			}
			if (this.geoGatingStatus != message.GeoGatingStatus)
			{
				this.geoGatingStatus = message.GeoGatingStatus;
				OnGeoGatingStatusChanged();
			}
			return message;
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="telegram"></param>
		private void UpdateStation(IXMETRA.IO.Telegram telegram)
		{
			if (!this.isInit)
			{
				return;
			}
			StdChannel localChannel = GetActiveChannel();
			if (localChannel == null)
			{
				return;
			}
			IXMETRA.IO.OrderedBinaryReader reader = telegram.Reader;
			StdStation stationUpdate = new StdStation();
			// A failed ReadFrom, or a UID not found in the active channel, leaves everything
			// unchanged.
			if (stationUpdate.ReadFrom(reader))
			{
				string uid = stationUpdate.UID;
				foreach (IStation station in localChannel.AllStations)
				{
					if (station.UID == uid)
					{
						((StdStation)station).CloneFrom(stationUpdate);
						// CloneFrom copies into the existing object, so references to that station
						// held elsewhere see the update. Only the first station with a matching
						// UID is updated.
						OnStationChanged(uid);
						break;
					}
				}
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="uid"></param>
		private void OnStationChanged(string uid)
		{
			// Station events are suppressed while not initialised.
			if (!this.isInit)
			{
				return;
			}
			KeyedDataUpdateHandler<string> handler = this.StationChanged;
			if (handler != null)
			{
				handler(uid);
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="telegram"></param>
		private void HandleChannelDeleted(IXMETRA.IO.Telegram telegram)
		{
			if (this.isInit == false)
			{
				return;
			}
		}

		/// @name Sending Telegrams

		/// <summary>
		/// 
		/// </summary>
		private void SendInitRequest()
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.InitRequest);
			this.teleDevice.SendTelegram(telegram);
			// The timestamp is taken only after an actual send. While no device is set, every
			// Cycle tries again.
			this.lastInitRequestSentTime = IXMETRA.Timer.AgeMS;
		}

		/// <summary>
		/// 
		/// </summary>
		private void SendRequestDemodInfoTelegram()
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.RequestDemodInfo);
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		private void SendRequestAccessInfoTelegram()
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.RequestAccessInfo);
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		private void SendRequestStatusInfoTelegram()
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.RequestStatusInfo);
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		private void SendStartStatusMonitorTelegram()
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.StartStatusMonitor);
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		private void SendStopStatusMonitorTelegram()
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.StopStatusMonitor);
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="station"></param>
		private void SendStationUpdateTelegram(IStation station)
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.SendStationUpdate);
			// The station writes itself directly after the header.
			station.WriteTo(telegram.Writer);
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="streamID"></param>
		/// <param name="station"></param>
		private void SendStationUpdateTelegram(string streamID, IStation station)
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.SendStationUpdateWithStream);
			IXMETRA.IO.OrderedBinaryWriter writer = telegram.Writer;
			// The stream ID string comes before the station data in the payload.
			writer.Write(streamID);
			station.WriteTo(telegram.Writer);
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="index"></param>
		private void SendActiveChannelChangedTelegram(int index)
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.SendActiveChannel);
			IXMETRA.IO.OrderedBinaryWriter writer = telegram.Writer;
			// The index is sent as an Int32, and the local active index is not touched here.
			writer.Write(index);
			this.teleDevice.SendTelegram(telegram);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="channel"></param>
		private void SendChannelUpdatedTelegram(IChannel channel)
		{
			if (this.teleDevice == null)
			{
				return;
			}
			IXMETRA.IO.Telegram telegram =
				this.filter.Create((byte)RemoteDemodulatorMessageType.SendChannelUpdate);
			// The writer is sized from channel.BytesRequired and is closed after the channel has
			// written itself, before the telegram is sent.
			BinaryWriter writer = telegram.GetWriter(channel.BytesRequired);
			channel.WriteTo(writer);
			writer.Close();
			this.teleDevice.SendTelegram(telegram);
		}
		//@}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void WatchDogLinkChanged(object sender, EventArgs args)
		{
			// Only a disconnect resets isInit, and no event is raised. Cached data stays in place,
			// but ChannelCount, ActiveChannelIndex and ActiveChannel read as empty, and Cycle
			// resumes sending init requests.
			if (this.watchDog.Link == WatchDogLink.Disconnected)
			{
				this.isInit = false;
			}
		}
	}
}
