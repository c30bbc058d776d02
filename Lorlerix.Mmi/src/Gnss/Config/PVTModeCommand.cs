/*
 * Sends a PVT mode string to the receiver through the options message control, then waits until
 * the device reports that same mode. The constructor subscribes to PVTMode changes, so every
 * change re-runs CheckState. A match sets Success and completes the command. On completion the
 * command removes itself from CommandManager, drops its subscription, and logs an error if the
 * final state is Fail.
 */
using System;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss.Config
{
    public class PVTModeCommand : Command
    {
        /// <summary>
        /// The registry ID under which CommandManager holds this command.
        /// </summary>
        public const int Ident = 106;

        private Oem6OptionsMessageControl control;
        private string mode;

        public PVTModeCommand(IXMETRA.Timer _timer, Oem6OptionsMessageControl _control, string _mode)
            : base(Ident, _timer)
        {
            control = _control;
            ((IDataItem<string>)((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.PVTMode).ValueChanged += new EventHandler(PVTMode_ValueChanged);
            mode = _mode;
        }

        private void PVTMode_ValueChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        protected override void CheckState()
        {
            // The comparison is exact and case-sensitive, so a reported value that differs in any
            // character leaves the command waiting.
            if (((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.PVTMode.Value == mode)
            {
                SetState(Command.CommandState.Success);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            control.SetPVTMode(mode);
        }

        protected override void OnComplete()
        {
            CommandManager.Instance.Remove(this);
            ((IDataItem<string>)((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.PVTMode).ValueChanged -= new EventHandler(PVTMode_ValueChanged);
            base.OnComplete();

            // CheckState here only ever sets Success, so a Fail state at this point comes from the
            // base Command.
            if (State == Command.CommandState.Fail)
            {
                EventLogger.TheEventLog.ReportEvent("GNSS", "GNSS PVT", "Set PVT mode failed", EventType.Error);
            }
        }
    }
}
