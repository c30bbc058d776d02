namespace Lorlerix.API.Tools.StatusMonitor {
	using System;
    using Lorlerix.API;
    using IXMETRA;

	/// <summary>
	/// Monitors a component's watchdog.
	/// </summary>
	public class WatchDogStatusMonitor: IStatusMonitorManagement {
		#region IStatusMonitor Members

		/// <summary> Monitor name, displayed on some GUIs. </summary>
		public string StatusName { get; set; }
		/// <summary> Concise action report of activity, to display on some GUIs. </summary>
		public string StatusReport {
			get {
				if (started) {
                    return monitor.WatchStatus;
                }
				return "Not started";
			}
		}
		/// <summary> Error level suitable for coloured statuses. </summary>
		public ErrorLevelMode ErrorLevel {
			get {
				return errorLevel;
			}
		}

        /// <summary> Turned on/off as required. On by default. </summary>
        public bool Enabled {
            get {
                return enabled;
            }
            set {
                bool changed = enabled != value;
                enabled = value;
                if (changed) FireEvent(EnabledChange);
            }
        }

		#endregion	

		/// <summary> Monitors without a watchdog set. </summary>
		public WatchDogStatusMonitor(): this(null) {}

        /// <summary>
        /// Error until the watchdog monitor reports OK.
        /// </summary>
        ErrorLevelMode errorLevel = ErrorLevelMode.Error; // until valid watchdog found

        /// <summary> Default: 30,30,300. </summary>
        Thresholds thresholds = new Thresholds(30.0, 30.0, 300.0);

        /// <summary> Monitor handling status updates and giving us our error level. </summary>
        WatchDogMonitor monitor = new WatchDogMonitor();

        bool enabled = true;

		/// <summary> Monitors a watch dog. </summary>
		/// <param name="watchDog"> Where to find the watchdog
		/// usually comp.Watchdog from within a running component, may be null. </param>
        public WatchDogStatusMonitor(IWatchDog watchDog) {
			monitor.IsOKChanged += OKChanged;
			StatusName = "WatchDog monitor";
			WatchDog = watchDog;
		    // started is still false here, so this raises no EnabledChange.
		    Enabled = true;
		}

		/// <summary> Called when monitor is inserted into a GUI. </summary>
		public void Start() {
            Start(Timer.Current, TimeSpan.FromSeconds(1.0));
		}

        /// <summary> Start the monitor with the specified timer. </summary>
        /// <param name="timer"> Timer to use for checks. </param>
        public void Start(IXMETRA.Timer timer) {
            // The check interval defaults to the watchdog timeout. With the default 300 s Error
            // threshold, that means one check every 300 s.
            Start(timer, monitor.TimeOut);
        }

        bool started;

        /// <summary> Start the monitor with the specified timer and interval. </summary>
        /// <param name="timer"> Timer to use for checks. </param>
        /// <param name="interval"> Checking interval, passed to the watchdog monitor. </param>
        public void Start(IXMETRA.Timer timer, TimeSpan interval) {
            // We use the monitor to hook up with it
            started = true;
            // The interval is passed as whole milliseconds, so a fraction of a millisecond is
            // dropped; 1.5 s becomes 1500.
            monitor.Init(timer, (int)interval.TotalMilliseconds);
		}

		/// <summary> Called by a monitor's Stop(). </summary>
		public void Stop() {
			// started stays true after Stop, so later level or Enabled changes are still raised.
			monitor.Stop();
		}
		
		void OKChanged(object sender, EventArgs args) {
			// The watchdog yields only Good or Error; Warning is never reported.
			NewState(monitor.IsOK? ErrorLevelMode.Good: ErrorLevelMode.Error);
		}

		void NewState(ErrorLevelMode newMode) {
			if (errorLevel != newMode) {
				errorLevel = newMode;
				FireEvent(StatusChange);
			}
		}

        /// <summary> Watchdog being monitored, default null. </summary>
        public IWatchDog WatchDog {
            get {
                return monitor.WatchDog;
            }
            set {
                monitor.WatchDog = value;
            }
        }

		/// <summary> Thresholds suitable for coloured statuses. </summary>
		public Thresholds Thresholds {
			get {
				return thresholds;
			}
			set {
				thresholds = value;
                // Only the Error threshold is used, as the watchdog timeout. The default 30,30,300
                // gives a 300 s timeout.
                monitor.TimeOut = TimeSpan.FromSeconds(thresholds.Error);
            }
		}

		#region event firing
        public event MonitorChangeHandler StatusChange;
        public event MonitorChangeHandler EnabledChange;

        private void FireEvent(MonitorChangeHandler eventToFire) {
            // Nothing is raised before the first Start call.
            if (started) {
                if (eventToFire != null) {
                    eventToFire(this);
                }
            }
        }
        #endregion
	}
}
