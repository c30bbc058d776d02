/*
 * Drives one request to change the receiver's constellation channel and waits until the device
 * reports that channel. Construction subscribes to the device's ConstellationChannel change event.
 * OnStart sends the request through the options message control. Each later change runs
 * CheckState, which succeeds and completes once the reported value matches. OnComplete deregisters
 * the command, drops the subscription and logs an error if the state is Fail.
 */
using System;
using IXMETRA;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss.Config
{
    public class ConstChannelCommand : Command
    {
        #region Member Data

        public const int Ident = 101;

        private Oem6OptionsMessageControl control;
        private uint channel;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_timer">Our Timer.</param>
        /// <param name="_control">Our message controller.</param>
        /// <param name="_channel">The channel we want to set it to.</param>
        public ConstChannelCommand(Timer _timer, Oem6OptionsMessageControl _control, uint _channel) : base(Ident, _timer)
        {
            control = _control;
            // The subscription lasts from construction until OnComplete, so CheckState runs on any
            // change reported in that span.
            GnssDriver.Instance.GNSSDevice.Control.ConstellationChannel.ValueChanged += new EventHandler(ConstChannel_ValueChanged);
            channel = _channel;
        }

        #endregion

        #region Events

        /// <summary>
        /// Called when the Constellation channel has changed.
        /// </summary>
        private void ConstChannel_ValueChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        #endregion

        #region Member Functions

        protected override void CheckState()
        {
            // Any other value leaves the state as it is; CheckState only ever sets Success.
            if (GnssDriver.Instance.GNSSDevice.Control.ConstellationChannel.Value == channel)
            {
                SetState(CommandState.Success);
                OnComplete();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            
            control.SetConstChannel(channel);
        }

        protected override void OnComplete()
        {
            CommandManager.Instance.Remove(this);

            // A new delegate removes the earlier one because delegate equality compares target and
            // method.
            GnssDriver.Instance.GNSSDevice.Control.ConstellationChannel.ValueChanged -= new EventHandler(ConstChannel_ValueChanged);

            base.OnComplete();

            // This class never sets Fail, so this branch depends on state set through the base
            // Command.
            if (State == CommandState.Fail)
            {
                Lorlerix.API.Logging.EventLogger.TheEventLog.ReportEvent("GNSS", "GNSS Constellaion Channel", "Set Constellation Channel failed", Lorlerix.API.Logging.EventType.Error);
            }
        }

        #endregion
    }
}
