namespace Lorlerix.API.CorrectionDevice {
	using Lorlerix.API.Device;
	using Lorlerix.API.Tools.StatusMonitor;


    /// <summary>
    /// A status monitor for a remote <see cref="ICorrectionDevice">correction device</see>.
    /// </summary>
	public class RemoteCorrectionDeviceStatusMonitor : CorrectionDeviceStatusMonitorBase {
        /// <summary>
        /// Default constructor.
        /// </summary>
		public RemoteCorrectionDeviceStatusMonitor(){

			// Here the config port is watched as a network port, unlike the local monitor that
			// reads the device directly.
			ControlMonitor = new NMEAMonitor();
			ControlMonitor.StatusName = "Config Port";
			ControlMonitor.Thresholds.Update(30, 30, 300);
			AddMonitor(ControlMonitor);

			RemoteLinkMonitor = new WatchDogStatusMonitor();
			RemoteLinkMonitor.StatusName = "Remote Link";
			RemoteLinkMonitor.Thresholds.Update(30, 30, 300);
			// Enabled from construction, so the link status is reported even before a watchdog is
			// assigned.
			RemoteLinkMonitor.Enabled = true;
			AddMonitor(RemoteLinkMonitor);
		}


		/// <summary>
		/// Clean up as we stop.
		/// </summary>
		public override void Stop() {
			ControlMonitor = null;
			RemoteLinkMonitor = null;

			base.Stop();
		}


		/// <summary>
		/// The control monitor.
		/// </summary>
		public NMEAMonitor ControlMonitor { get; private set; }

		/// <summary>
		/// The remote link monitor.
		/// </summary>
		public WatchDogStatusMonitor RemoteLinkMonitor { get; private set; }


		/// <summary>
		/// Start all monitor objects.
		/// </summary>
		/// <param name="device">The correction device.</param>
		/// <param name="connections">The connections object.</param>
		public override void StartAll(ICorrectionDevice device, IConnectivity connections) {
			base.StartAll(device, connections);

			ControlMonitor.Start(connections.Host, connections.ConfigPort);
			// The watchdog comes from the device and must be set before Start.
			RemoteLinkMonitor.WatchDog = device.WatchDog;
			RemoteLinkMonitor.Start();
		}


		/// <summary>
		/// Cycle the object.
		/// </summary>
		public override void Cycle() {
			base.Cycle();

			ControlMonitor.Cycle();
		}
	}
}
