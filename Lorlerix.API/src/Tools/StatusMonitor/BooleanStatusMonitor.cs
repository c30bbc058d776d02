using System;

namespace Lorlerix.API.Tools.StatusMonitor
{
    /// <summary>
    /// Reports Error whenever the monitored value differs from ErrorValue, and Good otherwise.
    /// </summary>
    public class BooleanStatusMonitor : IStatusMonitorManagement
    {
        #region Fields
        private bool enabled = true;
        private ErrorLevelMode errorLevel = ErrorLevelMode.Error;
        private bool monitoredValue = false;
        private bool started = false;
        #endregion

        #region Constructors
        public BooleanStatusMonitor() : this(false) { }

        public BooleanStatusMonitor(bool initialValue)
        {
            this.monitoredValue = initialValue;
            // At this point enabled is already true, so this raises no event.
            Enabled = true;
            StatusName = "Boolean value monitor";
        }

        public void Start(bool initialValue)
        {
            // started is set first, so a level change caused by Start raises StatusChange.
            started = true;
            MonitoredValue = initialValue;
        }

        public void Stop()
        {
            // Enabled is cleared while started is still true, so EnabledChange still fires during
            // Stop.
            this.Enabled = false;
            this.started = false;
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
        /// <para>Gets or sets the value that is treated as good; any other value is an error.</para>
        /// </summary>
        public bool ErrorValue
        {
            // ErrorValue defaults to false, so a monitored value of true is an error until
            // ErrorValue is set.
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
                // Before Start, or after Stop, the report is fixed text and not the value.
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
                bool changed = enabled!=value;
                enabled = value;
                if (changed) FireEvent(this.EnabledChange);
            }
        }
        #endregion

        #region IBooleanStatusMonitorManagement Members

        public bool MonitoredValue
        {
            get
            {
                return monitoredValue;
            }
            set
            {
                this.monitoredValue = value;
                ErrorLevelMode oldMode = errorLevel;
                // Enabled does not gate this; the level is recomputed on every assignment. For
                // example, with ErrorValue false, setting true gives Error.
                errorLevel = (monitoredValue != ErrorValue) ? ErrorLevelMode.Error : ErrorLevelMode.Good;
                if (errorLevel != oldMode) FireEvent(this.StatusChange);
            }
        }
        #endregion

        private void FireEvent(MonitorChangeHandler eventToFire)
        {
            // No event is raised while stopped, even when the level changes.
            if (started)
            {
                MonitorChangeHandler e = eventToFire;
                if (e != null)
                {
                    e(this);
                }
            }
        }
    }
}
