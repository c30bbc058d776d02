using System;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.AppDefn.IO;
using Lorlerix.API.Device;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools.Commands;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.API.Device
{

	/// <summary>
	/// Lorlerix.API.Device.StdReceiverController is an abstract class
	/// providing construction and configuration support
	/// for a particular piece of hardware.
	/// </summary>
	public abstract class StdReceiverController : IOComponent, IModuleInformation, ILoggingSetup, IDeviceDirect, IDeviceListener
	{
		public event EventHandler Initialised;

		protected ModuleInformation moduleInfo = new ModuleInformation();

		protected string snUnits = "dB/Hz";
		protected string ssUnits = "dB μV/m";

		// At Cycle rate
		private IXMETRA.Timer timer = IXMETRA.Timer.Current;

		private TimeSpan watchDogHeartbeat = TimeSpan.FromSeconds(5);
		
		/// <summary>
		/// Order must match WatchdogStatus, since the enum value is passed as the status code index
		/// into these strings.
		/// </summary>
		private static readonly string[] watchdogStatusStrings = new string[] { "Not Connected", "No Data", "Data Warning", "Data" };
		/// <summary>
		/// Cast to ushort and used as an index into watchdogStatusStrings, so adding or reordering
		/// members must be mirrored there.
		/// </summary>
		private enum WatchdogStatus { NotConnected, NoData, DataWarning, Data }

		private TimedEventMonitor watchdogTimer = new TimedEventMonitor();

		private IOComponent controlComms;
		private IMessageParser parser;
		protected StdConnectivity connectivity = new StdConnectivity();
		
		private IEventLog eventLog = null;
		
		/// <summary>
		/// Receives the current status either on change or every heartbeat interval, whichever
		/// comes first.
		/// </summary>
		private Lorlerix.API.WatchDogBase watchDog;
		/// <summary>
		/// Timer.AgeMS at the last status push; zero forces a push on the first cycle after the
		/// heartbeat elapses.
		/// </summary>
		private double msWatchDogSet;
		private WatchdogStatus watchdogStatus;
		
		private CommandQueue commandQueue;
		private List<CommandQueue> monitors = new List<CommandQueue>();

		/// <summary>
		/// Gets or sets interval to be woken for WatchDog
		/// </summary>
		/// <remarks>
		/// By default is 5 seconds
		/// </remarks>
		public TimeSpan WatchdogHeartbeat {
			get { return watchDogHeartbeat; }
			set { watchDogHeartbeat = value; }
		}

		public Thresholds WatchdogThresholds {
			get { return watchdogTimer.Thresholds; }
			set { watchdogTimer.Thresholds = value; }
		}

		protected event DataUpdateHandler ControllerStarted;
		
    /// <summary>
    /// Setting up a receiver controller...
    /// </summary>
    /// <param name="threadID">Identifies this device as a
    /// thread component that gets cycled by others</param>
    protected StdReceiverController(int threadID)
      : base(threadID)
    {
			// Tracking the watchdog
			watchDog = new WatchDogBase(true);
			watchDog.SetStatusCodes(watchdogStatusStrings);
			
			// Expected behaviour of receivers is to be near 100% output data rates
			watchdogTimer.Thresholds.Update(30.0, 30.0, (60 * 5));
			// Starting at zero means the first CheckWatchDog reports NotConnected once AgeMS
			// exceeds the heartbeat.
			msWatchDogSet = 0;
			watchdogStatus = WatchdogStatus.NotConnected;
			
			// And get set up GPS particulars
      parser = CreateParser();
      // The parser must exist before the command queue runs, because replies are matched to
      // commands only through this handler.
      parser.OnMessage += OnMessageCommand;

			LogSource = null;
			
			// The DeviceCommand Queue
			commandQueue = new CommandQueue(new DeviceCommandSender( InternalSendMessage ));
		}

		protected StdReceiverController(int threadID, IXMETRA.Timer timer)
			: this(threadID)
		{
			this.timer = timer;
		}

		#region Lorlerix.API.Logging.ILoggingSetup Members

		public IEventLog EventLogger {
			get { return eventLog; }
			set { eventLog = value; }
		}

		public string LogSource { get; set; }

		#endregion

		#region ReceiverController interface

		/// <summary>
		/// Connects the control channel over TCP to the configuration port
		/// of the given connections.
		/// </summary>
		public void StartController(IConnectivity connections)
		{
			System.Diagnostics.Trace.WriteLine(
				String.Format("{0}: connecting to {1}", moduleInfo.DisplayName, connections)
				);

			// Simple connections
			IOComponent controlComms = new IOComponent(ThreadID);
			// Only the configuration port is used here; data and control share this one TCP link.
			controlComms.Param = new IXMETRA.IO.StandardParam( IXMETRA.IO.StandardParam.IOType.Tcp, connections.Host, connections.ConfigPort);
			StartController(connections, controlComms);
		}

		/// <summary>
		/// Connect and all devices. This override provides for a 
    /// connection layout where configuration, streaming control,
    /// and message data arrives over the same link.
    /// </summary>
    /// <param name="connections"></param>
    public void StartController(IConnectivity connections, IOComponent controlComms)
    {
			// Copies the given connection details so the Host and port properties reflect this
			// link from now on.
			connectivity = new StdConnectivity(connections);

      // Get the data feed up
			this.controlComms = controlComms;

			// .. and input
			BytesIO.DualConnect(controlComms.BytesIO);
      // Connection state changes drive the watchdog between NotConnected and NoData.
      controlComms.IsOpenChanged += OnConnectionChanged;
      BytesIO.SetReceiveAction(OnData);

			// Inform subclasses we are ready to do some queries?
			FireControllerStarted();
			
			// The device can start by responding to commands
			commandQueue.Start();
			// So get things up and running
      ReadModuleInfo();

			// Hook the watchdog
			watchdogTimer.StatusChange += watchdogTimer_StatusChange;
			// Started last, so input-rate tracking begins only after the link and parser handlers
			// are in place.
			watchdogTimer.Start(timer);
		}

		#endregion

		/// <summary>
		/// Provide a connection to the device control channel (I/O interface)
		/// </summary>
		/// <returns>
		/// Connection surrounding communications with module
		/// </returns>
		public IOComponent IOComponent { get { return controlComms; } }

		protected void Log(string message, EventType eventType)
		{
		}

		protected void Log(string message, string detail, EventType eventType)
		{
		}
		
		#region Extensions to the receiver implementation
		
		protected void AddMonitor(CommandQueue monitor)
		{
			// A null monitor is rejected before it is added, so the loop in OnMessageCommand never
			// sees one.
			if (monitor == null) 
				 throw new ArgumentNullException("monitor");
			monitors.Add( monitor );
		
			// Start it up
			monitor.Start();
		}
		
		protected void RemoveMonitor(CommandQueue monitor)
		{
			if (monitor == null) 
				 throw new ArgumentNullException("monitor");
		
			// No Longer Needed
			monitor.Stop();
			// Stopped before removal so no further polls are sent from a queue that no longer gets
			// responses.
			monitors.Remove( monitor );
		}
		#endregion

		/// <summary>
		/// Read in one-off information about module
		/// </summary>
		private void ReadModuleInfo() 
		{
			// Device dependent 
			IDeviceCommand command = PrepareModuleInfoCommand();
			DispatchDeviceCommand( command );
		}
		
		/// <summary>
		/// Calls are removed entirely in non-DEBUG builds, so the formatting cost is never paid in
		/// release.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		private void DumpMessage(IMessage message) {
			String.Format("Received device message '{0}' / '{1}'", message.Content.ToString(), message.Content.DirectString().Trim() );
			}

		private void ForwardMessage(IMessage message) {
			if (MessageReceived != null)
				MessageReceived(message);
		}

		/// <summary>
		/// Parse incoming data from the device
		/// </summary>
		private void OnData(IXMETRA.IO.Bytes message) {
			// Watchdog for number of inputs per second
			watchdogTimer.NewInputArrived();
			
			// So parse them
			parser.Parse( message );
		}

		protected void FireInitialised() {
			if (Initialised != null) Initialised(this, EventArgs.Empty);
		}
		
		private void FireControllerStarted() {
			if (ControllerStarted != null) ControllerStarted();
		}
		
		#region OVERRIDE: Component.Cycle()
		/// <summary>
		/// Open/close the callback fifo doors
		/// <remarks>For thread intercomponent comms, have to
		/// wait one cycle before checking, updating</remarks>
		/// </summary>
		public override void Cycle()
		{
			// The control link is cycled before the base so data it receives is handled in the
			// same cycle.
			if (controlComms != null)
				controlComms.Cycle();
			base.Cycle();
			
			// Runs every cycle, but CheckWatchDog only pushes the status once per heartbeat
			// interval.
			CheckWatchDog();
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
        parser.OnMessage -= OnMessageCommand;
        // Subclasses must not use the parser after disposal.
        parser = null;

        // Data can arrive on either port ...
        if (controlComms != null)
        {
          controlComms.IsOpenChanged -= OnConnectionChanged;
          controlComms = null;
        }

				if (watchdogTimer != null) {
					watchdogTimer.StatusChange -= watchdogTimer_StatusChange;
				}
			}

			// Finally ..
			base.Dispose(disposing);
		}
		
		private void CheckWatchDog()
		{
			// Set the status code if due
			double ageMSWatchDog = IXMETRA.Timer.AgeMS - msWatchDogSet;
			
			// A negative age means the timer went backwards, so the status is re-sent and the
			// reference reset rather than waiting.
			if (ageMSWatchDog > watchDogHeartbeat.TotalMilliseconds || ageMSWatchDog < 0) {
				watchDog.SetStatus( (ushort)watchdogStatus );
				msWatchDogSet = IXMETRA.Timer.AgeMS;
			}
		}
		
		private void OnConnectionChanged(object sender, EventArgs args)
		{
			// An open link with no counted input yet is NoData; the input monitor raises it to
			// Data later.
			if (controlComms.IsOpen)
				SetStatusCode( WatchdogStatus.NoData);
			else SetStatusCode( WatchdogStatus.NotConnected);
		}

		private void SetStatusCode(WatchdogStatus code)
		{
			// Only when changing it states
			if (watchdogStatus == code) return;
			
			watchdogStatus = code;
			watchDog.SetStatus( (ushort)watchdogStatus );
			// Resetting the reference delays the next periodic push by a full heartbeat.
			msWatchDogSet = IXMETRA.Timer.AgeMS;
		}
		
		private void watchdogTimer_StatusChange(IStatusMonitor monitor) {
			switch(monitor.ErrorLevel) {
				case ErrorLevelMode.Good:
					SetStatusCode( WatchdogStatus.Data);
					break;
				case ErrorLevelMode.Warning:
					SetStatusCode( WatchdogStatus.DataWarning);
					break;
				// Any level other than Good or Warning is reported as NoData, not NotConnected,
				// since the link itself is still open.
				default:
					SetStatusCode( WatchdogStatus.NoData);
					break;
			}
		}

		#region Device Interaction
		/// <summary>
		/// Queue a command for dispatch to the device
		/// </summary>
		/// <param name="command"></param>
		protected void DispatchDeviceCommand(IDeviceCommand command)
		{
			// Null is allowed so subclasses can return null from Prepare methods for unsupported
			// operations.
			if (command != null)
				commandQueue.AddCommand(command);
		}
		
		public CommandQueue CommandQueue {
			get { return commandQueue; }
		}
		#endregion
		
		
		#region Inheritance Support
		protected abstract IMessageParser CreateParser();
		
		protected abstract IDeviceCommand PrepareModuleInfoCommand();

		// GPS/Correction message
		protected abstract void DecodeMessage(IMessage message, IDeviceCommand completedCommand);
		#endregion
	

		#region IModuleInformation Members
		public event DataUpdateHandler BootloaderVersionChanged {
			add { moduleInfo.BootloaderVersionChanged += value; }
			remove { moduleInfo.BootloaderVersionChanged -= value; }
		}

		public event DataUpdateHandler DisplayNameChanged {
			add { moduleInfo.DisplayNameChanged += value; }
			remove { moduleInfo.DisplayNameChanged -= value; }
		}
		
		public event DataUpdateHandler FirmwareVersionChanged {
			add { moduleInfo.FirmwareVersionChanged += value; }
			remove { moduleInfo.FirmwareVersionChanged -= value; }
		}

		public event DataUpdateHandler SerialNumberChanged {
			add { moduleInfo.SerialNumberChanged += value; }
			remove { moduleInfo.SerialNumberChanged -= value; }
		}
		
		public event DataUpdateHandler DecoderVersionChanged {
			add { moduleInfo.DecoderVersionChanged += value; }
			remove { moduleInfo.DecoderVersionChanged -= value; }
		}
		
		public int Slot { get; set; }


		public string BootloaderVersion {
			get { return moduleInfo.BootloaderVersion; }
		}
	
		public string DisplayName {
			get { return moduleInfo.DisplayName; }
		}
	
		public string FirmwareVersion {
			get { return moduleInfo.FirmwareVersion; }
		}
		
		public string SerialNumber {
			get { return moduleInfo.SerialNumber; }
		}
		
		public string DecoderVersion {
			get { return moduleInfo.DecoderVersion; }
		}

		public virtual string SNRatioUnits { get { return "dB/Hz"; } }
		public virtual string SignalStrengthUnits { get { return "dB μV/m"; } }

		#endregion

		#region IDeviceDirect Members

		#region Logging.ILoggingSetup
		public ILogger Logger { get; set; }
		#endregion
		#region MessageReceived
		public event MessageHandler MessageReceived;
		protected void InternalSendMessage(IMessage message)
		{
			// Null messages and messages without content are dropped silently, and MessageSent is
			// not raised for them.
			if (message == null)
				return;
			if (message.Content == null)
				return;
			if (MessageSent != null)
				MessageSent(message);

			// Throws if the controller was not started, because controlComms is only set by
			// StartController.
			controlComms.SendBytes(message.Content);
		}
		#endregion

		public virtual void SendMessage(IMessage message)
		{
			InternalSendMessage( message );
		}

		/// <summary>
		/// Hook this up to direct communications
		/// </summary>
		public event MessageHandler MessageSent;

		public IWatchDog WatchDog { get { return watchDog; } }

		private void OnMessageCommand(IMessage message)
		{
			// Send onto general receiver, client code
			DumpMessage(message);
			// Clients see every message, whether or not it answers a queued command.
			ForwardMessage(message);

			// Check against current command
			IDeviceCommand command = commandQueue.CheckResponse( message );
			// DecodeMessage is called even when no command matches, in which case completedCommand
			// is null.
			DecodeMessage( message, command );

			// Notify any data monitors
			foreach (CommandQueue monitor in monitors) {
				IDeviceCommand monCommand = monitor.CheckResponse( message );
				if (monCommand != null)
					DecodeMessage( message, monCommand );
			}
		}
		#endregion

		#region IConnectivity Members

		public string Host { get { return connectivity.Host; } }

		public int ConfigPort { get { return connectivity.ConfigPort; } }

		public int PrimaryDataPort { get { return connectivity.PrimaryDataPort; } }

		public int SecondaryDataPort { get { return connectivity.SecondaryDataPort; } }

		#endregion
	}
}
