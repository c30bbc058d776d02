/*
 * Builds the status monitors for an l-band demodulator on top of the correction device set. It
 * adds a second RTCM data port monitor and three boolean monitors for the demodulator's frame
 * sync, signal lock and access enabled flags. StartAll passes the device to the base monitors,
 * seeds each boolean monitor with the current flag and subscribes to change events, whose handlers
 * copy the new flag in. Stop unsubscribes, then stops and releases the added monitors before the
 * base cleanup runs.
 */
namespace Lorlerix.API.CorrectionDevice {
	using Lorlerix.API.Device;
	using Lorlerix.API.Tools.StatusMonitor;


    /// <summary>
    /// A status monitor for a <see cref="CorrectionDeviceStatusMonitor">l-band</see>.
    /// </summary>
	public class LBandStatusMonitor : CorrectionDeviceStatusMonitor {
		/// <summary>
		/// Kept by StartAll so the change handlers can read flags and Stop can unsubscribe; null
		/// until StartAll runs.
		/// </summary>
		private IDemodulator lband;


        /// <summary>
        /// Default constructor.
        /// </summary>
		public LBandStatusMonitor() {
			// Both RTCM monitors get the same ignore list containing 59.
			DataMonitor.IgnoreMatch(new int[] { 59 });

			SecondaryDataMonitor = new RTCMMonitor();
			SecondaryDataMonitor.StatusName = "Data2 Port";
			SecondaryDataMonitor.Thresholds.Update(60, 90, 300);
			SecondaryDataMonitor.IgnoreMatch(new int[] { 59 });
			AddMonitor(SecondaryDataMonitor);

			FrameSyncMonitor = new BooleanStatusMonitor();
			FrameSyncMonitor.ErrorValue = true;
			FrameSyncMonitor.StatusName = "Frame sync";
			AddMonitor(FrameSyncMonitor);

			SignalLockMonitor = new BooleanStatusMonitor();
			SignalLockMonitor.ErrorValue = true;
			SignalLockMonitor.StatusName = "Signal lock";
			AddMonitor(SignalLockMonitor);

			AccessEnabledMonitor = new BooleanStatusMonitor();
			AccessEnabledMonitor.ErrorValue = true;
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
		public virtual void StartAll(IDemodulator lband, IConnectivity connections) {
			// Set before subscribing, because the handlers read it as soon as an event fires.
			this.lband = lband;

			base.StartAll(lband, connections);

			SecondaryDataMonitor.Start(connections.Host, connections.SecondaryDataPort);

			// Seeding with the current values gives each monitor a value even if no change event
			// ever fires.
			AccessEnabledMonitor.Start(lband.AccessEnabled);
			SignalLockMonitor.Start(lband.SignalLock);
			FrameSyncMonitor.Start(lband.FrameSync);

			lband.AccessEnabledChanged += AccessEnabledChanged;
			lband.SignalLockChanged += SignalLockChanged;
			lband.FrameSyncChanged += FrameSyncChanged;
		}

		/// <summary>
		/// Clean up as we stop.
		/// </summary>
		public override void Stop() {
			// The guard lets Stop run even when StartAll was never called.
			if (lband != null) {
				lband.AccessEnabledChanged -= AccessEnabledChanged;
				lband.SignalLockChanged -= SignalLockChanged;
				lband.FrameSyncChanged -= FrameSyncChanged;
			}

			// The added monitors are released here, before base.Stop clears the control and data
			// monitors.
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
			// The base cycles the primary data monitor first, then the secondary one follows.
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
