/*
 * Tracks the latest L-Band correction message and status, and grades their freshness and health
 * into two ErrorLevel reporters. Update stores each incoming message, refreshes the status state
 * when the message is also an ILBandStatus, and advances a wrapping counter. Cycle, called
 * periodically, compares the age of the last message with WarningAge and sets the arrival state.
 * Reset clears the status and the counter but keeps the last message.
 */
using System;
using Lorlerix.API;
using Lorlerix.API.Logging;

namespace Lorlerix.API.CorrectionDevice
{
    public class LBandInputData : ILBandInputData
    {
        /// <summary>
        /// These thresholds are static, so every instance shares them, and each constructor call
        /// overwrites them with its own settings.
        /// </summary>
        public static double WarningAge = 12;
        public static double ErrorAge = 20;

        private ErrorLevel lBandArriveState = new ErrorLevel();
        private ErrorLevel statusState = new ErrorLevel();

        private DateTime messageInfoArrive;
        private ILBandMessage message = null;

        private DateTime statusArrive;
        private ILBandStatus status = null;

        private int lBandInfoCount = 0;

        public LBandInputData(ILBandSettings settings)
            : this(settings, EventLogger.TheEventLog)
        {
        }

        public LBandInputData(ILBandSettings settings, IEventLog log)
        {
            WarningAge = settings.LBandWarningAge;
            ErrorAge = settings.LBandErrorAge;
            SetLogging(log, "LBand Input");
        }

        public void SetLogging(IEventLog log, string logSource)
        {
            lBandArriveState.InitReporting("Control Port", log, logSource);
            statusState.InitReporting("L-Band Status", log, logSource);
        }

        public int LBandInfoCount { get { return lBandInfoCount; } }
        public bool HasLBand { get { return message != null; } }
        public bool HasStatus { get { return status != null; } }

        public ILBandMessage LBandMessage { get { return message; } }

        public IErrorLevel LBandArriveErrorLevel { get { return lBandArriveState; } }
        public IErrorLevel StatusErrorLevel { get { return statusState; } }

        /// <summary>
        /// Age is measured against the message's own TimeStamp, not the time Update was called, so
        /// a message stamped in the past is already aged when it arrives.
        /// </summary>
        public TimeSpan LBandAge { get { return IXMETRA.GNSS.GPSTime.Now.UTC - messageInfoArrive; } } 

        public bool Update(ILBandMessage _message)
        {
            messageInfoArrive = _message.TimeStamp;

            // keep for display
            message = _message;

            // check if its status - might want data that is not actually displayed
            var s = message as ILBandStatus;
            // Only messages that also implement ILBandStatus change the status state; any other
            // message leaves the previous status in place.
            if (s != null)
            {
                status = s;
                statusArrive = status.TimeStamp;
                OnStatusChanged();
            }

            // and finish off
            OnLBandChanged();

            return true;
        }

        public void Reset()
        {
            messageInfoArrive = IXMETRA.Timer.Now;
            lBandInfoCount = 0;
            status = null;
            statusState.Reset();
        }

        public void Cycle()
        {
            if (message != null)
            {
                // With WarningAge 12 and an age of 15.3 s the state becomes a warning with text "
                // >12.00s"; at 12.0 s or less it is good. Before the first message, nothing is
                // graded.
                double age = LBandAge.TotalSeconds;
                // and the age of the actual data messages
                if (age > WarningAge) { lBandArriveState.SetWarning(String.Format(" >{0:0.00}s",WarningAge)); }
                else { lBandArriveState.SetGood(" OK"); }
            }
        }

        private void OnStatusChanged()
        {
            if (status.IsError) { statusState.SetError(" Error"); }
            else if (status.IsWarning) { statusState.SetWarning(" Warning"); }
            else { statusState.SetGood(" OK"); }
        }

        private void OnLBandChanged()
        {
            // Wraps from 9999 back to 0, so the count runs from 0 to 9999 and works as a change
            // marker rather than a total.
            lBandInfoCount = (lBandInfoCount + 1) % 10000;
        }
    }
}
