/*
 * Joins module information, channels, station lookup and direct messaging into one correction
 * device, and adds an operating mode with its change event and a watchdog.
 */
using Lorlerix.API.Device;
using IXMETRA.GNSS;

namespace Lorlerix.API.CorrectionDevice
{
    public interface ICorrectionDevice : IModuleInformation, IChannelCollection, IStationLookup, IDeviceDirect
    {

        string OperatingMode { get; }
        event DataUpdateHandler OperatingModeChanged;
        IWatchDog WatchDog { get; }
        
    }

}
