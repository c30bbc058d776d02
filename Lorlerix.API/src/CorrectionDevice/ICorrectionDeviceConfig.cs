/*
 * Config form of a correction device: a settable operating mode plus channel and station updating.
 */
using Lorlerix.API.Device;

namespace Lorlerix.API.CorrectionDevice
{

    public interface ICorrectionDeviceConfig : ICorrectionDevice, IModuleInformation, IStationLookup, IDeviceDirect, IChannelCollectionConfig, IStationUpdate
    {

        new string OperatingMode { get; set; }

     }

}
