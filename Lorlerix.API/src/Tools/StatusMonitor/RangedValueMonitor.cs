/*
 * Tracks a double against warning and error thresholds and reports Good, Warning or Error. Setting
 * MonitoredValue stores the value, runs the chosen level calculator and raises StatusChange when
 * the level differs from before. Every event goes through FireEvent, which stays silent until
 * Start has run and again after Stop. HighErrorLowGood picks the calculator.
 */
using Lorlerix.API.Logging;

namespace Lorlerix.API.Tools.StatusMonitor
{
    public class RangedValueMonitor : IStatusMonitorManagement
    {
        /// <summary>
        /// Maps a value to a level; holds either ErrorIsHigh or ErrorIsLow.
        /// </summary>
        private delegate ErrorLevelMode LevelCalculator(double newValue);

        #region Fields
        private double monitoredValue = 0.0;
        private bool enabled = true;
        /// <summary>
        /// Starts at Error, so the first Start with a value rated Good or Warning counts as a
        /// change and raises StatusChange.
        /// </summary>
        private ErrorLevelMode errorLevel = ErrorLevelMode.Error;
        private LevelCalculator calculator;
        private bool started = false;
        #endregion

        #region Constructors
        public RangedValueMonitor()
            : base()
        {
            Enabled = true;
            StatusName = "Ranged value monitor";
            // The calculators read Thresholds on each call, so a Thresholds set later takes effect
            // on the next MonitoredValue assignment.
            this.Thresholds = new Lorlerix.API.Thresholds(30.0, 60.0, 120.0);
            this.calculator = ErrorIsHigh;
        }
        #endregion

        #region IStatusMonitorManagement Members
        /// <summary>
        /// <para>Occurs when the ErrorLevel or StatusReport changes.</para>
        /// </summary>
        public event MonitorChangeHandler StatusChange;

        /// <summary>
        /// <para>Occurs when the Enabled state of the StatusMonitor changes.</para>
        /// </summary>
        public event MonitorChangeHandler EnabledChange;

        /// <summary>
        /// <para>Gets or sets the name of the StatusMonitor.</para>
        /// </summary>
        public string StatusName
        {
            get; set;
        }


        /// <summary>
        /// <para>The error level for the item being monitored.</para>
        /// </summary>
        public ErrorLevelMode ErrorLevel
        {
            get
            {
                return errorLevel;
            }
        }

        /// <summary>
        /// <para>Returns a status report for the item being monitored.</para>
        /// </summary>
        public string StatusReport
        {
            get
            {
                if (started)
                {
                    return monitoredValue.ToString();
                }
                else
                {
                    return "Not started";
                }
            }
        }

        #endregion

        #region Methods
        public void Start(double initialValue)
        {
            // started must be true before MonitoredValue is set so that a level change caused by
            // the initial value reaches StatusChange.
            started = true;
            MonitoredValue = initialValue;
        }

        public void Stop()
        {
            // Enabled is cleared while started is still true, so EnabledChange fires if the
            // monitor was enabled; Start does not set Enabled back.
            Enabled = false;
            this.started = false;
        }

        #endregion

        #region Properties
        /// <summary>
        /// <para>Enabled or disable the StatusMonitor from changing the error level.</para>
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                bool changed = enabled != value;
                enabled = value;
                if(changed)FireEvent(this.EnabledChange);
            }
        }

        #endregion

        #region IRangedValueMonitor Members

        public Lorlerix.API.Thresholds Thresholds
        {
            get; set;
        }

        public bool HighErrorLowGood
        {
            get
            {
                // Delegate equality compares target and method, so this is also true for a
                // delegate made with new LevelCalculator(ErrorIsHigh).
                return this.calculator == ErrorIsHigh;
            }
            set
            {
                this.calculator = (value) ? new LevelCalculator(ErrorIsHigh) : new LevelCalculator(ErrorIsLow);
            }
        }

        public double MonitoredValue
        {
            get
            {
                return monitoredValue;
            }
            set
            {
                // The field is written before calculator runs because both calculators read
                // monitoredValue, not their argument.
                monitoredValue = value;
                ErrorLevelMode oldValue = errorLevel;
                errorLevel = calculator(value);
                if (oldValue != errorLevel) FireEvent(this.StatusChange);
            }
        }
        #endregion

        private ErrorLevelMode ErrorIsHigh(double value)
        {
            // Comparisons are strict: with Warning 60 and Error 120, a value of 120 gives Warning
            // and 121 gives Error.
            if (monitoredValue > Thresholds.Error) return ErrorLevelMode.Error;
            if (monitoredValue > Thresholds.Warning) return ErrorLevelMode.Warning;
            return ErrorLevelMode.Good;
        }

        private ErrorLevelMode ErrorIsLow(double value)
        {
            // Mirrors ErrorIsHigh with Error below Warning: with Error 30 and Warning 60, 30 gives
            // Warning and 29 gives Error.
            if (monitoredValue < Thresholds.Error) return ErrorLevelMode.Error;
            if (monitoredValue < Thresholds.Warning) return ErrorLevelMode.Warning;
            return ErrorLevelMode.Good;
        }

        private void FireEvent(MonitorChangeHandler eventToFire)
        {
            if (started)
            {
            // Copied to a local so the null check and the call see the same handler list.
            MonitorChangeHandler e = eventToFire;
            if (e != null)
            {
                e(this);
            }

            }
        }
    }
}
