/*
 * Interface implemented by the direct, threaded and remote receiver apps: almanac, ephemeris and
 * version requests, parser-block output, direct device access.
 */
using IXMETRA.IO;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel
{
    public interface IOem6App : IGNSSDeviceController
    {
        void RequestAlmanac();
        void RequestEphemeris();
        void RequestVersion();

        event ParserBlockHandler BlockOut;
        IDeviceDirect DeviceDirect { get; }

    }
}
