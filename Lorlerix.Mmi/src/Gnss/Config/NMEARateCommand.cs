using System;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.API.GNSSDevice;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss.Config
{
    /// <summary>
    /// Command used to change the NMEA output rate
    /// </summary>
    public class NMEARateCommand : Command
    {
        private IPortConfig port;
        private string newInterval;

        /// <summary>
        /// Creates a new command for setting the NMEA output rate
        /// </summary>
        /// <param name="timer">Application timer</param>
        /// <param name="msgId">Message ID</param>
        /// <param name="_port">Port configuration to change</param>
        /// <param name="_newInterval">New NMEA rate</param>
        public NMEARateCommand(IXMETRA.Timer timer, int msgId, IPortConfig _port, string _newInterval)
            : base(msgId, timer)
        {
            this.newInterval = _newInterval;
            this.port = _port;
            // Completion is driven by the port's Changed event. The handler is removed again in
            // OnComplete.
            this.port.Changed += HandlePortConfigChanged;
        }

        void HandlePortConfigChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        protected override void CheckState()
        {
            // The interval is compared as a string, so it must match the port's own formatting
            // exactly.
            if (this.port.Interval == this.newInterval)
            {
                SetState(CommandState.Success);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
			// The casts rely on the device control being a ThreadedControl with
			// ThreadedPortsConfig ports. Any other type gives null, and the call below throws.
			Lorlerix.API.GNSSDevice.ThreadedControl control = 
                GnssDriver.Instance.GNSSDevice.Control as Lorlerix.API.GNSSDevice.ThreadedControl;
            Lorlerix.API.GNSSDevice.ThreadedPortsConfig portsCfg = control.Port as Lorlerix.API.GNSSDevice.ThreadedPortsConfig;
            control.UpdateNMEAInterval(port.Ident, portsCfg.Config, this.newInterval);
        }

        protected override void OnComplete()
        {
            base.OnComplete();
            CommandManager.Instance.Remove(this);
            this.port.Changed -= new EventHandler(HandlePortConfigChanged);
        }
    }
}
