namespace Lorlerix.API.Tools.StatusMonitor {
    using System;
    using System.Diagnostics;
    using IXMETRA.IO;
	using IXMETRA;

	/// <summary>
	/// Monitors raw comms channel sending text back to controlling application.
    /// 'Raw' meaning we don't attempt to interpret or delimit the recieved data.
    /// The benefit of this is that it remains unaffected by errors in either
    /// the incoming data, or our processing.
	/// </summary>
	public class CommsMonitor: IStatusMonitorManagement, IDisposable { 

        /// <summary> Communications channel to monitor. </summary>
		private Device device;

        /// <summary> Device created by this instance, closed by the same. </summary>
        /// <seealso cref="Start(string,int)"/>
        private bool deviceOwned; // default false

        /// <summary> Forward the timing monitor's events. </summary>
        public event MonitorChangeHandler StatusChange {
            // The handler is attached to the inner monitor, so the sender it receives is that
            // TimedEventMonitor, not this CommsMonitor.
            add {
                timingMonitor.StatusChange += value;
            }
            remove {
                timingMonitor.StatusChange -= value;
            }
        }

        /// <summary> Forward the timing monitor's events. </summary>
        public event MonitorChangeHandler EnabledChange {
            add {
                timingMonitor.EnabledChange += value;
            }
            remove {
                timingMonitor.EnabledChange -= value;
            }
        }

        /// <summary> Our timing monitor. </summary>
        TimedEventMonitor timingMonitor = new TimedEventMonitor();

        /// <summary> Monitor raw serial communications. </summary>
		public CommsMonitor() {
            // This goes through the inner monitor, which is not started yet, so no EnabledChange
            // is raised.
            Enabled = true;
            StatusName = "Raw comms monitor";
        }
        
        #region IStatusMonitor Members
        
        /// <summary> Monitor name, displayed on some GUIs. </summary>
        public string StatusName {
            get {
                return timingMonitor.StatusName;
            }
            set {
                timingMonitor.StatusName = value;
            }
        }

		/// <summary> Concise action report of activity, to display on some GUIs. </summary>
		public virtual string StatusReport {
            get {
                return timingMonitor.StatusReport;
            }
        }
        
        /// <summary> Error level suitable for coloured statuses. </summary>
        public ErrorLevelMode ErrorLevel {
            get {
                return timingMonitor.ErrorLevel;
            }
        }

        /// <summary> Thresholds suitable for coloured statuses. </summary>
        public Thresholds Thresholds {
            get {
                return timingMonitor.Thresholds;
            }
            set {
                timingMonitor.Thresholds = value;
            }
        }

        /// <summary> Turned on/off as required. On by default. </summary>
        public bool Enabled {
            get {
                return timingMonitor.Enabled;
            }
            set {
                timingMonitor.Enabled = value;
            }
        }

        /// <summary> Start the monitor on a socket connection to the specified
        /// host and port. The socket is closed by this monitor. </summary>
        /// <param name="host"> Host name / address. </param>
        /// <param name="port"> Port number. </param>
        public virtual void Start(string host, int port) {
            // Marks the socket as ours so Dispose(true) closes it. Devices passed to Start(Device)
            // are left open.
            deviceOwned = true;
            Start(new CheckedClientSocketDevice(host, port));
        }

        /// <summary> Start the monitor on the specified device.
        /// The caller owns the specified device and will need to close it. </summary>
        /// <param name="device"> Device to use. </param>
        public virtual void Start(Device device) {
            if (this.device != null) {
                throw new InvalidOperationException("Monitor '" + StatusName + "' already started");
            }
            this.device = device;
            // The bytes handler is hooked before the timer starts. Any input from here on resets
            // the elapsed count.
            device.OnBytes += OnBytesIn;
            timingMonitor.Start();
        }

        /// <summary> Called by a monitor's Stop(). </summary>
		public virtual void Stop() {
            // The timer is stopped first, then Dispose detaches the handler and clears the device.
            // That clearing lets Start(Device) be called again.
            timingMonitor.Stop();
            Dispose(true);
            GC.SuppressFinalize(this);
		}
		#endregion		        

        /// <summary> Access to the device we are monitoring. </summary>
        public Device Device {
            get {
                return device;
            }
        }

        /// <summary> Ensure device stays open as required. </summary>
        public virtual void Cycle() {
            if (device != null) {
                device.Cycle();
            }
        }

		/// <summary> Called each time bytes are received. </summary>
		protected virtual void OnBytesIn(Bytes bytesIn) {
			// Any bytes at all count as input, even malformed ones.
			NewInputArrived();
		}

        /// <summary> Note that some input has arrived passing it on to the 
        /// timing monitor. </summary>
        protected void NewInputArrived() {
            timingMonitor.NewInputArrived();
        }

        #region IDisposable Members

        /// <summary>
        /// Explicit disposal is the same as Stop.
        /// </summary>
        void System.IDisposable.Dispose() {
			Stop();
		}

        /// <summary> Suitable for implementing a finalizer in derived classes.
        /// Be sure to call base.Dispose(disposing). </summary>
        /// <param name="disposing"> Suitable for writing finalizers, true means
        /// called from another Dispose() method, false means called from the
        /// finalizer. </param>
        public virtual void Dispose(bool disposing) {
            // On the finalizer path (false) the device is not touched.
            if (disposing) {
                if (device != null) {
                    device.OnBytes -= OnBytesIn;
                    if (deviceOwned) {
                        device.Close();
                    }
                }
                // Cleared even when the device was not owned, so the monitor no longer refers to a
                // caller's device.
                device = null;
                deviceOwned = false;
            }
        }

        #endregion

        #region diagnostics
        /// <summary>
        /// Calls to this method are removed from the build unless STATUS_DEBUG is defined.
        /// </summary>
        [Conditional("STATUS_DEBUG")]
        void DumpBytes(Bytes input) {
            string prompt = StatusName + ": " + input.DirectString();
        }

        #endregion
    }
}
