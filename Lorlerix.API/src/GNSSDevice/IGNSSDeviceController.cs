/*
 * Upgrades a GNSS device's Control to the writable IControl; the extended form adds direct
 * messaging and ephemeris and almanac requests.
 */
using Lorlerix.API.Device;
using IXMETRA.GNSS;

namespace Lorlerix.API.GNSSDevice
{
    public interface IGNSSDeviceController : IGNSSDevice
    {

        /// <summary>
        /// Hides IGNSSDevice.Control, so code holding only IGNSSDevice sees the IControlViewer
        /// property.
        /// </summary>
        IControl Control { get; }

    }

    public interface IExtendedGNSSDeviceController : IGNSSDeviceController
    {

        IDeviceDirect Device { get;  }

        void RequestEphemeris();
        void RequestAlmanac();

    }

}
