/*
 * Reports Error for a UHF device only when there is no active channel or its transmission rate is
 * zero. No station checks apply, and the base class adds the SNR comparison.
 */
using Lorlerix.API.CorrectionDevice;

namespace Lorlerix.API.Device
{
    public class UHFDeviceStatusHandler : DeviceStatusHandler
    {
        public UHFDeviceStatusHandler(ICorrectionDevice device) : base(device)
        {
        }

        protected override ErrorLevelMode DeviceSpecificState
        {
            get
            {
                if (   Device.ActiveChannel                             == null
                       || Device.ActiveChannel.TransmissionRate         == 0
                    )                                                   return ErrorLevelMode.Error;

                return ErrorLevelMode.Good;
            }
        }
    }
}
