using System.Collections.Generic;
using Lorlerix.API.Logging;

namespace Lorlerix.API
{
    /// <summary>
    /// Tracks one alarm as Good, Warning, Error, Disabled or Unknown, with separate acknowledgement
    /// flags for warnings and errors. Reporting is optional: until InitReporting supplies a log,
    /// state still changes only through the paths that call SetErrorLevel.
    /// </summary>
    public class ErrorLevel : IErrorLevel
    {
        public ErrorLevel()
        {
            Reset();
        }

        /// <summary>
        /// Every state change that records a mode goes through SetErrorLevel, which writes a report
        /// only when a log is set; without a log the mode still changes.
        /// </summary>
        public bool IsLogging { get { return errorLog != null; } }

        public void InitReporting(string _desc, IEventLog _errorLog)
        {
            InitReporting(_desc, _errorLog, "System");
        }
        /// <summary>
        /// The event source defaults to "System" through the shorter overload and is stamped on
        /// every report this level writes.
        /// </summary>
        public void InitReporting(string _desc, IEventLog _errorLog, string _eventSource)
        {
            desc = _desc;
            errorLog = _errorLog;
            source = _eventSource;
        }




        /// <summary>
        /// Sets the state to good if it was previously error or warning
        /// </summary>
        public void SetGood(string info)
        {
            if (mode == ErrorLevelMode.Good)
                return;


            // A Disabled or Unknown level also reaches here, so leaving Disabled is logged as a
            // success like clearing an alarm.
            if (mode != 0)
                SetErrorLevel(desc, info, EventType.Success);

            warningAck = true;           
            errorAck = true;
        }

        /// <summary>
        /// Sets the state to good if it was previously error or warning
        /// </summary>
        public void SetGood(string info, double param)
        {
            if (mode == ErrorLevelMode.Good)
                return;



            // The info string is a format pattern with one placeholder for param, e.g. "SNR {0}"
            // with 12.5 gives "SNR 12.5".
            if (mode != 0)
                SetErrorLevel(desc, string.Format(info,param), EventType.Success);

            warningAck = true;           
            errorAck = true;
        }

        /// <summary>
        /// Sets the state to warning
        /// </summary>
        public void SetWarning(string info)
        {
            // Repeating the current mode neither logs again nor resets acknowledgement, so an
            // acknowledged warning stays acknowledged while it persists.
            if (mode == ErrorLevelMode.Warning)
                return;

            SetErrorLevel(desc, info, EventType.Warning);

            // Only the warning flag is cleared; an earlier unacknowledged error flag is left as it
            // was.
            warningAck = false;
        }
        /// <summary>
        /// Sets the state to warning
        /// </summary>
        public void SetWarning(string info, double param)
        {
            if (mode == ErrorLevelMode.Warning)
                return;

            SetErrorLevel(desc, string.Format(info,param), EventType.Warning);

            warningAck = false;
        }
        /// <summary>
        /// Sets the state to error
        /// </summary>
        public void SetError(string info)
        {
            if (mode == ErrorLevelMode.Error)
                return;

            SetErrorLevel(desc,info, EventType.Error);

            // Only the error flag is cleared here, so returning to Warning later still reads the
            // old warning flag.
            errorAck = false;
        }
        /// <summary>
        /// Sets the state to error
        /// </summary>
        public void SetError(string info, double param)
        {
            if (mode == ErrorLevelMode.Error)
                return;


            SetErrorLevel(desc,string.Format(info,param), EventType.Error);

            errorAck = false;
        }

        /// <summary>
        /// The mode is derived from the event type, so logging and the state change always happen
        /// together.
        /// </summary>
        private void SetErrorLevel(string text,string param, EventType type)
        {
            if (IsLogging)
                errorLog.Add(new EventReport(text, type, source, param));


            switch (type)
            {
                case EventType.Error: { mode = ErrorLevelMode.Error; break; }
                case EventType.Warning: { mode = ErrorLevelMode.Warning; break; }
                case EventType.Success: { mode = ErrorLevelMode.Good; break; }
                default: mode = ErrorLevelMode.Unknown; break;
            }

        }

        /// <summary>
        /// The bool argument is ignored; these overloads exist only to match the interface.
        /// </summary>
        public void SetGood(string info, bool hasBool)
        {
            SetGood(info); 
        }

        public void SetWarning(string info, bool hasBool)
        {
            SetWarning(info);
        }

        public void SetError(string info, bool hasBool)
        {
            SetError(info);
        }


