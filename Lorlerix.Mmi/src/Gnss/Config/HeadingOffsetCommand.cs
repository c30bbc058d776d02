/*
 * Sets the receiver's heading offset as a command held by the command manager. OnStart sends the
 * offset through the OEM6 options control, and every change in the offset the device reports runs
 * CheckState again. Once the reported offset is within tolerance of the requested one, the command
 * succeeds and completes. Completing removes it from the manager and detaches the handler that the
 * constructor attached.
 */
using System;
using IXMETRA;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss.Config
{
    /// <summary>
    /// Pending command that sets the heading offset and succeeds once the reported offset
    /// matches.
    /// </summary>
    public class HeadingOffsetCommand : Command
    {
        public const int Ident = 999;

        /// <summary>
        /// The card reports the offset to two decimals.
        /// </summary>
        private const double Tolerance = 0.005;

        private Oem6OptionsMessageControl control;
        private Degree offset;

        public HeadingOffsetCommand(IXMETRA.Timer _timer, Oem6OptionsMessageControl _control, Degree _offset)
            : base(Ident, _timer)
        {
            control = _control;
            ((IDataItem<Degree>)GnssDriver.Instance.GNSSDevice.Control.HeadOffset).ValueChanged += new EventHandler(HeadOffset_ValueChanged);
            offset = _offset;
        }

        private void HeadOffset_ValueChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        protected override void CheckState()
        {
            Degree reported = GnssDriver.Instance.GNSSDevice.Control.HeadOffset.Value;
            // Example: a request of 12.34° with 12.34° reported differs by 0 and succeeds, while
            // 12.35° reported differs by 0.01 and keeps waiting.
            if (Math.Abs(reported.Value - offset.Value) < Tolerance)
            {
                SetState(Command.CommandState.Success);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            control.SetHeadingOffset(offset);
        }

        protected override void OnComplete()
        {
            // Removing and unsubscribing here stops later reported changes from running CheckState
            // again after completion.
            CommandManager.Instance.Remove(this);
            ((IDataItem<Degree>)GnssDriver.Instance.GNSSDevice.Control.HeadOffset).ValueChanged -= new EventHandler(HeadOffset_ValueChanged);
            base.OnComplete();

            if (State == Command.CommandState.Fail)
            {
                EventLogger.TheEventLog.ReportEvent("GNSS", "GNSS Heading", "Set heading offset failed", EventType.Error);
            }
        }
    }
}
