using System.Collections.Generic;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using IXMETRA;

using Lorlerix.API.Logging;

namespace Lorlerix.Mmi.Settings.AdminMode
{
    /// <summary>
    /// License command that will perform
    /// and Oem6 License setting
    /// </summary>
    public class LicenseCommand : Command
    {
        /// <summary>
        /// License command ident
        /// </summary>
        public const int Ident = 789;

        /// <summary>
        /// Oem6 Options control
        /// </summary>
        private Oem6OptionsMessageControl control;

        /// <summary>
        /// License enable - true to enable heading alignment
        /// </summary>
        private bool licenseEnable;

        /// <summary>
        /// Constructor
        /// 
        /// Sets the Heading alignment
        /// </summary>
        /// <param name="_timer">wait timer</param>
        /// <param name="_control">Oem6Options control</param>
        /// <param name="local">Heading enable</param>    
        public LicenseCommand(Timer _timer, Oem6OptionsMessageControl _control, bool local)
            : base(LicenseCommand.Ident, _timer)
        {
            // Assign the control
            control = _control;
            // Only the flag is stored here; nothing is sent to the receiver until the command
            // starts.
            licenseEnable = local;
        }

        /// <summary>
        /// Override to perform the License command
        /// </summary>
        protected override void OnStart()
        {

            base.OnStart();

            // The base start runs first so the command is in its started state before the request
            // is issued.
            control.SetHeadingAlignment(licenseEnable);
        }

        /// <summary>
        /// Override to perform the License command end
        /// </summary>
        protected override void OnComplete()
        {
            // The command is removed from the manager before the base completion rebuilds the
            // menu, so the rebuild no longer sees it.
            CommandManager.Instance.Remove(this);
            // Force the MmiMenu to rebuild the current menu
            base.OnComplete();

            // A failure is only logged; the caller gets no other signal.
            if (base.State == CommandState.Fail)
            {
                EventLogger.TheEventLog.ReportEvent("GNSS", "GNSS Heading Alignment", "Set Heading Alignment failed", EventType.Warning);
            }
        }
    }
}
