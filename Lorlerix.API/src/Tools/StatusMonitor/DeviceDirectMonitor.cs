namespace Lorlerix.API.Tools.StatusMonitor {
    using System.Diagnostics;
    using Lorlerix.API.Device;

	/// <summary>
	/// Status response x minutes after a last-known good *FromDevice* event.
    /// </summary>
    /// <seealso cref="TimedEventMonitor"/>
	public class DeviceDirectMonitor: TimedEventMonitor {

        /// <summary> Default null. </summary>
        IDeviceDirect device;

		/// <summary> Monitors the device's messages. </summary>
		public DeviceDirectMonitor() {
			StatusName = "DeviceDirect monitor";
		}
		
        /// <summary> Monitors the device's messages. </summary>
		/// <param name="device"> Device to monitor. </param>
        public DeviceDirectMonitor(IDeviceDirect device): this() {
			this.Device = device;
		}
		
        /// <summary> Called by a monitor's Stop(). </summary>
        public override void Stop() {
            base.Stop();
            // Clearing the device unsubscribes the handler after the timer has stopped.
            this.Device = null;
		}
        
        /// <summary> Gets or sets the current device. </summary>
		public IDeviceDirect Device {
            get {
                return device;
            }
            set {
                // The old device is unsubscribed before the swap. Setting the same device again
                // still leaves one subscription.
                if (device != null) {
                    device.MessageReceived -= OnMessageReceived;
                }
                device = value;
                if (device != null) {
                    device.MessageReceived += OnMessageReceived;
                }
            }
        }
        
        void OnMessageReceived(IMessage message) {
            if (message != null) {
                // A null message does not count as input.
                NewInputArrived();
            }
        }

        #region diagnostics
        [Conditional("STATUS_DEBUG")]
        void DumpMessage(IMessage input) {
            string prompt = StatusName + ": " + input.Content.DirectString();
        }

        #endregion
    }
}
