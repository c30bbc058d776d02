namespace Lorlerix.API.CorrectionDevice {
	using Lorlerix.API.Device;
	using Lorlerix.API.Tools.StatusMonitor;


    /// <summary>
    /// A status monitor for a remote <see cref="IDemodulator">l-band</see>.
    /// </summary>
	public class RemoteLBandStatusMonitor : RemoteCorrectionDeviceStatusMonitor {
		private IDemodulator lband;


        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="threadID">The ID of the cycle thread.</param>
		public RemoteLBandStatusMonitor(int threadID) {
			// The primary monitor from the base constructor already exists at this point.
			DataMonitor.IgnoreMatch(new int[] { 59 });

			SecondaryDataMonitor = new RTCMMonitor();
			SecondaryDataMonitor.StatusName = "Data2 Port";
			SecondaryDataMonitor.Thresholds.Update(60, 90, 300);
			SecondaryDataMonitor.IgnoreMatch(new int[] { 59 });
			AddMonitor(SecondaryDataMonitor);

			FrameSyncMonitor = new BooleanStatusMonitor();
			FrameSyncMonitor.StatusName = "Frame sync";
			AddMonitor(FrameSyncMonitor);

			SignalLockMonitor = new BooleanStatusMonitor();
			SignalLockMonitor.StatusName = "Signal lock";
			AddMonitor(SignalLockMonitor);

			AccessEnabledMonitor = new BooleanStatusMonitor();
			AccessEnabledMonitor.StatusName = "Access enabled";
			AddMonitor(AccessEnabledMonitor);
		}


		/// <summary>
		/// The secondary data monitor.
		/// </summary>
		public RTCMMonitor SecondaryDataMonitor { get; private set; }

		/// <summary>
		/// The frame sync monitor.
		/// </summary>
		public BooleanStatusMonitor FrameSyncMonitor { get; private set; }

		/// <summary>
		/// The signal lock monitor.
		/// </summary>
		public BooleanStatusMonitor SignalLockMonitor { get; private set; }

		/// <summary>
		/// The access enabled monitor.
		/// </summary>
		public BooleanStatusMonitor AccessEnabledMonitor { get; private set; }


		/// <summary>
		/// Start all monitor objects.
		/// </summary>
		/// <param name="lband">The l-band device.</param>
		/// <param name="connections">The connections object.</param>
		public void StartAll(IDemodulator lband, IConnectivity connections) {
			// Stored first so the change handlers and Stop can reach the device.
			this.lband = lband;

			// Runs the remote base setup: data, config port and remote link monitors.
			base.StartAll(lband, connections);

			SecondaryDataMonitor.Start(connections.Host, connections.SecondaryDataPort);

			// Each monitor is seeded with the current value before the event subscription picks up
			// changes.
			FrameSyncMonitor.Start(lband.FrameSync);
			AccessEnabledMonitor.Start(lband.AccessEnabled);
			SignalLockMonitor.Start(lband.SignalLock);

			lband.AccessEnabledChanged += AccessEnabledChanged;
			lband.SignalLockChanged += SignalLockChanged;
			lband.FrameSyncChanged += FrameSyncChanged;
		}

		/// <summary>
		/// Clean up as we stop.
		/// </summary>
		public override void Stop() {
			if (lband != null) {
				lband.AccessEnabledChanged -= AccessEnabledChanged;
				lband.SignalLockChanged -= SignalLockChanged;
				lband.FrameSyncChanged -= FrameSyncChanged;
			}

			// Cleared after unsubscribing, so a second Stop skips the unsubscribe. The monitor
			// Stop calls that follow still need non-null monitors, though.
			lband = null;

			SecondaryDataMonitor.Stop();
			SecondaryDataMonitor = null;

			FrameSyncMonitor.Stop();
			FrameSyncMonitor = null;

			SignalLockMonitor.Stop();
			SignalLockMonitor = null;

			AccessEnabledMonitor.Stop();
			AccessEnabledMonitor = null;

			base.Stop();
		}


		/// <summary>
		/// Cycle the object.
		/// </summary>
		public override void Cycle() {
			// The boolean monitors are event driven and need no cycling.
			base.Cycle();

			SecondaryDataMonitor.Cycle();
		}


		private void FrameSyncChanged() {
			FrameSyncMonitor.MonitoredValue = lband.FrameSync;
		}

		private void SignalLockChanged() {
			SignalLockMonitor.MonitoredValue = lband.SignalLock;
		}

		private void AccessEnabledChanged() {
			AccessEnabledMonitor.MonitoredValue = lband.AccessEnabled;
		}
	}
}
