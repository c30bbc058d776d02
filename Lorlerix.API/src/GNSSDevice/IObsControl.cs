/*
 * Observation commands: set up for QC and request the almanac or ephemerides, either for all
 * satellites or for one GPS PRN or GLONASS slot.
 */
using IXMETRA.GNSS;

namespace Lorlerix.API.GNSSDevice
{
    public interface IObsControl
    {

        void InitForQC();
        void RequestAlmanac();
        void RequestEphemerides();
        void RequestGPSEphemeris(PRN prn);
        void RequestGlonassEphemeris(Slot slot);

    }

}
