/*
 * Sets the receiver's precision level and waits until the device reports it back. OnStart writes
 * the code to the device as an integer. A timer poll every half second compares the string form of
 * the device's value with the code. On a match it marks success and completes, which removes the
 * command from the manager and stops the poll.
 */
using System;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
namespace Lorlerix.Mmi.Gnss.Config
{
    /// <summary>
    /// Command used to change the HE precision level
    /// </summary>
    public class NMEAFormatPrecisionCommand : Command
    {
        public const int Ident = 105;

        private string precisionCode;
        /// <summary>
        /// Creates a new command for setting the HE precision level
        /// </summary>
        /// <param name="_timer">Application timer</param>
        /// <param name="_precisionCode">New HE precision level</param>
        public NMEAFormatPrecisionCommand(IXMETRA.Timer _timer, string _precisionCode)
            : base(CommandManager.Id.NMEAPrecision, _timer)
        {            
            precisionCode = _precisionCode;
            // Polling starts here, before OnStart, so a device already at the target level
            // satisfies the first check.
            _timer.FireEvery(TimeSpan.FromSeconds(0.5), CheckState);
        }

        private void CheckState(object sender, EventArgs e)
        {
            CheckState();
        }

        protected override void CheckState()
        {   
            bool newPrecision = true;

            if (GnssDriver.Instance.GNSSDevice.Control.Precision.Value.ToString() != this.precisionCode)
            {
                newPrecision = false;
            }
            if (newPrecision)
            {
                SetState(CommandState.Success);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            // Convert.ToInt32 throws FormatException for a non-numeric code. For example, "3"
            // writes 3, and the poll matches once the value reads back as "3".
            GnssDriver.Instance.GNSSDevice.Control.Precision.Value = Convert.ToInt32(this.precisionCode);
        }

        protected override void OnComplete()
        {
            base.OnComplete();
            CommandManager.Instance.Remove(this);
            IXMETRA.Timer.Current.Remove(CheckState);
        }
    }
}
