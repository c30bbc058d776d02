/*
 * Reports Error for an IALA device when there is no active channel, no reference station, a
 * StationID of -1, or a zero transmission rate; otherwise Good.
 */
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.API.Device
{
    public class IALADeviceStatusHandler : DeviceStatusHandler
    {
        public IALADeviceStatusHandler(ICorrectionDevice device) : base(device)
        {
        }

        protected override ErrorLevelMode DeviceSpecificState
        {
            get
            {
                // A StationID of -1 is treated the same as a missing station, and the base class
                // then adds its SNR check.
                if (      Device.ActiveChannel                              == null
                       || Device.ActiveChannel.ReferenceStation             == null
                       || Device.ActiveChannel.ReferenceStation.StationID   == -1 
                       || Device.ActiveChannel.TransmissionRate             == 0
                    )                                                       return ErrorLevelMode.Error;

                return ErrorLevelMode.Good;
            }
        }
    }
}
