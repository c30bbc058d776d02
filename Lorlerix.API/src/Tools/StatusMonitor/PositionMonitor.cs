namespace Lorlerix.API.Tools.StatusMonitor {
    using Lorlerix.API;
    using IXMETRA;

	/// <summary>
	/// Status response x minutes after a last-known good event occurred.
    /// Specialisation for IPosition events.
	/// </summary>
	public class PositionMonitor: TimedEventMonitor {
        /// <summary> Observation monitored otherwise null.
        /// You probably want to call Start() afterwards. </summary>
        public PositionMonitor(): this(null) {
        }

        /// <summary> Observation monitored otherwise null.
        /// You probably want to call Start() afterwards.</summary>
        /// <param name="observation"> Any observer object. </param>
        public PositionMonitor(IObservation observation) {
            StatusName = "Position monitor";
            this.Observation = observation;
        }

        /// <summary> Observation listened to, default null. </summary>
        IObservation observation;

        /// <summary> Observation to listen to for event. </summary>
        public IObservation Observation {
            get {
                return observation;
            }
            set {
                if (observation != null) {
                    observation.PositionReceived -= PositionReceived;
                }
                observation = value;
                if (observation != null) {
                    observation.PositionReceived += PositionReceived;
                }
            }
        }

        /// <summary> Override to dump our observer reference(s) before stopping. </summary>
        public override void Stop() {
            // The observation is released before the timer stops, the reverse of
            // DeviceDirectMonitor's order.
            Observation = null;
            base.Stop();
        }

        /// <summary>
        /// The position itself is ignored. Any report counts as input.
        /// </summary>
        void PositionReceived(IPosition position) {
            NewInputArrived();
        }
    }
}