        /// <summary>
        /// Sets the level mode to disabled.
        /// </summary>
        public void SetDisabled()
        {
            // Disabled is set without logging and clears both pending acknowledgements so a
            // disabled level never shows as unacknowledged.
            if (mode == ErrorLevelMode.Disabled)
                return;

            warningAck = true;
            errorAck = true;
            this.mode = ErrorLevelMode.Disabled;
        }

        /// <summary>
        /// Sets the mode to OK and acknowledgement is true. 
        /// </summary>
        public void Reset()
        {
            this.mode = ErrorLevelMode.Good;           
            this.warningAck = true;           
            this.errorAck = true;
        }

        private ErrorLevelMode mode;
        private bool warningAck;
        private bool errorAck;

        private string desc;

        /// <summary>
        /// The error source that will be displayed in the log file.
        /// </summary>
        private string source = "System";

        private IEventLog errorLog;

        /// <summary>
        /// Acknowledges that the warning or the error has be seen by the user.
        /// <para>Logs the ackknowledgement. </para>
        /// </summary>
        public virtual void Acknowledge()
        {
            switch (mode)
            {
                // Acknowledgement is logged once, only when it was still pending; further calls
                // just keep the flag set.
                case ErrorLevelMode.Warning:
                    if (IsLogging)
                        if (!warningAck)
                            errorLog.Add(new EventReport(desc, EventType.Information, source,
                                                         "Acknowledged"));

                    warningAck = true;
                    break;

                // Acknowledging an error also marks any warning acknowledged, so dropping back to
                // Warning does not ask again.
                case ErrorLevelMode.Error:
                    if (IsLogging)
                        if (!errorAck)
                            errorLog.Add(new EventReport(desc, EventType.Cleared, source,
                                                         "Acknowledged"));

                    warningAck = true;
                    errorAck = true;
                    break;
            }

        }


        /// <summary>
        /// Gets the error state.
        /// </summary>
        public virtual ErrorLevelMode Mode
        {
            get { return mode; }
        }
        /// <summary>
        /// True if the level mode is disabled.
        /// </summary>
        public virtual bool IsDisabled
        {
            get { return mode == ErrorLevelMode.Disabled; }
        }
        /// <summary>
        /// True if the error/warning has been acknowledged or is good.
        /// </summary>
        public virtual bool IsAcknowledged
        {
            // Only Warning and Error can be unacknowledged; every other mode reads as
            // acknowledged.
            get
            {
                switch (mode)
                {
                    case ErrorLevelMode.Unknown:
                    case ErrorLevelMode.Disabled:
                    case ErrorLevelMode.Good:
                        return true;

                    case ErrorLevelMode.Warning:
                        return warningAck;

                    case ErrorLevelMode.Error:
                        return errorAck;
                }

                return true;
            }
        }







    }




    /// <summary>
    /// Combines several levels into one: the worst mode, acknowledged only if all are, disabled
    /// only if all are.
    /// </summary>
    public class ErrorLevelSet : IErrorLevel
    {

        public ErrorLevelSet()
        {
            levels = new List<IErrorLevel>();
        }

        public void Add(IErrorLevel errorLevel)
        {
            levels.Add(errorLevel);
        }

        private List<IErrorLevel> levels;

        public virtual void Acknowledge()
        {
            foreach (IErrorLevel alarm in levels)
                alarm.Acknowledge();
        }


        public virtual ErrorLevelMode Mode
        {
            get
            {
                // Starting from Good means an empty set reports Good; the comparison relies on the
                // enum order ranking worse modes higher.
                ErrorLevelMode overallError = ErrorLevelMode.Good;


                foreach (IErrorLevel er in levels)
                {
                    ErrorLevelMode modeError = er.Mode;


                    if (overallError < modeError)
                        overallError = modeError;
                }

                return overallError;
            }
        }

        /// <summary>
        /// An empty set counts as acknowledged.
        /// </summary>
        public virtual bool IsAcknowledged
        {
            get
            {
                foreach (IErrorLevel er in levels)
                {
                    if (!er.IsAcknowledged)
                        return false;
                }

                return true;
            }
        }
        /// <summary>
        /// An empty set counts as disabled.
        /// </summary>
        public virtual bool IsDisabled
        {
            get
            {
                foreach (IErrorLevel er in levels)
                {
                    if (!er.IsDisabled)
                        return false;
                }

                return true;
            }
        }




    }
}
