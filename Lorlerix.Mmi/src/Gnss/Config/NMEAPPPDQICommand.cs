using System;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;
using System.Collections.Generic;

namespace Lorlerix.Mmi.Gnss.Config
{
    /// <summary>
    /// Command used to change the HE PPPDQI level
    /// </summary>
    public class NMEAPPPDQICommand : Command
    {
        public const int Ident = 31;
        private Oem6OptionsMessageControl control;
        private PPPDQI newDqi;
        /// <summary>
        /// Creates a new command for setting the HE PPPDQI level
        /// </summary>
        /// <param name="_timer">Application timer</param>
        /// <param name="_control">Options message control used to send the new level</param>
        /// <param name="_newDqi">New HE PPPDQI level</param>
        public NMEAPPPDQICommand(IXMETRA.Timer _timer, Oem6OptionsMessageControl _control, PPPDQI _newDqi)
            : base(CommandManager.Id.NMEAPPPDQI, _timer)
        {
            this.control = _control;
            this.newDqi = _newDqi;
            // Unlike the precision command, success is detected from the DQI change event and not
            // by timer polling.
            GnssDriver.Instance.GNSSDevice.Control.DQI.ValueChanged += HandleDQIChanged;
        }     

        private void CheckState(object sender, EventArgs e)
        {
            CheckState();
        }

        /// <summary>
        /// Success needs the device DQI, cast to PPPDQI, to equal the requested level. Any other
        /// value leaves the command pending.
        /// </summary>
        protected override void CheckState()
        {
            bool newDQIField = true;
            
            PPPDQI dqi = (PPPDQI)(GnssDriver.Instance.GNSSDevice.Control.DQI.Value);
            if (dqi != this.newDqi)
            {
                newDQIField = false;
            }
            if (newDQIField)
            {
                SetState(CommandState.Success);
                OnComplete();
            }            
        }  
      
        void HandleDQIChanged(object sender, EventArgs args)
        {
            CheckState();
        }

        protected override void OnStart()
        {
            base.OnStart();
            this.control.SetPPPDQI(this.newDqi);
        }

        /// <summary>
        /// The handler is detached before the base completes so that a later DQI change cannot
        /// complete the command a second time.
        /// </summary>
        protected override void OnComplete()
        {
            CommandManager.Instance.Remove(this);
            GnssDriver.Instance.GNSSDevice.Control.DQI.ValueChanged -= HandleDQIChanged;
            base.OnComplete();
        }
    }
}
