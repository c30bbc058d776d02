/*
 * Adds demodulator checks for an L-band device. Besides channel data, it requires signal lock,
 * frame sync and a geo-gating status other than Fail. The Demodulator setter wires the lock and
 * sync events straight to RefreshDeviceState, on top of the channel events the base Device setter
 * wires.
 */
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.API.Device
{
    public class LBandDeviceStatusHandler : DeviceStatusHandler
    {
        public LBandDeviceStatusHandler(IDemodulator device) : base(device)
        {
            // The base constructor already set Device to this object. Assigning it again here adds
            // the lock and sync subscriptions, and the setter first removes any existing ones, so
            // nothing is subscribed twice.
            Demodulator = device;
        }

        public IDemodulator Demodulator
        {
            get{ return Device as IDemodulator; }
            set
            {
                IDemodulator demod = Device as IDemodulator;

                if (demod != null)
                { 
                    // The handlers are removed before Device changes, because the old demodulator
                    // is only reachable through Device.
                    demod.SignalLockChanged     -= new DataUpdateHandler(RefreshDeviceState);
                    demod.FrameSyncChanged      -= new DataUpdateHandler(RefreshDeviceState);
                }

                Device = value;

                if (value != null)
                {
                    value.SignalLockChanged     += new DataUpdateHandler(RefreshDeviceState);
                    value.FrameSyncChanged      += new DataUpdateHandler(RefreshDeviceState);
                }
            }
        }

        protected override ErrorLevelMode DeviceSpecificState
        {
            get
            {
                if (   Device.ActiveChannel                             == null
                    || Device.ActiveChannel.TransmissionRate                == 0
                    || Device.ActiveChannel.AllStations.Count               == 0
                    )                                                       return ErrorLevelMode.Error;

                IDemodulator demod  = Device as IDemodulator;


                bool geoGatingOK    = true;

                // None counts as passing, and any status other than Fail also passes.
                if (demod.GeoGatingStatus != GeoGatingStatus.None)
                    geoGatingOK     = (demod.GeoGatingStatus != GeoGatingStatus.Fail);



                if (    !demod.SignalLock
                     || !demod.FrameSync 
                     || !geoGatingOK
                   )                                                        return ErrorLevelMode.Error;

                return ErrorLevelMode.Good;
            }
        }
    }
}
