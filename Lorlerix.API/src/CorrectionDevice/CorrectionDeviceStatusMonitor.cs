namespace Lorlerix.API.CorrectionDevice {
	using Lorlerix.API.Device;
	using Lorlerix.API.Tools.StatusMonitor;


    /// <summary>
    /// A status monitor for a <see cref="ICorrectionDevice">correction device</see>.
    /// </summary>
	public class CorrectionDeviceStatusMonitor : CorrectionDeviceStatusMonitorBase {
        /// <summary>
        /// Default constructor.
        /// </summary>
		public CorrectionDeviceStatusMonitor() {
			ControlMonitor = new DeviceDirectMonitor();
			ControlMonitor.StatusName = "Config Port";
			// The control monitor gets its own threshold values, which are lower than the data
			// port's 60, 90, 300.
			ControlMonitor.Thresholds.Update(30, 30, 300);
			AddMonitor(ControlMonitor);
		}


		/// <summary>
		/// The control monitor.
		/// </summary>
		public DeviceDirectMonitor ControlMonitor { get; private set; }


		/// <summary>
		/// Start all monitor objects.
		/// </summary>
		/// <param name="device">The correction device.</param>
		/// <param name="connections">The connections object.</param>
		public override void StartAll(ICorrectionDevice device, IConnectivity connections) {
			base.StartAll(device, connections);

			// The device must be set before Start, which runs after the base has started the data
			// monitor.
			ControlMonitor.Device = device;
			ControlMonitor.Start();
		}

		/// <summary>
		/// Clean up as we stop.
		/// </summary>
		public override void Stop() {
			// The base Stop runs last, after the reference is cleared. ControlMonitor must not be
			// used after this.
			ControlMonitor = null;

			base.Stop();
		}
	}
}
