namespace Lorlerix.API.CorrectionDevice {
	using Lorlerix.API.Device;
	using Lorlerix.API.Tools.StatusMonitor;


    /// <summary>
    /// The base of a status monitor for a <see cref="ICorrectionDevice">correction device</see> class.
    /// </summary>
	public abstract class CorrectionDeviceStatusMonitorBase : StatusMonitorSet {
        /// <summary>
        /// Default constructor.
        /// </summary>
		public CorrectionDeviceStatusMonitorBase() {
			// The primary data port monitor is shared by every correction device monitor.
			// Subclasses adjust it after this constructor has run.
			DataMonitor = new RTCMMonitor();
			DataMonitor.StatusName = "Data1 Port";
			DataMonitor.Thresholds.Update(60, 90, 300);
			AddMonitor(DataMonitor);
		}


		/// <summary>
		/// Clean up as we stop.
		/// </summary>
		public override void Stop() {
			// Cleared before base.Stop. Cycle must not be called after Stop, or it throws on the
			// null monitor.
			DataMonitor = null;

			base.Stop();
		}


		/// <summary>
		/// The data monitor.
		/// </summary>
		public RTCMMonitor DataMonitor { get; private set; }


		/// <summary>
		/// Start all monitor objects.
		/// </summary>
		/// <param name="device">The correction device.</param>
		/// <param name="connections">The connections object.</param>
		public virtual void StartAll(ICorrectionDevice device, IConnectivity connections) {
			// connections must supply Host and PrimaryDataPort. A null connections throws here.
			DataMonitor.Start(connections.Host, connections.PrimaryDataPort);
		}


		/// <summary>
		/// Cycle the object.
		/// </summary>
		public virtual void Cycle() {
			DataMonitor.Cycle();
		}
	}
}
