/*
 * Reports Error for an HF device when there is no active channel, the reference station is missing
 * or has StationID -1, or the transmission rate is zero.
 */
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.API.Device
{
    public class HFDeviceStatusHandler : DeviceStatusHandler
    {
        public HFDeviceStatusHandler(ICorrectionDevice device) : base(device)
        {
        }

        protected override ErrorLevelMode DeviceSpecificState
        {
            get
            {
                // The checks short-circuit in order, so each property is read only after the
                // object before it is known to be non-null.
                if (      Device.ActiveChannel                              == null
                       || Device.ActiveChannel.ReferenceStation             == null
                       || Device.ActiveChannel.ReferenceStation.StationID   == - 1  
                       || Device.ActiveChannel.TransmissionRate             == 0
                    )                                                       return ErrorLevelMode.Error;

                return ErrorLevelMode.Good;
            }
        }
    }
}
