/*
 * Controls an L-band correction receiver through a driver chosen at run time. It keeps a local
 * list of beams (channels) and RTCM reference stations in step with what the device reports, and
 * raises a change event for each piece of state. InitStandalone or InitDependent picks the input
 * data source and calls InitLBand, which sets up a client-socket IO component and asks the static
 * factory for the named component; CompleteInitialisation then wires up the driver and component
 * and starts timer-driven polling. Requests go out as driver calls, many of them repeated on
 * Timer.Current until a reply confirms them. Replies arrive as ILBandMessage objects in
 * OnLBandInfo and are dispatched by type in OnLBandDataChanged. The controllerIsActive flag, taken
 * from the driver, decides between retrying and polling locally or forwarding each request once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using IXMETRA;
using IXMETRA.AppDefn;
using IXMETRA.AppDefn.IO;
using IXMETRA.IO;
using Lorlerix.API.Tools.StatusMonitor;

namespace Lorlerix.API.CorrectionDevice {
    public class StdLBandController : IXMETRA.AppDefn.Component, ILBandController, IDemodulatorConfig, ICorrectionDeviceConfig, IChannelCollectionConfig, IStationUpdate, IDemodulator, ICorrectionDevice, Device.IModuleInformation, IChannelCollection, IStationLookup, Device.IDeviceDirect, Device.IDeviceListener {
        /// <summary>
        /// Path of the marker file that must exist before the DemoMode setter will turn demo mode
        /// on.
        /// </summary>
        private const string demoModeSafetyCheck = @"\Lorlerix.DemoMode";

        /// <summary>
        /// Retry budget for channel add, update and delete operations, also used as the repeat
        /// limit for several requests when the controller is not active.
        /// </summary>
        private const int cChannelOpAttempts = 10;
        #region Private/Protected Fields and Properties
        private EventHandler initialised;
        /// <summary>
        /// Call counter for PollBeamInfo, which uses it to turn every sixth poll into a full beam
        /// request.
        /// </summary>
        private int heartBeatState;


        /// <summary>
        /// Beam List
        /// </summary>
        public BeamList TheBeams;
        /// <summary>
        /// Used For access checking
        /// </summary>
        public StationList TheStations;

        private bool demoMode;
        protected bool signalLock;
        protected bool frameSync;
        protected bool accessEnabled;
        protected GeoGatingMode geoGatingMode;
        protected GeoGatingStatus geoGatingStatus;
        private ILBandSettings settings;
        private ILoggingSettings fileSettings;
        private string logSource;
        /// <summary>
        /// Beam the device has confirmed as current; RequestBeamChange clears it and OnCurrentBeam
        /// sets it again once the device reports a known channel.
        /// </summary>
        private Beam currentBeam;
        /// <summary>
        /// Beam asked for but not yet acknowledged; RequestBeamChange() keeps resending it while
        /// currentBeam is null.
        /// </summary>
        private Beam requestBeam;
        /// <summary>
        /// Pending station selection changes, newest first; entries stay until PurgeStationRequests
        /// sees the device report the requested selection.
        /// </summary>
        private List<StationRequest> stationRequests;
        /// <summary>
        /// True when this controller cycles its own lBandData and re-arms UpdateInputData on a
        /// timer; InitDependent sets it false.
        /// </summary>
        private bool isStandAlone;
        private int ident;
        /// <summary>
        /// Reference count of StartChannelMonitor callers; the shared polling timers run only while
        /// it is above zero.
        /// </summary>
        private int monitoringChannelCount;
        /// <summary>
        /// Set by OnDemodInfo; while it stays null the controller keeps asking the device for
        /// demodulator info.
        /// </summary>
        private ILBandDemodInfo lastDemodInfo;
        protected string newFormatCode = "";
        protected string serviceCode = "";
        protected List<int> rtcmMessageTypes = new List<int>();

        /// <summary>
        /// Chooses between local retry and polling (true) and single forwarded requests (false);
        /// CompleteInitialisation sets it to the inverse of driver.IsActive, and Log writes only
        /// while it is true.
        /// </summary>
        private bool controllerIsActive = true;
        /// <summary>
        /// Placeholder driver so that calls made before CompleteInitialisation installs the real
        /// driver do nothing instead of touching a null reference.
        /// </summary>
        protected ILBandDriver driver = new DummyDriver();


        /// <summary>
        /// Null-object driver: it reports not active and not initialised, offers one stream ID and
        /// no configurable beams, and ignores every request.
        /// </summary>
        private class DummyDriver : ILBandDriver {
            public string Description {
                get {
                    return "Unknown";
                }
            }

            public bool IsActive {
                get {
                    return false;
                }
            }

            public ICollection<string> StreamIDs {
                get {
                    // UpdateStation takes the first stream ID, so before initialisation station
                    // updates go to this single placeholder stream.
                    return new string[] { "Unknown" };
                }
            }

            public ICollection<string> UserConfigurableBeams {
                get {
                    return new string[] { };
                }
            }

            public void CycleComponent() {
            }

            public void RequestBeams() {
            }

            public void RequestBeamChange(string beamID) {
            }

            public void RequestStationChange(string streamID, int stationID, bool selected) {

            }

            public void RequestStationList() {
            }

            public void RequestStationAccess() {
            }

            public void RequestDemodInfo() {
            }

            public void RequestStatusInfo() {
            }

            public void RequestAccessInfo() {
            }

            public void RequestCurrentChannel() {
            }

            public void SetAccessInfo(string code) {
            }

            public void UpdateBeam(string beamID, string name, string region, double freq, Int32 dataRate) {
            }

            public void DeleteBeam(string beamID) {

            }

            public bool IsInitialized {
                get {
                    return false;
                }
            }

            public void ResetTCXO() {
            }
        }


        private List<PositionService> enabledServices = new List<PositionService>();

        protected Device.ModuleInformation moduleInfo = new Device.ModuleInformation();
        protected StdStationDatabase stationsDB = new StdStationDatabase();
        protected StdStationInfo rtcmStations = new StdStationInfo();
        #endregion


        #region Event Handlers
        private DataUpdateHandler operatingModeChanged;
        /// <summary>
        /// Raised when the Operating Mode is Changed
        /// </summary>
        public event DataUpdateHandler OperatingModeChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                operatingModeChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                operatingModeChanged -= value;
            }
        }

        public string OperatingMode { get { return "default"; } set {} }

        /// <summary>
        /// Raised when the controller has completed its initialisation
        /// </summary>
        public event EventHandler Initialised {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                initialised += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                initialised -= value;
            }
        }
        #endregion


        #region WatchDog

        /// <summary>
        /// Indexed by the WatchdogStatus values, so the two must keep the same order; SetStatus
        /// receives the enum value cast to UInt16.
        /// </summary>
        private static readonly string[] watchdogStatusStrings = new string[] {
            "Not Connected",
            "No Data",
            "Data Warning",
            "Data"
        };

        private enum WatchdogStatus {
            NotConnected,
            NoData,
            DataWarning,
            Data
        }

        private WatchDogBase watchDog;

        public IWatchDog WatchDog {
            get {
                return watchDog;
            }
        }

        /// <summary>
        /// Minimum interval between repeated watchdog reports in CheckWatchDog; WatchdogHeartbeat
        /// can change it.
        /// </summary>
        private TimeSpan watchDogHeartbeat = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Tracks how recently bytes arrived (OnBytes) and raises StatusChange, which
        /// watchdogTimer_StatusChange maps to a watchdog status.
        /// </summary>
        private TimedEventMonitor watchdogTimer = new TimedEventMonitor();
        /// <summary>
        /// Timer.AgeMS value at the last watchdog report, used by CheckWatchDog to measure the
        /// heartbeat interval.
        /// </summary>
        private double msWatchDogSet;
        private WatchdogStatus watchdogStatus;
        #endregion


        #region ModuleInformation
        /// <summary>
        /// Raised when the BootloaderVersion has changed
        /// </summary>
        public event DataUpdateHandler BootloaderVersionChanged {
            // Module information events are forwarded straight to moduleInfo, so handlers are held
            // there rather than in this class.
            add {
                moduleInfo.BootloaderVersionChanged += value;
            }
            remove {
                moduleInfo.BootloaderVersionChanged -= value;
            }
        }
        /// <summary>
        /// Raised when the DisplayName has changed
        /// </summary>
        public event DataUpdateHandler DisplayNameChanged {
            add {
                moduleInfo.DisplayNameChanged += value;
            }
            remove {
                moduleInfo.DisplayNameChanged -= value;
            }
        }
        /// <summary>
        /// Raised when the FirmwareVersion has changed
        /// </summary>
        public event DataUpdateHandler FirmwareVersionChanged {
            add {
                moduleInfo.FirmwareVersionChanged += value;
            }
            remove {
                moduleInfo.FirmwareVersionChanged -= value;
            }
        }
        /// <summary>
        /// Raised when the SerialNumber has changed
        /// </summary>
        public event DataUpdateHandler SerialNumberChanged {
            add {
                moduleInfo.SerialNumberChanged += value;
            }
            remove {
                moduleInfo.SerialNumberChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the DecoderVersion has changed
        /// </summary>
        public event DataUpdateHandler DecoderVersionChanged {
            add {
                moduleInfo.DecoderVersionChanged += value;
            }
            remove {
                moduleInfo.DecoderVersionChanged -= value;
            }
        }

        public int Slot { get; set; }
        public String BootloaderVersion { get { return moduleInfo.BootloaderVersion; } }
        public String DisplayName { get { return moduleInfo.DisplayName; } }
        public String FirmwareVersion { get { return moduleInfo.FirmwareVersion; } }
        public String SerialNumber { get { return moduleInfo.SerialNumber; } }
        public String DecoderVersion { get { return moduleInfo.DecoderVersion; } }
        #endregion


        #region IDeviceDirect Members
        private Device.MessageHandler messageReceived;
        private Device.MessageHandler messageSent;
        public event Device.MessageHandler MessageReceived {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                messageReceived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                messageReceived -= value;
            }
        }

        public event Device.MessageHandler MessageSent {

            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                messageSent += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                messageSent -= value;
            }
        }

        public virtual void SendMessage(Device.IMessage message) {
            InternalSendMessage(message);
        }

        /// <summary>
        /// Shared by SendMessage and subclasses; a null message or a message with null Content is
        /// dropped without raising MessageSent.
        /// </summary>
        protected void InternalSendMessage(Device.IMessage message) {
            if (message == null)
                return;

            if (message.Content == null)
                return;

            // MessageSent is raised before forwarding, so listeners see the message even while
            // lBandComponent is still null and nothing is actually sent.
            if (messageSent != null)
                messageSent.Invoke(message);

            lBandComponent?.SendMessage(message);
        }

        #endregion

        #region IChannelCollection Members
        private DataUpdateHandler activeChannelChanged;
        /// <summary>
        /// Raised when the active channel changes channel change
        /// </summary>
        public event DataUpdateHandler ActiveChannelChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                activeChannelChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                activeChannelChanged -= value;
            }
        }

        /// <summary>
        /// Get or set the index of the current channel, or -1
        /// </summary>
        public int ActiveChannelIndex {
            // Returns the position of the confirmed beam, so while a beam change is pending
            // (currentBeam null) this does not reflect the requested beam.
            get {
                return TheBeams.IndexOf(currentBeam);
            }
            set {
                // Goes through the ActiveChannel setter and therefore RequestBeamChange; the index
                // is used as given, with no range check here.
                ActiveChannel = TheBeams[value];
            }
        }

        /// <summary>
        /// Get or set the current channel, or null
        /// </summary>
        public IChannel ActiveChannel {
            get {
                return currentBeam;
            }
            // Asks the device for the change instead of setting currentBeam, so the getter only
            // returns the new beam once OnCurrentBeam confirms it (demo mode excepted).
            set {
                RequestBeamChange((Beam)value);
            }
        }
        #endregion
        #region IChannelCollectionConfig Members
        public ICollection<string> StreamIDs {
            get {
                return driver.StreamIDs;
            }
        }

        public ICollection<string> UserConfigurableBeams {
            get {
                return driver.UserConfigurableBeams;
            }
        }

        private IndexedDataUpdateHandler channelChanged;
        /// <summary>
        /// Raised when the channel collection changes
        /// The int is the index of the changed channel
        /// </summary>
        public event IndexedDataUpdateHandler ChannelChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                channelChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                channelChanged -= value;
            }
        }

        /// <summary>
        /// Get (read only) the number of channels
        /// </summary>
        public int ChannelCount {
            get { return TheBeams.Count; }
        }

        /// <summary>
        /// Equivalent to a [] operator on the channels
        /// </summary>
        /// <param name="channelIndex"></param>
        /// <returns>The IChannel at the given index or null</returns>
        public IChannel GetChannel(int channelIndex) {
            return TheBeams[channelIndex];
        }

        /// <summary>
        /// Applies beam data reported by the device to the local beam with the same ChannelID,
        /// raises ChannelChanged for its index, and ends a pending update once it is confirmed;
        /// unknown IDs are ignored.
        /// </summary>
        private void LocalUpdateChannel(IChannel channel) {
            if (channel == null) {
                return;
            }

            Beam theChannel = null;
            int theIndex = -1;
            for (int i = TheBeams.Count, j = 0; j < i; j++) {
                Beam beam = TheBeams[j];
                if (string.Compare(beam.ChannelID, channel.ChannelID) == 0) {
                    theChannel = beam;
                    theIndex = j;
                    break;
                }
            }
            if (theChannel == null) {
                return;
            }
            // Only name, frequency and transmission rate are copied; other properties of the local
            // beam, such as stations and SNR, are kept.
            theChannel.Name = channel.Name;
            theChannel.Frequency = channel.Frequency;
            theChannel.TransmissionRate = channel.TransmissionRate;
            FireChannel(theIndex);
            if (channelToUpdate != null && channelToUpdate.ChannelID == channel.ChannelID) {
                // Stops update retries when the retry budget is spent or the device now reports
                // the requested frequency and rate, for example 1535105000 and 1200 for both, even
                // if attempts remain.
                if ((channelUpdateCounter == 0) || (channelToUpdate.Frequency == channel.Frequency && channelToUpdate.TransmissionRate == channel.TransmissionRate)) {
                    Timer.Current.Remove(updateChannelHandler);
                    channelToUpdate = null;
                }
            }
        }

        /// <summary>
        /// Entry point for user edits: the "channeladd" and "channeldelete" extras, set to "true",
        /// pick the operation, and everything else counts as an update. Active controllers resend
        /// the request on a repeating timer until the device confirms it or cChannelOpAttempts runs
        /// out; inactive ones send it once.
        /// </summary>
        public void UpdateChannel(IChannel channel) {
            if (channel == null) {
                return;
            }

            // First check if this channel is an update of an existing channel (a rename for instance)
            StdChannel theChannel = null;
            for (int i = TheBeams.Count, j = 0; j < i; j++) {
                Beam beam = TheBeams[j];
                if (string.Compare(beam.ChannelID, channel.ChannelID) == 0) {
                    theChannel = beam;
                    break;
                }
            }

            // Each flag needs both the key and the exact string "true"; any other value leaves the
            // flag false.
            bool isAddChannel = channel.ChannelExtras.Keys.Contains("channeladd") && (channel.ChannelExtras["channeladd"] == "true");
            bool isDeleteChannel = channel.ChannelExtras.Keys.Contains("channeldelete") && (channel.ChannelExtras["channeldelete"] == "true");

            // A channel not in TheBeams is accepted only as an add without the delete flag;
            // updates or deletes of unknown channels are dropped.
            if (theChannel == null) { // It's a new channel
                if (!isAddChannel || isDeleteChannel) {
                    return;
                }
            }

            // Now check whether this channel is new or a further submission for an existing updae
            if (controllerIsActive && channelToUpdate != null && channelToUpdate.ChannelID == channel.ChannelID) {
                // A repeat submission for a channel with a pending operation restarts that
                // operation's retry budget and timer instead of queuing a new one. These checks
                // come before the flags are read, so the pending operation type wins.
                channelUpdateCounter = cChannelOpAttempts;
                Timer.Current.Remove(updateChannelHandler);
                Timer.Current.AddRepeat(0, 2000, cChannelOpAttempts, updateChannelHandler);
                return;
            }

            if (controllerIsActive && channelToAdd != null && channelToAdd.ChannelID == channel.ChannelID) {
                channelAddCounter = cChannelOpAttempts;
                Timer.Current.Remove(addChannelHandler);
                Timer.Current.AddRepeat(500, 2000, cChannelOpAttempts, addChannelHandler);
                return;
            }

            if (controllerIsActive && channelToDelete != null && channelToDelete.ChannelID == channel.ChannelID) {
                channelDeleteCounter = cChannelOpAttempts;
                Timer.Current.Remove(deleteChannelHandler);
                Timer.Current.AddRepeat(500, 2000, cChannelOpAttempts, deleteChannelHandler);
                return;
            }

            // Any exception while logging or scheduling is swallowed, so a failed request leaves
            // no pending operation and gives no error to the caller.
            try {
                String message = "Updating";
                if (isAddChannel) {
                    message = "Adding";
                }
                else if (isDeleteChannel) {
                    message = "Deleting";
                }

                String detail = String.Join(" / ", new string[] { channel.ChannelID, channel.Frequency.ToString(), channel.TransmissionRate.ToString() });
                Log(message + " channel configuration", detail , Logging.EventType.Run);

                // Delete takes precedence when both flags are set.
                if (isDeleteChannel) {
                    channelToDelete = channel;
                    if (controllerIsActive) {
                        channelDeleteCounter = cChannelOpAttempts;
                        Timer.Current.AddRepeat(500, 2000, cChannelOpAttempts, deleteChannelHandler);
                    }
                    else {
                        // With a counter of 1, the direct call sends exactly once and leaves the
                        // counter at 0, so nothing repeats.
                        channelDeleteCounter = 1;
                        DeleteUserChannel();
                    }
                }
                else if (isAddChannel) {
                    channelToAdd = channel;
                    if (controllerIsActive) {
                        channelAddCounter = cChannelOpAttempts;
                        Timer.Current.AddRepeat(500, 2000, cChannelOpAttempts, addChannelHandler);
                    }
                    else {
                        channelAddCounter = 1;
                        AddUserChannel();
                    }
                }
                else {
                    // Updates start their retries with no initial delay, while adds and deletes
                    // wait 500 first.
                    channelToUpdate = channel;
                    if (controllerIsActive) {
                        channelUpdateCounter = cChannelOpAttempts;
                        Timer.Current.AddRepeat(0, 2000, cChannelOpAttempts, updateChannelHandler);
                    }
                    else {
                        channelUpdateCounter = 1;
                        UpdateChannelData();
                    }
                }
            }
            catch (Exception) {
            }
        }

        #region Channel Operation Handlers
        /// <summary>
        /// Timer callbacks created once in the constructor, so each later Remove passes the same
        /// instance that was added.
        /// </summary>
        private EventHandler updateChannelHandler;
        private EventHandler addChannelHandler;
        private EventHandler deleteChannelHandler;
        private EventHandler resetTcxoHandler;
        private IChannel channelToUpdate;
        private IChannel channelToAdd;
        private IChannel channelToDelete;
        /// <summary>
        /// Remaining send attempts for each pending channel operation; each handler decrements its
        /// counter per send and clears the operation when it reaches zero.
        /// </summary>
        private int channelAddCounter;
        private int channelUpdateCounter;
        private int channelDeleteCounter;
        
        /// <summary>
        /// Timer callback: while attempts remain, sends the pending update once and decrements the
        /// counter. After the last of 10 sends the counter is 0, so a further call clears
        /// channelToUpdate and removes the timer.
        /// </summary>
        private void UpdateChannelData() {
            if ((channelToUpdate == null) || (channelUpdateCounter == 0)) {
                channelToUpdate = null;
                Timer.Current.Remove(updateChannelHandler);
                return;
            }

            channelUpdateCounter--;
            // The "channelname" extra overrides the name, otherwise the channel ID is used; the
            // region defaults to "U" when no "regionid" extra is given.
            string name = channelToUpdate.ChannelExtras.Keys.Contains("channelname") ? channelToUpdate.ChannelExtras["channelname"] : channelToUpdate.ChannelID;
            string region = channelToUpdate.ChannelExtras.Keys.Contains("regionid") ? channelToUpdate.ChannelExtras["regionid"] : "U";
            driver.UpdateBeam(channelToUpdate.ChannelID, name, region, channelToUpdate.Frequency, channelToUpdate.TransmissionRate);
        }

        /// <summary>
        /// Same retry pattern as UpdateChannelData; an add is sent to the device as a beam update
        /// for the new ID, and OnBeam or OnBeamTable ends the retries when the beam appears.
        /// </summary>
        private void AddUserChannel() {
            if ((channelToAdd == null) || (channelAddCounter == 0)) {
                channelToAdd = null;
                Timer.Current.Remove(addChannelHandler);
                return;
            }

            channelAddCounter--;
            string name = channelToAdd.ChannelExtras.Keys.Contains("channelname") ? channelToAdd.ChannelExtras["channelname"] : channelToAdd.ChannelID;
            string region = channelToAdd.ChannelExtras.Keys.Contains("regionid") ? channelToAdd.ChannelExtras["regionid"] : "U";
            driver.UpdateBeam(channelToAdd.ChannelID, name, region, channelToAdd.Frequency, channelToAdd.TransmissionRate);
        }

        /// <summary>
        /// Sends the pending delete; OnBeam or OnBeamTable clears channelToDelete when the beam
        /// disappears from the device's reports.
        /// </summary>
        private void DeleteUserChannel() {
            if ((channelToDelete == null) || (channelDeleteCounter == 0)) {
                channelToDelete = null;
                Timer.Current.Remove(deleteChannelHandler);
                return;
            }

            channelDeleteCounter--;
            driver.DeleteBeam(channelToDelete.ChannelID);
        }
        #endregion

        /// <summary>
        /// Called internally whenever the channel has changed
        /// </summary>
        protected void FireActiveChannel() {
            // Copies the delegate to a local first so a handler removed on another thread between
            // the null check and the call cannot cause a null invocation.
            DataUpdateHandler h = activeChannelChanged;
            if (h != null) {
                h();
            }
        }

        /// <summary>
        /// Fire the channel changed event if the channel index is valid
        /// </summary>
        /// <param name="channelIndex">The index of the changed channel</param>
        protected void FireChannel(int channelIndex) {
            // Negative indexes, such as that of a beam not found in TheBeams, raise no event.
            if (channelIndex < 0)
                return;

            IndexedDataUpdateHandler h = channelChanged;
            if (h != null) {
                h(channelIndex);
            }
        }

        #region Channel Deleted
        private ChannelDeletedHandler channelDeleted;
        /// <summary>
        /// Raised when a channel is deleted
        /// </summary>
        public event ChannelDeletedHandler ChannelDeleted {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                channelDeleted += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                channelDeleted -= value;
            }
        }
        /// <summary>
        /// Call this to fire the event
        /// </summary>
        /// <param name="channelID"></param>
        protected void FireChannelDeleted(string channelID) {
            ChannelDeletedHandler h = channelDeleted;
            if (h != null) {
                h(channelID);
            }
        }
        #endregion

        /// <summary>
        /// Reference counted: only the first caller starts the staggered access, beam and station
        /// list requests, and each one shares the 7000 period. The argument is ignored.
        /// </summary>
        public virtual void StartChannelMonitor(int notUsed) {
            // Every call, not only the first, triggers an immediate beam request on the next timer
            // cycle.
            Timer.Current.FireNextCycle(requestBeamHandler);
            monitoringChannelCount++;
            if (monitoringChannelCount == 1) {
                driver.RequestCurrentChannel();
                Timer.Current.AddRepeat(0, 7000, requestStationAccessHandler);
                Timer.Current.AddRepeat(3000, 7000, requestBeamHandler);
                Timer.Current.AddRepeat(6000, 7000, requestStationListHandler);
            }
        }

        public virtual void StartChannelMonitor(IChannel notUsed) {
            StartChannelMonitor(0);
        }

        /// <summary>
        /// Each call undoes one StartChannelMonitor; the timers are removed only when the count
        /// reaches zero, and extra calls at zero do nothing.
        /// </summary>
        public virtual void StopChannelMonitors() {
            if (monitoringChannelCount == 0) {
                return;
            }
            monitoringChannelCount--;
            if (monitoringChannelCount <= 0) {
                monitoringChannelCount = 0;
                Timer.Current.Remove(requestStationAccessHandler);
                Timer.Current.Remove(requestBeamHandler);
                Timer.Current.Remove(requestStationListHandler);
            }
        }
        #endregion


        #region ILBandControllerSupport  Members
        private LBandMessageHandler lBandMessageReceived;


        public bool SignalLock { 
            get { 
                return signalLock; 
            } 
        }
        public bool FrameSync { 
            get {
                return frameSync; 
            }
        }
        public bool AccessEnabled { 
            get { 
                return accessEnabled; 
            } 
        }
        public string NewFormatCode {
            get {
                return newFormatCode;
            }
        }
        public string ServiceCode {
            get {
                return serviceCode;
            }
        }
        public List<int> RTCMMessageTypes { 
            get { 
                return rtcmMessageTypes; 
            } 
        }
        public GeoGatingMode GeoGatingMode { 
            get { 
                return geoGatingMode; 
            } 
        }

        public GeoGatingStatus GeoGatingStatus { 
            get { 
                return geoGatingStatus; 
            } 
        }


        private DataUpdateHandler hardwareInfoChanged;
        /// <summary>
        /// Event to listen for the LBand data
        /// </summary>
        public event LBandMessageHandler LBandMessageReceived {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                lBandMessageReceived += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                lBandMessageReceived -= value;
            }
        }

        /// <summary>
        /// Raised when the hardware information has changed.  Does not include signal lock or frame sync
        /// </summary>
        public event DataUpdateHandler HardwareInfoChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                hardwareInfoChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                hardwareInfoChanged -= value;
            }
        }

        public ICollection<PositionService> EnabledServices {
            get {
                return enabledServices;
            }
        }


        private int monitoringStatusCount;
        private DataUpdateHandler signalLockChanged;
        private DataUpdateHandler frameSyncChanged;
        private DataUpdateHandler accessEnabledChanged;
        private DataUpdateHandler newFormatCodeChanged;
        private DataUpdateHandler serviceCodeChanged;
        private DataUpdateHandler rtcmMessageTypesChanged;
        private DataUpdateHandler geoGatingModeChanged;
        private DataUpdateHandler geoGatingStatusChanged;

        /// <summary>
        /// Reference counted like StartChannelMonitor; demodulator polling is added only if its
        /// info has not yet arrived, since OnDemodInfo removes that timer anyway.
        /// </summary>
        public void StartStatusMonitor() {
            monitoringStatusCount++;
            if (monitoringStatusCount == 1) {
                if (lastDemodInfo == null) {
                    Timer.Current.AddRepeat(0, 4900, demodInfoMonitor);
                }
                Timer.Current.AddRepeat(1000, 4900, accessInfoMonitor);
            }
        }
        /// <summary>
        /// At zero this also removes statusInfoMonitor, cancelling the status polling that
        /// CompleteInitialisation scheduled, which StartStatusMonitor never re-adds.
        /// </summary>
        public void StopStatusMonitor() {
            if (monitoringStatusCount == 0) {
                return;
            }
            monitoringStatusCount--;
            if (monitoringStatusCount <= 0) {
                monitoringStatusCount = 0;
                Timer.Current.Remove(demodInfoMonitor);
                Timer.Current.Remove(accessInfoMonitor);
                Timer.Current.Remove(statusInfoMonitor);
            }
        }
        private void MonitorStatusInfo(object sender, EventArgs args) {
            driver.RequestStatusInfo();
        }

        private void MonitorDemodInfo(object sender, EventArgs args) {
            driver.RequestDemodInfo();
        }

        private void MonitorAccessInfo(object sender, EventArgs args) {
            driver.RequestAccessInfo();
        }

        /// <summary>
        /// Raised when the signal lock status is changed
        /// </summary>
        public event DataUpdateHandler SignalLockChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                signalLockChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                signalLockChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the frame sync status is changed
        /// </summary>
        public event DataUpdateHandler FrameSyncChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                frameSyncChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                frameSyncChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the access enable status has changed
        /// </summary>
        public event DataUpdateHandler AccessEnabledChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                accessEnabledChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                accessEnabledChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the new format code has changed
        /// </summary>
        public event DataUpdateHandler NewFormatCodeChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                newFormatCodeChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                newFormatCodeChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the service code has changed
        /// </summary>
        public event DataUpdateHandler ServiceCodeChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                serviceCodeChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                serviceCodeChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the RTCM message types has been changed
        /// </summary>
        public event DataUpdateHandler RTCMMessageTypesChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                rtcmMessageTypesChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                rtcmMessageTypesChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the GeoGating Mode is changed
        /// </summary>
        public event DataUpdateHandler GeoGatingModeChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                geoGatingModeChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                geoGatingModeChanged -= value;
            }
        }

        /// <summary>
        /// Raised when the GeoGating status is changed
        /// </summary>
        public event DataUpdateHandler GeoGatingStatusChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                geoGatingStatusChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                geoGatingStatusChanged -= value;
            }
        }

        /// <summary>
        /// Internal call to fire the data event
        /// </summary>
        /// <param name="eventHandler"></param>
        protected void FireEvent(DataUpdateHandler eventHandler) {
            DataUpdateHandler h = eventHandler;
            if (h != null) {
                h();
            }
        }

        protected void FireLBandReceived(ILBandMessage message) {
            LBandMessageHandler h = lBandMessageReceived;
            if (h != null) {
                h(this, message);
            }
        }
        #endregion


        #region IStationConfig Members
        private KeyedDataUpdateHandler<string> stationChanged;
        /// <summary>
        /// Raised when a station is changed
        /// </summary>
        public event KeyedDataUpdateHandler<string> StationChanged {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                stationChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                stationChanged -= value;
            }
        }

        /// <summary>
        /// Call internally to fire the event
        /// </summary>
        /// <param name="uid"></param>
        protected void FireStation(string uid) {
            KeyedDataUpdateHandler<string> h = stationChanged;
            if (h != null) {
                h(uid);
            }
        }

        public IStation GetStation(string uid) {
            return GetStationConfig(uid);
        }

        /// <summary>
        /// Linear search by UID; when no station matches, the database's Unknown entry is returned
        /// instead of null.
        /// </summary>
        public IStationConfig GetStationConfig(string uid) {
            for (int i = 0; i < TheStations.Count; i++) {
                IStationConfig station = TheStations[i];
                if (station.UID == uid) {
                    return station;
                }
            }
            return stationsDB.Unknown;
        }

        /// <summary>
        /// Routes the update to the first stream ID the driver reports.
        /// </summary>
        public void UpdateStation(IStation station) {
            IEnumerator<string> streams = driver.StreamIDs.GetEnumerator();
            streams.MoveNext();
            UpdateStationForStream(streams.Current, station);
        }

        /// <summary>
        /// In demo mode only the local selection changes. Otherwise an inactive controller forwards
        /// the change once, while an active one queues it and keeps resending until the device
        /// reports the requested selection.
        /// </summary>
        public void UpdateStationForStream(string streamID, IStation station) {
            // Every local station with a matching StationID is updated and announced, not only the
            // first.
            if (DemoMode) {
                for (int i = 0; i < TheStations.Count; i++) {
                    if (TheStations[i].StationID == station.StationID) {
                        TheStations[i].Selected = station.Selected;
                        FireStation(TheStations[i].UID);
                    }
                }
                return;
            }

            // The selection sent is the one the station holds for this particular stream.
            bool selected = station.SelectionForStream(streamID);
            if (!controllerIsActive) {
                driver.RequestStationChange(streamID, station.StationID, selected);
                return;
            }

            if (stationRequests == null) {
                stationRequests = new List<StationRequest>();
            }

            // A request for the same station and stream replaces the pending selection instead of
            // adding a second entry, so only the latest choice is retried.
            bool found = false;
            foreach (StationRequest request in stationRequests) {
                if (request.ID == station.StationID && request.StreamID == streamID) {
                    request.Selected = selected;
                    found = true;
                    break;
                }
            }
            if (!found) {
                // New requests go to the front and are sent at once by RequestStation(0); the
                // retry loop then works from the end of the list.
                stationRequests.Insert(0, new StationRequest(streamID, selected, station.StationID));
            }
            RequestStation(0);
        }
        #endregion


        #region Public Methods

        public string Name { get { return moduleInfo.DisplayName; } }

        /// <summary>
        /// Replacing the database also refreshes rtcmStations, so new stations are looked up in the
        /// new database's RTCM collection.
        /// </summary>
        public IStationDatabase StationsDB {
            get {
                return stationsDB;
            }
            set {
                stationsDB = value as StdStationDatabase;
                rtcmStations = stationsDB.RTCMCollection;
            }
        }
        

        /// <summary>
        /// Wrappers for the parameterless request methods, kept so the same instances can be added
        /// to and removed from Timer.Current.
        /// </summary>
        private EventHandler requestStationListHandler;
        private EventHandler requestStationAccessHandler;
        private EventHandler requestBeamChangeHandler;
        private EventHandler requestBeamHandler;
        private EventHandler requestCurrentChannelHandler;
        private EventHandler requestAccessInfoHandler;

        private Logging.IEventLog eventLog;

        public Logging.IEventLog EventLogger {
            get {
                return eventLog;
            }
            set {
                eventLog = value;
            }
        }

        #region Init
        /// <summary>
        /// The factory used to create the named LBand components
        /// </summary>
        public static LBandIndustry Industry { get; private set; }

        /// <summary>
        /// Industry is static, so every controller shares one factory and its CreationComplete
        /// event.
        /// </summary>
        static StdLBandController() {
            Industry = new LBandIndustry();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_settings"></param>
        public StdLBandController(int threadID, ILBandSettings _settings, ILoggingSettings _fileSettings, int id) : base(threadID) {
            // Sets up the watchdog, the empty beam and station lists and the timer handlers. No
            // connection is made here; that waits for InitStandalone or InitDependent.
            watchDog = new WatchDogBase(true);
            watchDog.SetStatusCodes(watchdogStatusStrings);

            // Default thresholds for the data-arrival monitor; WatchdogThresholds can replace
            // them.
            watchdogTimer.Thresholds.Update(30.0, 30.0, 300.0);
            msWatchDogSet = 0;
            watchdogStatus = WatchdogStatus.NotConnected;

            TheBeams = new BeamList();
            TheStations = new StationList();
            LogSource = null;

            if (operatingModeChanged != null) {
                operatingModeChanged();
            }

            isStandAlone = true;
            settings = _settings;
            fileSettings = _fileSettings;
            ident = id;

            currentBeam = null;
            lBandInfoCount = 0;
            channelToUpdate = null;
            channelToDelete = null;
            // Handlers are created before any timer uses them, since later methods add and remove
            // these same instances.
            requestStationListHandler = IXMETRA.Action.CreateHandler(RequestStationList);
            requestStationAccessHandler = IXMETRA.Action.CreateHandler(RequestStationAccess);
            requestBeamChangeHandler = IXMETRA.Action.CreateHandler(RequestBeamChange);
            requestBeamHandler = IXMETRA.Action.CreateHandler(RequestBeams);
            requestCurrentChannelHandler = IXMETRA.Action.CreateHandler(RequestCurrentChannel);
            requestAccessInfoHandler = IXMETRA.Action.CreateHandler(RequestAccessInfo);
            resetTcxoHandler = IXMETRA.Action.CreateHandler(ResetTCXO);
            updateChannelHandler = IXMETRA.Action.CreateHandler(UpdateChannelData);
            addChannelHandler = IXMETRA.Action.CreateHandler(AddUserChannel);
            deleteChannelHandler = IXMETRA.Action.CreateHandler(DeleteUserChannel);
        }

        public TimeSpan WatchdogHeartbeat {
            get {
                return watchDogHeartbeat;
            }
            set {
                watchDogHeartbeat = value;
            }
        }

        public Lorlerix.API.Thresholds WatchdogThresholds {
            get {
                return watchdogTimer.Thresholds;
            }
            set {
                watchdogTimer.Thresholds = value;
            }
        }

        /// <summary>
        /// Is the driver initialised
        /// </summary>
        public bool IsInitialised { 
            get {
                return driver.IsInitialized;
            }
        }

        /// <summary>
        /// The display name for this device
        /// </summary>
        public string LogSource {
            // Falls back to DisplayName, which CompleteInitialisation sets from the driver
            // description, until a source is assigned.
            get {
                if (logSource == null)
                    return DisplayName;
                return logSource;
            }
            set {
                logSource = value;
                EventLogger = eventLog;
            }
        }

        /// <summary>
        /// Get the open state of the controller
        /// </summary>
        public bool IsOpen {
            get {
                return lBandCompIO.Device.IsOpen;
            }
        }

        /// <summary>
        /// Returns early once a real driver reports initialised; the DummyDriver reports false, so
        /// the first call always proceeds. It configures the IO component and asks the factory for
        /// the component type named in settings, and completion continues in
        /// CompleteInitialisation.
        /// </summary>
        public void InitLBand() {
            if (driver != null && driver.IsInitialized) {
                return;
            }

            string ctrlHost = settings.ControlHost;
            // A comma after the first character marks a list of hosts, so the value is resolved
            // for this controller's ident; a plain host is used unchanged.
            if (ctrlHost.IndexOf(',') > 0) {
                ctrlHost = SettingsBase.GetStringParam(settings.ControlHost, ident);
            }
            this.lBandCompIO = new IXMETRA.AppDefn.IO.IOComponent(101);
            this.lBandCompIO.IsOpenChanged += new EventHandler(this.OnConnectionChanged);
            this.lBandCompIO.Param = StandardParam.ClientSocket(ctrlHost, SettingsBase.GetIntParam(settings.ControlPort, ident));
            this.lBandCompIO.Receive += new BytesHandler(this.OnBytes);

            this.lBandComponent = null;
            string requestedType = SettingsBase.GetStringParam(settings.ControlType, ident).ToUpper();
            // Subscribes before Create so that a completion reported during Create is not missed.
            Industry.CreationComplete += CompleteInitialisation;

            if (!Industry.Create(requestedType)) {
                throw new InvalidOperationException("Unable to Create Named LBand Component");
            }
        }

        /// <summary>
        /// Init for standalone application
        /// </summary>
        public void InitStandalone() {
            // Standalone mode owns the input data: Cycle advances it, and UpdateInputData is first
            // fired after 1100 and then re-armed every 1000.
            isStandAlone = true;
            lBandData = new LBandInputData(settings, null);
            InitLBand();
            lBandDataHandler = IXMETRA.Action.CreateHandler(UpdateInputData);
            Timer.Current.SetToFireAfter(lBandDataHandler, 1100);
        }

        /// <summary>
        /// Uses input data owned by the caller, so Cycle does not advance it and UpdateInputData is
        /// not re-armed here; the writer argument is ignored.
        /// </summary>
        public void InitDependent(ILBandInputData lbandData, IXMETRA.IO.ALFWriter notUsed) {
            isStandAlone = false;
            lBandData = lbandData;
            InitLBand();
        }

        /// <summary>
        /// Factory callback: unsubscribes at once so it runs only once, installs the driver and
        /// component, connects the component to the socket and to lBandInfoIn, and starts polling.
        /// A null result throws.
        /// </summary>
        private void CompleteInitialisation(ILBandFactory factory, LBandFactoryResult result) {
            Industry.CreationComplete -= CompleteInitialisation;
            if (result == null) {
                throw new InvalidOperationException("Unable to Create Named LBand Component");
            }

            driver = result.Driver;
            lBandComponent = result.Component;
            // An inactive driver means this controller does its own retries and polling; an active
            // one gets each request forwarded once.
            controllerIsActive = !driver.IsActive;

            for (int i = 0; i < TheBeams.Count; i++) {
                IChannel beam = TheBeams[i];
                foreach (StdStation station in beam.AllStations) {
                    station.ResetStreams(driver.StreamIDs);   // Need to add all stream keys to station when driver type is known
                }
            }

            moduleInfo.DisplayName = driver.Description;
            initialStationUpdate = false;
            // Messages from the component arrive through this receive node and are handled by
            // OnLBandInfo.
            lBandInfoIn = base.AddNode<ILBandMessage>(NodeMode.Receive);
            lBandInfoIn.SetReceiveAction(new Callback<ILBandMessage>(OnLBandInfo));
            // Without a component the IO is not connected, so no messages arrive, though polling
            // is still scheduled.
            if (lBandComponent != null) {
                lBandComponent.BytesIO.DualConnect(this.lBandCompIO.BytesIO);
                lBandComponent.InfoOut.SendsTo(this.lBandInfoIn);
            }

            demodInfoMonitor = new EventHandler(MonitorDemodInfo);
            accessInfoMonitor = new EventHandler(MonitorAccessInfo);
            statusInfoMonitor = new EventHandler(MonitorStatusInfo);
            // In active mode the first beam requests are capped at cChannelOpAttempts repeats and
            // status, demodulator and access requests at 20, each offset by 300 to 600 so they do
            // not coincide; ScheduleStatusMessagePolling then takes over steady polling.
            if (controllerIsActive) {
                Timer.Current.AddRepeat(1000, 9600, cChannelOpAttempts, requestBeamHandler);
                Timer.Current.AddRepeat(1500, 5200, requestCurrentChannelHandler);
                Timer.Current.AddRepeat(0, 3000, 20, statusInfoMonitor);
                Timer.Current.AddRepeat(300, 3000, 20, demodInfoMonitor);
                Timer.Current.AddRepeat(600, 3000, 20, accessInfoMonitor);

                DateTime now = DateTime.Now;
                // Aligns steady polling just before the next 5-second boundary of the clock. For
                // example, at second 12, n = 3, ns = 15 and the delay is 2.9 s; at second 59, ns =
                // 60 and the delay is 0.9 s.
                int n = (int)Math.Floor(now.Second / 5f) + 1;
                int ns = n * 5;

                double next_trigger_period_sec = ns - now.Second - 0.1;
                TimeSpan nextTriggerPeriod = TimeSpan.FromSeconds(next_trigger_period_sec);

                Timer.Current.SetToFireAfter(new EventHandler(this.ScheduleStatusMessagePolling), nextTriggerPeriod);

            }
            else {
                // In inactive mode seven requests are spread 1000 apart across one 7000 period,
                // each limited to cChannelOpAttempts repeats.
                Timer.Current.AddRepeat(0, 7000, cChannelOpAttempts, statusInfoMonitor);
                Timer.Current.AddRepeat(1000, 7000, cChannelOpAttempts, demodInfoMonitor);
                Timer.Current.AddRepeat(2000, 7000, cChannelOpAttempts, accessInfoMonitor);
                Timer.Current.AddRepeat(3000, 7000, cChannelOpAttempts, requestBeamHandler);
                Timer.Current.AddRepeat(4000, 7000, cChannelOpAttempts, requestCurrentChannelHandler);
                Timer.Current.AddRepeat(5000, 7000, cChannelOpAttempts, requestStationListHandler);
                Timer.Current.AddRepeat(6000, 7000, cChannelOpAttempts, requestStationAccessHandler);
            }
            // Start off requesting access info here
            RequestAccessInfo();

            // The data monitor starts only now, so watchdog status changes begin once the driver
            // exists.
            watchdogTimer.StatusChange += watchdogTimer_StatusChange;
            watchdogTimer.Start(Timer.Current);

            if (DemoMode) {
                InitialiseForDemo();
            }

            // Initialised is raised last, after polling, the watchdog and any demo data are set
            // up.
            if (initialised != null) {
                initialised(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fills in seven fixed beams and a fixed set of selected stations so the interface has
        /// data without a device; ChannelChanged is raised for each beam as it is added.
        /// </summary>
        private void InitialiseForDemo() {
            TheBeams.Add(new Beam(TheStations, "Lorlerix1", "AOR(E)", 0x41, 1535105000, 1200));
            FireChannel(0);

            TheBeams.Add(new Beam(TheStations, "Lorlerix2", "AOR(W)", 0x42, 1535115000, 1200));
            FireChannel(1);

            TheBeams.Add(new Beam(TheStations, "Lorlerix3", "IOR", 0x43, 1535070000, 1200));
            FireChannel(2);

            TheBeams.Add(new Beam(TheStations, "Lorlerix4", "POR", 0x44, 1535105000, 1200));
            FireChannel(3);

            TheBeams.Add(new Beam(TheStations, "Lorlerix5", "25 EAST", 0x45, 1535165000, 1200));
            FireChannel(4);

            TheBeams.Add(new Beam(TheStations, "Lorlerix6", "109EAST", 0x46, 1535175000, 1200));
            FireChannel(5);

            TheBeams.Add(new Beam(TheStations, "Lorlerix7", "98WEST", 0x47, 1535175000, 1200));
            FireChannel(6);

            // Goes through RequestBeamChange, which sets currentBeam directly in demo mode when
            // the controller is active.
            ActiveChannelIndex = 0;

            int[] stationIDsToAddAndEnable = new int[] {
                0x44, 0x1f9, 0x25a, 0x2bd, 0x2be, 0x2bf, 0x2c0, 0x2c1, 0x2c2, 0x2c4, //68, 505, 602 ...
                0x2c5, 0x2c6, 0x2c7, 0x2c8, 0x2c9, 0x2ca, 0x2cc, 0x309, 0x321, 0x322, 
                0x323, 0x324, 0x325, 0x326, 0x327, 0x328, 0x329, 0x32a, 0x32e
            };

            // Each ID is created in rtcmStations if needed, and then its first match is selected
            // and added to TheStations.
            foreach (int stationID in stationIDsToAddAndEnable) {
                rtcmStations.EnsureStation(stationID);
                List<StdStation> stations = rtcmStations.Find(stationID);
                stations[0].Selected = true;
                TheStations.Add(stations[0]);
            }
            FireChannel(ActiveChannelIndex);
        }

        /// <summary>
        /// Runs once, on the 5-second boundary worked out in CompleteInitialisation, and starts the
        /// regular status and beam polling from there.
        /// </summary>
        private void ScheduleStatusMessagePolling(object sender, EventArgs args) {
            Timer.Current.FireEvery(TimeSpan.FromSeconds(5), new EventHandler(this.PollStatusInfo));
            Timer.Current.AddRepeat(1500, 20000, new EventHandler(this.PollBeamInfo));
        }

        private void PollStatusInfo(object sender, EventArgs args) {
            driver.RequestStatusInfo();
        }

        /// <summary>
        /// Counts calls so that calls 6, 12, 18 and so on request the full beam list, while all
        /// others only ask for the current channel.
        /// </summary>
        private void PollBeamInfo(object sender, EventArgs args) {
            heartBeatState += 1;
            if ((heartBeatState) % 6 == 0) {
                driver.RequestBeams();
            }
            else {
                driver.RequestCurrentChannel();
            }
        }
        #endregion

        #region Cycle
        /// <summary>
        /// Cycle this component
        /// </summary>
        public override void Cycle() {
            // Runs on each component cycle: standalone input data first, then the driver and IO,
            // then the watchdog heartbeat.
            if (isStandAlone) {
                lBandData.Cycle();
            }
            driver.CycleComponent();
            lBandCompIO.Cycle();
            CheckWatchDog();
        }

        /// <summary>
        /// Reports the current watchdog status again once more than the heartbeat interval (5 s by
        /// default) has passed since the last report.
        /// </summary>
        private void CheckWatchDog() {
            double ageWDMS = IXMETRA.Timer.AgeMS - msWatchDogSet;
            if (ageWDMS > watchDogHeartbeat.TotalMilliseconds) {
                watchDog.SetStatus((UInt16)watchdogStatus);
                msWatchDogSet = IXMETRA.Timer.AgeMS;
            }
            else if (ageWDMS < 0) {
                // A negative age means Timer.AgeMS is below the stored mark, so the mark is reset
                // without reporting.
                msWatchDogSet = IXMETRA.Timer.AgeMS;
            }
        }
        #endregion
        #endregion


        #region Private Default Methods
        private System.EventHandler accessInfoMonitor;
        private System.EventHandler statusInfoMonitor;

        private System.EventHandler demodInfoMonitor;

        int lBandInfoCount;

        /// <summary>
        /// Opening the connection moves the status to NoData; watchdogTimer_StatusChange raises it
        /// to Data or DataWarning once bytes flow.
        /// </summary>
        private void OnConnectionChanged(object sender, EventArgs args) {
            if (lBandCompIO.IsOpen) {
                SetStatusCode(WatchdogStatus.NoData);
            }
            else {
                SetStatusCode(WatchdogStatus.NotConnected);
            }
        }

        /// <summary>
        /// Reports only on change, and resets the heartbeat mark so CheckWatchDog does not repeat
        /// the same code straight away.
        /// </summary>
        private void SetStatusCode(WatchdogStatus code) {
            if (watchdogStatus != code) {
                watchdogStatus = code;
                watchDog.SetStatus((UInt16)watchdogStatus);
                msWatchDogSet = IXMETRA.Timer.AgeMS;
            }
        }

        /// <summary>
        /// Only the arrival of bytes matters here; the content is passed on through the connected
        /// component, not read.
        /// </summary>
        private void OnBytes(IXMETRA.IO.Bytes bytes) {
            watchdogTimer.NewInputArrived();
        }

        /// <summary>
        /// Good maps to Data and Warning to DataWarning; every other error level is reported as
        /// NoData.
        /// </summary>
        private void watchdogTimer_StatusChange(IStatusMonitor monitor) {
            switch (monitor.ErrorLevel) {
                case API.ErrorLevelMode.Good:
                    SetStatusCode(WatchdogStatus.Data);
                    break;
                case API.ErrorLevelMode.Warning:
                    SetStatusCode(WatchdogStatus.DataWarning);
                    break;
                default:
                    SetStatusCode(WatchdogStatus.NoData);
                    break;
            }
        }

        private void RequestStation(object sender, EventArgs args) {
            RequestStation();
        }

        /// <summary>
        /// Moves station list polling to a slow schedule (first after 2000, then every 60000); used
        /// after the first station list and 10 minutes after a beam change.
        /// </summary>
        private void ResetStationRequestTimer(object sender, EventArgs args) {
            Timer.Current.Remove(requestStationListHandler);
            Timer.Current.AddRepeat(2000, 60000, requestStationListHandler);
        }

        /// <summary>
        /// Perform the beam change.  This is done when both curent beam is null and channelSet is true
        /// </summary>
        public void RequestBeamChange() {
            // Timer callback: resends the requested beam until the device confirms a beam or the
            // request is cleared, then removes its own timer.
            if (currentBeam == null && requestBeam != null) {
                driver.RequestBeamChange(requestBeam.ChannelID);
            }
            else {
                Timer.Current.Remove(requestBeamChangeHandler);
            }
        }

        /// <summary>
        /// Inactive controllers only forward the request. Demo mode switches beams locally and
        /// raises the events at once. Otherwise the confirmed beam and channel are cleared and the
        /// request is retried until OnCurrentBeam acknowledges it.
        /// </summary>
        public virtual void RequestBeamChange(Beam beam) {
            if (!controllerIsActive) {
                driver.RequestBeamChange(beam.ChannelID);
                return;
            }

            if (DemoMode) {
                Log("Requested beam change", beam.Name, Logging.EventType.Run);
                this.currentBeam = beam;
                FireActiveChannel();
                FireChannel(TheBeams.IndexOf(currentBeam));
                return;
            }

            // Clearing currentChannel makes OnCurrentBeam treat the next report as a new channel,
            // so the station list is reloaded for the new beam.
            currentBeam = null;
            requestBeam = beam;
            currentChannel = null;
            driver.RequestBeamChange(requestBeam.ChannelID);
            Timer.Current.Remove(requestBeamChangeHandler);
            Timer.Current.Remove(requestCurrentChannelHandler);
            // The change is resent every 4650 and the current channel polled every 2100; both stop
            // by themselves once currentBeam is set again.
            Timer.Current.AddRepeat(1000, 4650, requestBeamChangeHandler);
            Timer.Current.AddRepeat(2000, 2100, requestCurrentChannelHandler);

            Log("Requested beam change", beam.Name, Logging.EventType.Run);
        }

        /// <summary>
        /// This is called normally by the station collection when a station changes, and issues the change to the IL
        /// </summary>
        /// <param name="stn">The station to change</param>
        public virtual void RequestStationChange(IStation stn) {
            // Works on a copy with the opposite selection, so calling this toggles the station's
            // selection without changing the original object.
            StdStation newStation = new StdStation(stn);
            newStation.Selected = !stn.Selected;
            UpdateStation(newStation);
        }

        /// <summary>
        /// Sends the request at index and schedules RequestStation() after 1000, which resends the
        /// last entry. That loop keeps going until PurgeStationRequests empties the list; a station
        /// access request follows after 1500.
        /// </summary>
        public void RequestStation(int index) {
            if (stationRequests.Count < 1) {
                stationRequests = null;
                return;
            }
            StationRequest request = stationRequests[index];
            driver.RequestStationChange(request.StreamID, request.ID, request.Selected);
            // Each resend schedules the next, so the retries continue as long as requests remain.
            Timer.Current.SetToFireAfter(new EventHandler(RequestStation), 1000);
            Timer.Current.SetToFireAfter(requestStationAccessHandler, 1500);
        }

        /// <summary>
        /// Does nothing when no requests are pending, which ends the resend loop.
        /// </summary>
        public void RequestStation() {
            if (stationRequests != null && stationRequests.Count > 0) {
                RequestStation(stationRequests.Count - 1);
            }
        }

        /// <summary>
        /// Receive action for lBandInfoIn: raises the raw message events first, then passes the
        /// message to lBandData and, if accepted, updates state. Exceptions are logged instead of
        /// propagated.
        /// </summary>
        public void OnLBandInfo(ILBandMessage info) {
            try {
                Device.MessageHandler h = messageReceived;
                if (h != null) {
                    h(info);
                }

                LBandMessageHandler h2 = lBandMessageReceived;
                if (h2 != null) {
                    h2(this, info);
                }

                // Messages the input data rejects stop here, after the raw events have already
                // been raised.
                if (!lBandData.Update(info)) {
                    return;
                }

                // The first station list after initialisation switches station list polling to the
                // slow schedule.
                if( !initialStationUpdate ){
                    ILBandStationList stationList = info as ILBandStationList;
                    if (stationList != null) {
                        initialStationUpdate = true;
                        ResetStationRequestTimer(this, EventArgs.Empty);
                    }
                }


                // Access info is applied here and again in OnLBandDataChanged when it is the
                // latest message; OnAccessInfo acts only on changed values, so the second pass
                // raises nothing.
                ILBandAccess accessInfo = info as ILBandAccess;
                if (accessInfo != null) {
                    OnAccessInfo(accessInfo);
                }

                UpdateInputData();
            }
            catch (Exception ex) {
                Log("Caught exception:", ex.ToString(), Logging.EventType.Error);
            }
        }
        #endregion


        #region IL Controller Methods
        private IXMETRA.AppDefn.Node<ILBandMessage> lBandInfoIn;
        private IXMETRA.AppDefn.IO.IOComponent lBandCompIO;
        protected LBandComponent lBandComponent;
        private ILBandCurrentChannel currentChannel;
        #region Sending Messages

        private bool initialStationUpdate;

        /// <summary>
        /// Also asks for demodulator info until it has arrived. When active, it schedules itself
        /// again after 5 seconds, so the access request repeats for as long as the controller runs.
        /// </summary>
        public virtual void RequestAccessInfo() {
            if (lastDemodInfo == null) {
                driver.RequestDemodInfo();
            }
            driver.RequestAccessInfo();
            if (controllerIsActive) {
                Timer.Current.SetToFireAfter(requestAccessInfoHandler, TimeSpan.FromSeconds(5));
            }
        }

        public virtual void RequestStatusInfo() {
            driver.RequestStatusInfo();
        }

        /// <summary>
        /// Once OnDemodInfo has stored the info, later calls send nothing.
        /// </summary>
        public virtual void RequestDemodInfo() {
            if (lastDemodInfo == null) {
                driver.RequestDemodInfo();
            }
        }

        public virtual void RequestStationList() {
            driver.RequestStationList();
        }

        public virtual void RequestStationAccess() {
            driver.RequestStationAccess();
        }

        /// <summary>
        /// Timer callback: while the beam is unconfirmed, or always when inactive, it asks for the
        /// current channel; once active with a known beam it removes its own timer.
        /// </summary>
        public virtual void RequestCurrentChannel() {
            if (!controllerIsActive || currentBeam == null) {
                driver.RequestCurrentChannel();
            }
            else {
                Timer.Current.Remove(requestCurrentChannelHandler);
            }
        }

        /// <summary>
        /// Asks unconditionally, and when active restarts polling every 2000, which
        /// RequestCurrentChannel stops again if a beam is already known.
        /// </summary>
        public virtual void AssertCurrentChannel() {
            driver.RequestCurrentChannel();
            if (controllerIsActive) {
                Timer.Current.AddRepeat(2000, 2000, requestCurrentChannelHandler);
            }
        }

        public virtual void ResetTCXO() {
            driver.ResetTCXO();
        }
        #endregion
        #endregion


        #region Input Data
        public Beam CurrentBeam { get { return currentBeam; } }

        public ILBandCurrentChannel CurrentChannel {
            get {
                return currentChannel;
            }
        }

        public BeamList AllBeams { get { return TheBeams; } }
        public StationList AllStations { get { return TheStations; } }

        ILBandInputData lBandData;
        public ILBandInputData LBandData {
            get {
                return lBandData;
            }
        }

        private EventHandler lBandDataHandler;

        public ILBandInputDataHandler LBandDataChanged {
            get;
            set;
        }

        /// <summary>
        /// In standalone mode this re-arms itself every 1000 through lBandDataHandler; in dependent
        /// mode it runs only when OnLBandInfo calls it.
        /// </summary>
        public void UpdateInputData() {
            OnLBandDataChanged();
            if (isStandAlone) {
                Timer.Current.SetToFireAfter(lBandDataHandler, 1000);
            }
        }

        /// <summary>
        /// Handles the latest message only if lBandData's message count has moved on since the last
        /// call, so the same message is never applied twice. LBandDataChanged is raised on every
        /// call regardless.
        /// </summary>
        public void OnLBandDataChanged() {
            // For example, if lBandInfoCount is 41 and the data now reports 42, the message is
            // processed and 42 stored; another call with 42 skips straight to the event.
            if (lBandData.HasLBand && (lBandInfoCount != lBandData.LBandInfoCount)) {
                lBandInfoCount = lBandData.LBandInfoCount;

                ILBandMessage lBandMessage = lBandData.LBandMessage;
                ILBandDemodInfo demodInfo = lBandMessage as ILBandDemodInfo;
                ILBandStatus lbandStatus = lBandMessage as ILBandStatus;
                ILBandCurrentChannel currentBeam = lBandMessage as ILBandCurrentChannel;
                ILBandStationList stationList = lBandMessage as ILBandStationList;
                ILBandStationAccess stationAccess = lBandMessage as ILBandStationAccess;
                ILBandAccess accessInfo = lBandMessage as ILBandAccess;
                ILBandBeamInfo beamInfo = lBandMessage as ILBandBeamInfo;
                ILBandBeamTable beamTable = lBandMessage as ILBandBeamTable;

                // A message can match several of these interfaces; every matching handler runs, in
                // this fixed order.
                if (demodInfo != null) {
                    OnDemodInfo(demodInfo);
                }

                if (lbandStatus != null) {
                    OnLBandStatus(lbandStatus);
                }

                if (currentBeam != null) {
                    OnCurrentBeam(currentBeam);
                }

                if (beamInfo != null) {
                    OnBeam(beamInfo);
                }

                if (beamTable != null) {
                    OnBeamTable(beamTable);
                }

                if (stationList != null) {
                    OnStationUpdate(stationList);
                }

                if (stationAccess != null) {
                    OnStationUpdate(stationAccess);
                }

                if (accessInfo != null) {
                    OnAccessInfo(accessInfo);
                }
            }
            LBandDataChanged?.Invoke(lBandData);
        }
        #endregion


        #region Input Message
        /// <summary>
        /// Updates each access value only when it differs from what is stored, raising its own
        /// change event and logging code changes. Any AccessEnabled value other than true counts as
        /// disabled.
        /// </summary>
        public virtual void OnAccessInfo(ILBandAccess access) {
            if (accessEnabled != (access.AccessEnabled == true)) {
                accessEnabled = (access.AccessEnabled == true);
                FireEvent(accessEnabledChanged);
            }

            if (this.newFormatCode != access.NewFormatCode) {
                this.newFormatCode = access.NewFormatCode;
                Log("New newFormat code", "Code now '" + newFormatCode + "'", Logging.EventType.Run);
                FireEvent(newFormatCodeChanged);
            }

            if (this.serviceCode != access.ServiceCode) {
                this.serviceCode = access.ServiceCode;
                Log("New serviceCode code", "Code now '" + serviceCode + "'", Logging.EventType.Run);
                FireEvent(serviceCodeChanged);
            }

            // The list is replaced with a new copy, not changed in place, so references obtained
            // earlier from RTCMMessageTypes keep the old values.
            if (!this.rtcmMessageTypes.SequenceEqual(access.RTCMMessageTypes)) {
                this.rtcmMessageTypes = new List<int>(access.RTCMMessageTypes);
                FireEvent(rtcmMessageTypesChanged);
            }
        }

        /// <summary>
        /// Copies status into the stored fields and raises each change event only when its value
        /// actually changes; signal quality goes onto the current beam.
        /// </summary>
        public virtual void OnLBandStatus(ILBandStatus status) {
            if (frameSync != (status.FrameSynch == true)) {
                frameSync = (status.FrameSynch == true);
                FireEvent(frameSyncChanged);
            }

            if (signalLock != (status.SignalLock == true)) {
                signalLock = (status.SignalLock == true);
                FireEvent(signalLockChanged);
            }

            if (currentBeam != null) {
                // The 0.0001 tolerance avoids raising ChannelChanged for floating-point noise, so
                // a quality change from 80.0 to 80.00005 is ignored.
                if (Math.Abs(currentBeam.SNRatio - status.QualityPercent) > 0.0001) {
                    currentBeam.SNRatio = status.QualityPercent;
                    FireChannel(ActiveChannelIndex);
                }
            }

            if (geoGatingMode != status.GeoGatingMode) {
                geoGatingMode = status.GeoGatingMode;
                FireEvent(geoGatingModeChanged);
            }

            if (geoGatingStatus != status.GeoGatingStatus) {
                geoGatingStatus = status.GeoGatingStatus;
                FireEvent(geoGatingStatusChanged);
            }
        }

        /// <summary>
        /// Removing demodInfoMonitor and storing demod ends demodulator polling, since the request
        /// paths check lastDemodInfo.
        /// </summary>
        public virtual void OnDemodInfo(ILBandDemodInfo demod) {
            Timer.Current.Remove(demodInfoMonitor);
            moduleInfo.SerialNumber = demod.SerialNumber;
            moduleInfo.DecoderVersion = demod.DecoderVersion;
            moduleInfo.FirmwareVersion = demod.FirmwareVersion;
            moduleInfo.BootloaderVersion = demod.BootloaderVersion;
            lastDemodInfo = demod;
            FireEvent(hardwareInfoChanged);
        }

        /// <summary>
        /// Confirms the active beam from the device's report. A known channel sets currentBeam and
        /// clears requestBeam, which ends the beam change retries; an unknown one leaves no beam.
        /// Stations are cleared and reloaded when the beam is new or missing.
        /// </summary>
        public virtual void OnCurrentBeam(ILBandCurrentChannel _currentChannel) {
            if (DemoMode) {
                return;
            }

            if (_currentChannel == null) {
                return;
            }

            bool newChannel = false;
            if (TheBeams.BeamExists(_currentChannel.Channel)) {
                bool updateChannel = currentChannel == null;
                // The channel counts as new when none was known before or the reported channel
                // differs from the last one.
                newChannel = updateChannel || (currentChannel.Channel != _currentChannel.Channel);

                currentChannel = _currentChannel;
                currentBeam = TheBeams[currentChannel.Channel];
                if (requestBeam != null && currentBeam != null) {
                    Log("Acknowledged beam change", currentBeam.Name, Logging.EventType.Run);
                }
                // The acknowledgement is logged only when a change was requested, and clearing
                // requestBeam lets RequestBeamChange() remove its timer.
                requestBeam = null;
                // Only request station list for new beams
                if (newChannel && controllerIsActive) {
                    // After a beam change the station list is polled more often (after 10000, then
                    // every 5000), and ResetStationRequestTimer restores the slow schedule 10
                    // minutes later.
                    Timer.Current.Remove(requestStationListHandler);
                    Timer.Current.AddRepeat(10000, 5000, requestStationListHandler);
                    Timer.Current.AddWait((int)TimeSpan.FromMinutes(10).TotalMilliseconds, ResetStationRequestTimer);
                }
            }
            else {
                // A channel missing from TheBeams leaves no current beam, so current channel
                // polling continues and the stations are cleared.
                currentBeam = null;
                Log("Acknowleged beam change", "No beam", Logging.EventType.Default);
            }
            if (currentBeam != null) {
                Timer.Current.Remove(requestCurrentChannelHandler);
            }

            // Clearing before requesting means OnStationUpdate rebuilds the list from scratch for
            // the new beam.
            if ((currentBeam == null) || newChannel) { //Clear stations for new beam
                TheStations.Clear();
                RequestStationList();
            }

            FireChannel(TheBeams.IndexOf(currentBeam));
            FireActiveChannel();
        }

        /// <summary>
        /// Applies one beam report: beams without a name are ignored, and a disabled
        /// user-configurable beam is treated as a deletion. Other beams are added, or the existing
        /// entry is updated in place.
        /// </summary>
        public virtual void OnBeam(ILBandBeamInfo beamInfo) {
            if (this.DemoMode) {
                return;
            }

            string channelID = beamInfo.Index;
            string name = beamInfo.Name;
            byte regionID = beamInfo.RegionID;
            int frequency = beamInfo.Frequency;
            Int32 dataRate = beamInfo.DataRate;

            // Entries without a name are skipped entirely and never added, updated or deleted.
            if (!String.IsNullOrEmpty(name)) {
                Beam newBeam = new Beam(TheStations, channelID, name, regionID, frequency, dataRate);
                bool addChannel = true;
                // A disabled beam that the driver lists as user-configurable is never added; if it
                // exists locally it is removed and any pending delete for it is ended.
                if (!beamInfo.Enabled) {
                    List<string> userConfigurableBeams = new List<string>(driver.UserConfigurableBeams);
                    if (userConfigurableBeams.Contains(channelID)) {
                        if (TheBeams.BeamExists(channelID)) {
                            TheBeams.Delete(channelID);
                            Log("Deleted user beam", name, Logging.EventType.Run);
                            FireChannelDeleted(channelID);
                            if (channelToDelete != null && channelToDelete.ChannelID == channelID) {
                                Timer.Current.Remove(deleteChannelHandler);
                                channelToDelete = null;
                            }
                        }
                        addChannel = false;
                    }
                }

                if (addChannel) {
                    // When Add reports false, the beam with this ID is updated in place through
                    // LocalUpdateChannel, which also ends a matching pending update.
                    if (TheBeams.Add(newBeam)) {
                        newBeam.Enabled = beamInfo.Enabled;
                        Log("Added beam", newBeam.Name, Logging.EventType.Run);
                        FireChannel(TheBeams.IndexOf(newBeam));

                        if (channelToAdd != null && channelToAdd.ChannelID == channelID) {
                            Timer.Current.Remove(addChannelHandler);
                            channelToAdd = null;
                        }
                    }
                    else {
                        this.LocalUpdateChannel(newBeam);
                    }
                }
            }
        }

        /// <summary>
        /// Reconciles the whole beam list with a table from the device: local beams absent from the
        /// table are deleted, then each named entry is added, updated or, if disabled,
        /// user-configurable and present, removed.
        /// </summary>
        public virtual void OnBeamTable(ILBandBeamTable beamTable) {
            if (this.DemoMode) {
                return;
            }

            // If every entry's ID starts with "User", or the table is empty, it is ignored, so a
            // table without standard beams cannot delete all local beams.
            bool beamsMissing = true;
            foreach (BeamTableEntry beamInfo in beamTable.BeamTable) {
                if (!beamInfo.ChannelId.StartsWith("User")) {
                    beamsMissing = false;
                    break;
                }
            }
            if (beamsMissing) {
                return;
            }

            // Walks backwards so that deleting an entry does not shift the indexes still to be
            // visited.
            for (int index = this.TheBeams.Count - 1; index >= 0; index--) {
                if (!beamTable.BeamExists(this.TheBeams[index].ChannelID)) {
                    string channelID = this.TheBeams[index].ChannelID;
                    Log("Deleted user beam", this.TheBeams[index].Name, Logging.EventType.Run);
                    this.TheBeams.Delete(channelID);
                    FireChannelDeleted(channelID);
                    if (this.channelToDelete != null && this.channelToDelete.ChannelID == channelID) {
                        Timer.Current.Remove(this.deleteChannelHandler);
                        this.channelToDelete = null;
                    }
                }
            }

            foreach (BeamTableEntry beamInfo in beamTable.BeamTable) {
                if (!String.IsNullOrEmpty(beamInfo.Name)) {
                    Beam newBeam = new Beam(TheStations, beamInfo.ChannelId, beamInfo.Name, beamInfo.RegionId, beamInfo.Frequency, beamInfo.DataRate);

                    bool addChannel = true;
                    // Unlike OnBeam, a disabled user-configurable entry that is not yet in the
                    // list is still added, with Enabled set to false.
                    if (!beamInfo.Enabled) {
                        List<string> userConfigurableBeams = new List<string>(driver.UserConfigurableBeams);
                        if (userConfigurableBeams.Contains(beamInfo.ChannelId)) {
                            if (TheBeams.BeamExists(beamInfo.ChannelId)) {
                                addChannel = false;
                            }
                        }
                    }
                    if (addChannel) {
                        if (TheBeams.Add(newBeam)) {
                            newBeam.Enabled = beamInfo.Enabled;
                            Log("Added beam", beamInfo.Name, Logging.EventType.Run);
                            FireChannel(TheBeams.IndexOf(newBeam));

                            if (channelToAdd != null && channelToAdd.ChannelID == newBeam.ChannelID) {
                                Timer.Current.Remove(addChannelHandler);
                                channelToAdd = null;
                            }
                        }
                        else {
                            this.LocalUpdateChannel(newBeam);
                        }
                    }
                    else {
                        // Reached only for disabled, user-configurable beams already present, so
                        // this delete always targets an existing beam.
                        TheBeams.Delete(beamInfo.ChannelId);
                        Log("Deleted user beam", beamInfo.Name, Logging.EventType.Run);
                        FireChannelDeleted(beamInfo.ChannelId);
                        if (channelToDelete != null && channelToDelete.ChannelID == beamInfo.ChannelId) {
                            Timer.Current.Remove(deleteChannelHandler);
                            channelToDelete = null;
                        }
                    }
                }
            }
        }
        

        /// <summary>
        /// Rebuilds TheStations in the order the device lists them, reusing existing station
        /// objects and creating unknown ones from rtcmStations. It is ignored in demo mode, before
        /// initialisation or with no current beam.
        /// </summary>
        public virtual void OnStationUpdate(ILBandStationList stationList) {
            if (this.DemoMode) {
                return;
            }

            if (!this.IsInitialised || this.CurrentBeam == null) {
                return;
            }

            // Maps existing stations by StationID; entries still left after the loop are stations
            // the device no longer lists.
            Dictionary<int, IStationConfig> ids = new Dictionary<int, IStationConfig>();
            for (int ns = 0; ns < TheStations.Count; ns++) {
                ids[TheStations[ns].StationID] = TheStations[ns];
            }

            StationList newList = new StationList();
            bool stationAdditions = false;
            for (int ns = stationList.NmrStation, i = 0; i < ns; i++) {
                int ident = stationList.Ident(i);

                if (ids.ContainsKey(ident)) {
                    newList.Add(ids[ident]);
                    ids.Remove(ident);
                }
                else {
                    // Unknown IDs are created in the RTCM collection if needed, and the first
                    // match is used with its streams reset to the driver's stream IDs.
                    rtcmStations.EnsureStation(ident);
                    List<StdStation> stationConfigs = rtcmStations.Find(ident);
                    newList.Add(stationConfigs[0]);
                    Log("Added station", ident.ToString(), Logging.EventType.Run);
                    stationConfigs[0].ResetStreams(driver.StreamIDs);   // Need to add all stream keys to station when driver type is known
                    stationAdditions = true;
                }
            }
            TheStations.UpdateStations(newList);
            // Removals count as changes too. For example, local stations {5, 7} and a report of
            // [7, 9] give the list [7, 9] with 5 left over, so ChannelChanged is raised.
            stationAdditions = (ids.Count > 0) ? true : stationAdditions;

            if (stationAdditions) {
                FireChannel(ActiveChannelIndex);

                // After a change, an active controller restarts the station access request so
                // selections for the new set are fetched.
                if (controllerIsActive) {
                    Timer.Current.Remove(requestStationAccessHandler);
                    Timer.Current.AddRepeat(5000, requestStationAccessHandler);
                }
            }
        }

        /// <summary>
        /// Decides whether the local selection for the message's stream must flip. An explicit
        /// entry wins; otherwise the all-selected or none-selected flags decide, and with neither
        /// flag no change is made.
        /// </summary>
        private bool ShouldToggleStationSelection(ILBandStationAccess stationAccess, IStation station) {
            int stationCount = stationAccess.NmrStation;
            bool selected = station.SelectionForStream(stationAccess.StreamID);
            for (int i = 0; i < stationCount; i++) {
                if (stationAccess.Ident(i) == station.StationID) {
                    return stationAccess.Selected(i) != selected;
                }
            }
            // For example, a station not listed while AllStationsSelected is set is flipped only
            // if it is locally unselected.
            if (stationAccess.AllStationsSelected) {
                return !selected;
            }
            else if (stationAccess.NoStationsSelected) {
                return selected;
            }
            return false;
        }


        /// <summary>
        /// Brings local selections in line with the device's access report for one stream, then
        /// adds listed stations missing from TheStations. When active, it ends the access polling
        /// and drops satisfied station requests.
        /// </summary>
        public virtual void OnStationUpdate(ILBandStationAccess stationAccess) {
            if (this.DemoMode) {
                return;
            }

            if (!this.IsInitialised || this.CurrentBeam == null) {
                return;
            }

            int ns = TheStations.Count;
            for (int i = 0; i < ns; i++) {
                IStationConfig station = TheStations[i];
                if (ShouldToggleStationSelection(stationAccess, station)) {
                    bool selected = !station.SelectionForStream(stationAccess.StreamID);
                    station.SetSelectionForStream(stationAccess.StreamID, selected);
                    string word = (selected ? "Enabled" : "Disabled") + " station" + " (stream " + stationAccess.StreamID + ")";
                    Log(word, station.StationID.ToString(), Logging.EventType.Run);
                    FireStation(station.UID);
                }
            }

            // Second pass: stations the report lists but TheStations lacks are added only if
            // rtcmStations already has them, then given the reported selection.
            int number = stationAccess.NmrStation;
            for (int i = 0; i < number; i++) {
                int station_ident = stationAccess.Ident(i);
                int index = TheStations.GetIndex(station_ident);

                if (index < 0) {
                    bool selected = stationAccess.Selected(i);
                    StdStation station = null;

                    // Here Find is used without EnsureStation, so IDs unknown to the RTCM
                    // collection are skipped.
                    List<StdStation> newStations = rtcmStations.Find(station_ident);
                    if (newStations.Count > 0) {
                        station = newStations[0];
                        station.ResetStreams(driver.StreamIDs);   // Need to add all stream keys to station when driver type is known
                        if (TheStations.Add(station)) {
                            FireChannel(ActiveChannelIndex);
                        }
                    }

                    if (station != null) {
                        station.SetSelectionForStream(stationAccess.StreamID, selected);

                        string word = (selected ? " Enabled" : " Disabled") + " station" + " (stream " + stationAccess.StreamID + ")";
                        Log(word, station_ident.ToString(), Logging.EventType.Run);

                        int ident = station.StationID;
                        rtcmStations.EnsureStation(ident);
                        List<StdStation> stationConfigs = rtcmStations.Find(ident);
                        if (stationConfigs.Count > 0) {
                            FireStation(stationConfigs[0].UID);
                        }
                    }
                }
            }

            // Removing the access timer and purging requests ends the retry loop for every change
            // the device now confirms; unconfirmed requests stay queued.
            if (controllerIsActive) {
                Timer.Current.Remove(requestStationAccessHandler);
                PurgeStationRequests();
            }
        }

        /// <summary>
        /// Drops each pending request whose station, if present in TheStations, now has the
        /// requested selection on that stream; returns true if any were removed. Requests for
        /// stations not in TheStations are kept.
        /// </summary>
        private bool PurgeStationRequests() {
            if (this.stationRequests == null) {
                return false;
            }
            int lastCount = stationRequests.Count;
            for (int i = TheStations.Count, k = 0; k < i; k++) {
                int id = TheStations[k].StationID;
                int count = stationRequests.Count;
                // Walks backwards so RemoveAt does not skip the entry after a removed one.
                for (int j = count - 1; j >= 0; j--) {
                    StationRequest request = stationRequests[j];
                    bool selected = TheStations[k].SelectionForStream(request.StreamID);
                    if ((id == request.ID) && (selected == request.Selected)) {
                        stationRequests.RemoveAt(j);
                    }
                }
            }
            return lastCount != stationRequests.Count;
        }

        #endregion


        private void RequestBeams() {
            driver.RequestBeams();
        }


        #region Monitoring
        protected void Log(String message, Logging.EventType eventType) {
            Log(message, "", eventType);
        }

        /// <summary>
        /// Entries are recorded only while the controller is active and a logger is set, tagged
        /// with LogSource as their source.
        /// </summary>
        protected void Log(String message, String detail, Logging.EventType eventType) {
            if (this.controllerIsActive && this.eventLog != null) {
                Logging.EventReport entry = new Logging.EventReport(message, eventType, LogSource, detail);
                eventLog.Add(entry);
            }
        }
        #endregion

        /// <summary>
        /// Turning demo mode on takes effect only if the marker file exists, and otherwise the
        /// value stays false without notice; turning it off always works.
        /// </summary>
        public bool DemoMode {
            get {
                return demoMode;
            }
            set {
                if (value) {
                    if (File.Exists(demoModeSafetyCheck)) {
                        Log("LBand configuration", "Set to DEMO MODE", Logging.EventType.Run);
                        demoMode = true;
                    }
                }
                else {
                    demoMode = false;
                }
            }
        }
    }
}
