using System;
using System.Collections.Generic;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.Commands;

namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Provides a shell for the real station/channel based devices
	/// </summary>
	public abstract class StdCorrectionDeviceController : StdReceiverController, ICorrectionDeviceConfig, ICorrectionDevice, IStationLookup, IChannelCollectionConfig, IChannelCollection, IStationUpdate
	{
		/// <summary>
		/// Hook for interrogation commands 
		/// </summary>
		public void StartChannelMonitor(IChannel channel)
		{
			// Monitoring starts on the index of the channel with the given ID (a remote request
			// carries a copy), or -1 if it is not in the collection.
			StartChannelMonitor(channels.FindIndex(c => c.ChannelID == channel.ChannelID));
		}

		public virtual void StartChannelMonitor(int channelIndex)
		{
			// Allow window/interested clients to start periodic re-interrogations using command queue
			if (channelMonitor == null) {
				// One shared monitor queue is created lazily and reused; later calls only add
				// channel polls to it.
				channelMonitor = new Lorlerix.API.Tools.Commands.CommandQueue(new DeviceCommandSender(InternalSendMessage), channelMonitorInterval);
				// Timers are shared with the main queue so polls and resends follow the same
				// timing.
				channelMonitor.CheckingTimer = CommandQueue.CheckingTimer;
				channelMonitor.ResendTimer = CommandQueue.ResendTimer;
				AddMonitor(channelMonitor);
			}
			
			PrepareChannelMonitor(channelIndex, channelMonitor);
		}

		public virtual void StopChannelMonitors()
		{
			if (channelMonitor != null) {
				RemoveMonitor(channelMonitor);
				// Cleared so the next StartChannelMonitor builds a fresh queue.
				channelMonitor = null;
			}
		}

		protected void FireOperatingMode()
		{
			Log("Operating mode change acknowledged", operatingMode, EventType.Success );
			if (OperatingModeChanged != null) OperatingModeChanged();
		}
		
		protected virtual IDeviceCommand PrepareOperatingModeUpdate(string newMode)
		{
			return null;
		}
		
		public event DataUpdateHandler OperatingModeChanged;

		public string OperatingMode {
			get { return operatingMode; }
			// The stored mode is not changed here; it changes only when the subclass confirms and
			// calls FireOperatingMode.
			set {
				Log("New operating mode requested", value, EventType.Success );
				IDeviceCommand command = PrepareOperatingModeUpdate(value);
				DispatchDeviceCommand(command);
			}
		}

		public event DataUpdateHandler ActiveChannelChanged;
		
		public int ActiveChannelIndex {
			get { return channels.IndexOf(activeChannel); }
			// Throws ArgumentOutOfRangeException for an index outside 0..ChannelCount-1.
			set { ActiveChannel = channels[value]; }
		}

		public IChannel ActiveChannel {
			get { return activeChannel; }
			// Only sends a request; activeChannel is updated by the subclass when the device
			// acknowledges. A null value throws.
			set
			{
				Log("Requesting channel change", value.ChannelID, EventType.Information );			
				IDeviceCommand command = PrepareActiveChannelUpdate(value as StdChannel);
				DispatchDeviceCommand(command);
			}
		}

		protected void FireActiveChannel()
		{
			Log("Active-channel change acknowledged", ActiveChannel.ChannelID, EventType.Success);
			if (ActiveChannelChanged != null) ActiveChannelChanged();
		}
		
		protected virtual IDeviceCommand PrepareActiveChannelUpdate(StdChannel channel)
		{
			return null;
		}

		public ICollection<string> StreamIDs {
			get { return channelStreamIDs; }
		}

		#region IChannelCollection Members

		public event IndexedDataUpdateHandler ChannelChanged;

		public int ChannelCount { get { return channels.Count; } }

		public IChannel GetChannel(int channelIndex)
		{
			return channels[channelIndex];
		}
		#endregion

		#region IChannelCollectionConfig Members

		public IChannelConfig ActiveChannelConfig {
			get { return activeChannel; }
		}

		public IChannelConfig GetChannelConfig(int channelIndex)
		{
			return channels[channelIndex];
		}

		public void UpdateChannel(IChannel newChannelSettings)
		{
			// Find it
			StdChannel channel = null;
			foreach (StdChannel offset in channels) {
				// Matching is done by ChannelID, so settings with an unknown ID are ignored
				// without any error.
				if (offset.ChannelID == newChannelSettings.ChannelID) {
					// it's an existing channel, that's changing
					channel = offset;
					break;
				}
			}
			
			// Only existing channels are updated
			if (channel == null)
				return;

			string description;
			
			// Failures while building the description or the command are swallowed, and the
			// request is dropped.
			try {
				description = String.Join(" / ", new string[3]{ 
				                        	newChannelSettings.ChannelID,
				                        	newChannelSettings.Frequency.ToString(),
				                        	newChannelSettings.TransmissionRate.ToString() });

				Log("Updating channel configuration", description , EventType.Success);
				
				// Track channels being updated
				if (!channelBeingUpdated.Contains(channel))
					channelBeingUpdated.Add(channel);
				
				// Dispatch the request
				IDeviceCommand command = PrepareChannelPropertyUpdate(channel, newChannelSettings);
				DispatchDeviceCommand(command);
			}
			catch (Exception)
			{
				// bad request ..
			}
		}

		protected void FireChannel(int channelIndex)
		{
			// The acknowledgement is logged only for requested updates; unsolicited changes still
			// raise ChannelChanged.
			if (channelBeingUpdated.Contains(channels[channelIndex])) {
				Log("Channel configuration change acknowledged", GetChannel(channelIndex).ChannelID, EventType.Success);
				channelBeingUpdated.Remove(channels[channelIndex]);
			}
			if (ChannelChanged != null) ChannelChanged(channelIndex);
		}

		public event ChannelDeletedHandler ChannelDeleted;

		protected void FireChannelDeleted(string channelID)
		{
			if (ChannelDeleted != null) ChannelDeleted(channelID);
		}

		/// <summary>
		/// Indicates the primary broadcaster for the given channel
		/// </summary>
		protected StdChannel activeChannel;

		protected virtual IDeviceCommand PrepareChannelPropertyUpdate(StdChannel original, IChannel newSettings)
		{
			return null;
		}

		#endregion

		#region IStationLookup Members

		public event KeyedDataUpdateHandler<string> StationChanged;

		protected void FireStation(string uid)
		{
			Log("Station configuration change acknowledged", uid, EventType.Success);
			if (StationChanged != null) StationChanged(uid);
		}

		public abstract IStation GetStation(string uid);

		public abstract void UpdateStation(IStation station);

		public abstract void UpdateStationForStream(string streamID, IStation station);

		#endregion

		/// <summary>
		/// Each subclass keeps this until the device reports a different mode.
		/// </summary>
		protected string operatingMode = DefaultMode;
		protected List<StdChannel> channels = new List<StdChannel>();
		// Restarted during updating, to get back exact config
		// .. assumes channel update goes through before satellites come back up
		protected List<StdChannel> channelBeingUpdated = new List<StdChannel>();
		protected TimeSpan channelMonitorInterval = TimeSpan.FromSeconds(2);
		protected List<string> channelStreamIDs = new List<string>();
		
		// Command queue monitoring channels contents
		protected CommandQueue channelMonitor = null;
		
		protected const string DefaultMode = "default";

		protected StdCorrectionDeviceController(int threadID)
			: base( threadID )
		{
			// Hooked here so the channel request is queued as soon as StartController connects.
			ControllerStarted += OnControllerStarted;
			
			// Usually to support satellites, even combined unit has one reference
			// licenced service provider
			channelStreamIDs.Add( "Primary" );
			
			// Virtual call from a constructor: the subclass override runs before the subclass's
			// own constructor body.
			SetupChannelStorage();
		}

		private void OnControllerStarted()
		{
			// A channel needs to be requested before satellites are set to the correct place.
			IDeviceCommand command = PrepareChannelRequestCommand();
			DispatchDeviceCommand(command);
		}
		
		private void CommsCycle(object sender, EventArgs args)
		{
			Cycle();
		}

		#region OVERRIDE: ReceiverController.Cycle()
		/// <summary>
		/// Open/close the callback fifo doors
		/// <remarks>For thread intercomponent comms, have to
		/// wait one cycle before checking, updating</remarks>
		/// </summary>
		public override void Cycle()
		{
			base.Cycle();
		}
		#endregion
		
		protected abstract void SetupChannelStorage();
		
		protected abstract IDeviceCommand PrepareChannelRequestCommand();
		
		protected abstract void PrepareChannelMonitor(int channelIndex, CommandQueue queue);
	}
}
