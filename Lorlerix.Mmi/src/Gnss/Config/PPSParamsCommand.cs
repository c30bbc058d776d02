/*
 * Command that pushes a PPS interval and polarity to the GNSS device and succeeds once the device
 * reports the same values. OnStart writes both values to the PPS control and calls Update. Each
 * ParametersChangedFromDevice event then runs CheckState, which marks success and completes once
 * both values match. Completion unsubscribes from the device event and removes the command from
 * CommandManager.
 */
using Lorlerix.API.GNSSDevice;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi.Gnss.Config
{
    public class PPSParamsCommand : Command
    {
        public const int Ident = 102;

        private PPSParameters param;

        public PPSParamsCommand(IXMETRA.Timer _timer, PPSParameters _param)
            : base(Ident, _timer)
        {
            GnssDriver.Instance.GNSSDevice.Control.PPS.ParametersChangedFromDevice += new API.DataUpdateHandler(HandlePPSParamsChanged);

            param = _param;
        }


        void HandlePPSParamsChanged()
        {
            CheckState();
        }


        protected override void CheckState()
        {
            // If the device reports other values, nothing is changed and the command keeps waiting
            // for the next device event.
            if ( (GnssDriver.Instance.GNSSDevice.Control.PPS.Interval == param.Interval) &&
                 (GnssDriver.Instance.GNSSDevice.Control.PPS.Polarity == param.Polarity) )
            {
                SetState(CommandState.Success);
                OnComplete();
            }
        }


        protected override void OnStart()
        {
            base.OnStart();

            GnssDriver.Instance.GNSSDevice.Control.PPS.Interval = param.Interval;
            GnssDriver.Instance.GNSSDevice.Control.PPS.Polarity = param.Polarity;

            GnssDriver.Instance.GNSSDevice.Control.PPS.Update();
        }



        protected override void OnComplete()
        {
            GnssDriver.Instance.GNSSDevice.Control.PPS.ParametersChangedFromDevice -= new API.DataUpdateHandler(HandlePPSParamsChanged);

            base.OnComplete();
            CommandManager.Instance.Remove(this);
        }

    }
}
