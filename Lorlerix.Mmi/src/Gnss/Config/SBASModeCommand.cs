/*
 * Asks the receiver to turn SBAS on or off through the options message control, then watches
 * SBASMode until the device reports "True" or "False" to match. The constructor subscribes to
 * SBASMode changes, so each change re-runs CheckState. A match sets Success and completes the
 * command. Completion removes it from CommandManager, drops the subscription and logs an error if
 * the final state is Fail. SBASConfigMenu looks up an in-flight instance by its Ident and waits on
 * its Completed event.
 */
using System;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Logging;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss.Config
{
    public class SBASModeCommand : Command
    {
        /// <summary>
        /// The registry ID that SBASConfigMenu passes to CommandManager.Find.
        /// </summary>
        public const int Ident = 107;

        private Oem6OptionsMessageControl control;
        private bool mode;

        public SBASModeCommand(IXMETRA.Timer _timer, Oem6OptionsMessageControl _control, bool _mode)
            : base(Ident, _timer)
        {
            control = _control;
            ((IDataItem<string>)((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.SBASMode).ValueChanged += new EventHandler(SBASMode_ValueChanged);
            mode = _mode;
        }

        private void SBASMode_ValueChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        protected override void CheckState()
        {
            // true must match "True" and false must match "False", exactly and case-sensitively.
            string expected = mode ? "True" : "False";
            if (((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.SBASMode.Value == expected)
            {
                SetState(Command.CommandState.Success);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            control.SetSBASMode(mode);
        }

        protected override void OnComplete()
        {
            CommandManager.Instance.Remove(this);
            ((IDataItem<string>)((IGNSSDeviceController)GnssDriver.Instance.GNSSDevice).Control.SBASMode).ValueChanged -= new EventHandler(SBASMode_ValueChanged);
            base.OnComplete();

            // CheckState here only ever sets Success, so a Fail state comes from the base Command.
            if (State == Command.CommandState.Fail)
            {
                EventLogger.TheEventLog.ReportEvent("GNSS", "GNSS PVT", "Set SBAS failed", EventType.Error);
            }
        }
    }
}
