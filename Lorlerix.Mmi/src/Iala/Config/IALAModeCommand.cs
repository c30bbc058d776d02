using System.Collections.Generic;
using Lorlerix.Mmi.Proxies;
using Lorlerix.Mmi.BaseClasses;
using IXMETRA;
namespace Lorlerix.Mmi.Iala.Config
{
    /// <summary>
    /// Used to cause the IALA to change operational mode it does this by first
    /// checking the current operational mode and then if required the 
    /// SwitchOperationalMode() method is called. The command then waits for
    /// the changed event to be fired by IalaDriver.
    /// </summary>
    public class IALAModeCommand : Command
    {
        #region Private Variables
        public const int Ident = 302;
        private string mode; 
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a command that sets the IALA operating mode.
        /// </summary>
        /// <param name="_timer">The timer driving the command.</param>
        /// <param name="_mode">The operating mode to switch to.</param>
        public IALAModeCommand(IXMETRA.Timer _timer, string _mode)
            : base(IALAModeCommand.Ident, _timer)
        {
            this.mode = _mode;
        } 
        #endregion

        #region Base Class Methods
        /// <summary>
        /// Checks if the operational state has changed.
        /// </summary>
        protected override void CheckState()
        {
            // Mode names are compared without regard to case, so "Auto" matches "AUTO".
            if (string.Compare(IalaDriver.Instance.Proxy.OperatingMode, this.mode, true) == 0)
            {
                this.SetState(CommandState.Success);
                this.OnComplete();
            }
        }

        /// <summary>
        /// Causes the IALA to be changed
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            // The handler is attached before the mode is written, so a change event raised during
            // the write is not missed.
            IalaDriver.Instance.Proxy.OperatingModeChanged += this.HandleOperatingModeChanged;
            IalaDriver.Instance.Proxy.OperatingMode = this.mode;
        }

        private void HandleOperatingModeChanged()
        {
            this.CheckState();
        }

        /// <summary>
        /// Unsubscribes here, so the handler stays attached until the reported mode matches. If
        /// that never happens the command stays registered.
        /// </summary>
        protected override void  OnComplete()
        {
            base.OnComplete();
            CommandManager.Instance.Remove(this);
            IalaDriver.Instance.Proxy.OperatingModeChanged -= this.HandleOperatingModeChanged;
        }
        #endregion
    }
}
