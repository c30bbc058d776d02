namespace Lorlerix.API.Tools.StatusMonitor {
	using System;
	using IXMETRA;

	/// <summary>
	/// Status response x minutes after a last-known good event occurred.
	/// </summary>
	public class TimedEventMonitor: IStatusMonitorManagement {
		/// <summary>
		/// Subscribers receive this monitor as the sender. Nothing is raised before Start or after
		/// Stop; see FireEvent.
		/// </summary>
		public event MonitorChangeHandler StatusChange;
		public event MonitorChangeHandler EnabledChange;

		/// <summary> Timer driving the checks, null until started. </summary>
		IXMETRA.Timer timer;

		/// <summary> Default: 1 second. </summary>
		TimeSpan checkingInterval = TimeSpan.FromSeconds(1);
		/// <summary> Default: 0 </summary>
		TimeSpan sinceLastInput = TimeSpan.Zero;
		/// <summary> Default: true </summary>
		bool waitingForFirstInput = true;
		/// <summary> Default: Error, until first input arrived. </summary>
		ErrorLevelMode errorLevel = ErrorLevelMode.Error;
		/// <summary> Default: true </summary>
		bool enabled = true;

		/// <summary> Default: 30,60,120 ie warn at 30sec since report, error at 60 sec, bury at 120sec; </summary>
		Thresholds thresholds = new Thresholds(30.0, 60.0, 120.0);

		
		/// <summary> Monitors the time since the last input, once started
		/// via a Start(IXMETRA.Timer) call. </summary>
		public TimedEventMonitor() {
			// The timer is still null here, so FireEvent drops this EnabledChange. Construction
			// never raises an event.
			Enabled = true;
			StatusName = "Timed monitor";
			timer = null;
		}
		/// <summary> Called by a monitor's Stop(). </summary>
		public virtual void Stop() {
			if (timer != null) { 
				timer.Remove(UpdateElapsedTime);
				timer = null;
			}
		}

		#region IStatusMonitor Members

		/// <summary> Monitor name, displayed on some GUIs. </summary>
		public string StatusName {
			get; set;
		}
		/// <summary> Concise action report of activity, to display on some GUIs. </summary>
		public string StatusReport {
			get {
				if (timer != null) {
				    string mark = "";
					switch (errorLevel) {
						case ErrorLevelMode.Error: 
                            // Beyond 300 s in Error the report shows fixed text instead of an
                            // ever-growing count.
                            if (sinceLastInput.TotalSeconds > 300) {
                                return "> 300s";
                            }
                            return sinceLastInput.TotalSeconds.ToString("0.0") + "s" + mark;
						case ErrorLevelMode.Unknown: 
							return "> " + sinceLastInput.TotalSeconds.ToString("0.0") + "s"  + mark;
						case ErrorLevelMode.Good:
						case ErrorLevelMode.Warning: 
							return sinceLastInput.TotalSeconds.ToString("0.0") + "s"   + mark;
						case ErrorLevelMode.Disabled:
							return "n/a"  + mark;
						default:
							return "???" + mark;
					}	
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
		
		/// <summary> Thresholds suitable for coloured statuses. </summary>
		public Thresholds Thresholds {
			get {
				return thresholds;
			}
			set {
				thresholds = value;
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

		/// <summary> Called when monitor is inserted into a GUI. </summary>
		public void Start() {
			Start(Timer.Current, checkingInterval);
		}
		/// <summary> Start the monitor with the specified timer. </summary>
		/// <param name="timer"> Timer to use for checks. </param>
		public void Start(IXMETRA.Timer timer) {
			Start(timer, checkingInterval);
		}
		/// <summary> Start the monitor with the specified timer and interval. </summary>
		/// <param name="timer"> Timer to use for checks. </param>
		/// <param name="interval"> Checking interval. </param>
		public void Start(IXMETRA.Timer timer, TimeSpan interval) {
			// A second Start without a Stop in between throws. Stop nulls the timer, so a restart
			// is allowed.
			if (this.timer != null) {
				throw new InvalidOperationException("Monitor '" + StatusName + "' already started");
			}
			this.timer = timer;
			this.checkingInterval = interval;
			// Restarting resets the elapsed count but not waitingForFirstInput. A restarted
			// monitor that has already seen input starts in Good, not Error.
			sinceLastInput = TimeSpan.Zero;
			
			// Elapsed time is counted in ticks, so its resolution is the interval. With 1 s ticks
			// and the default thresholds, the 31st tick (31 s > 30) gives Warning and the 61st
			// gives Error.
			timer.FireEvery(checkingInterval, UpdateElapsedTime);
		}

		#endregion
		#region "Without messages"

		/// <summary> Called by the target class in response to a new observation,
		/// for which a last-known-good timing is logged (the current time) 
		/// and any checking continues from there onward. </summary>
		public void NewInputArrived() {
			waitingForFirstInput = false;
			sinceLastInput = TimeSpan.Zero;
			CheckInput();
		}
		#endregion

		#region event handling

		/// <summary> Called each interval, reflects the current time. </summary>
		private void UpdateElapsedTime(object sender, EventArgs args) {
			// This adds one interval per tick, not wall-clock time. A late or skipped tick still
			// counts as exactly one interval.
			sinceLastInput += checkingInterval;
			CheckInput();
		}

		/// <summary> Called when we switch from one state to another.
		/// Good->Warning, for example. </summary>
		private void NewState(ErrorLevelMode newMode) {
			// StatusChange fires only on an actual level change, not on every check.
			if (errorLevel != newMode) {
				errorLevel = newMode;
				FireEvent(StatusChange);
			}
		}

		/// <summary> Updates the state from the time since the last input. </summary>
		private void CheckInput() {
			double elapsed = sinceLastInput.TotalSeconds;
			// Track the time elapsed since the last input arrived, and
			// update our state when thresholds are crossed.
			
			if (waitingForFirstInput || (elapsed > thresholds.Error)) {
				NewState(ErrorLevelMode.Error);
				return;
			} 
			if (elapsed > thresholds.Warning) {
				NewState(ErrorLevelMode.Warning);
				return;
			}
			NewState(ErrorLevelMode.Good);
		}
		#endregion

		#region event publication
		private void FireEvent(MonitorChangeHandler eventToFire) {
			// Events are raised only while started. Level changes still happen silently while
			// stopped.
			if (timer != null) { 
				if (eventToFire != null) {
					eventToFire(this);
				}
			}
		}
		#endregion
	}
}
