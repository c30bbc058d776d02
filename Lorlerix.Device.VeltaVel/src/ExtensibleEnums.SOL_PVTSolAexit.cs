/*
 * Enums for the DOP time system, clock status and geodetic field index, each member given an
 * explicit number.
 */
namespace Lorlerix.Device.VeltaVel
{
    // Enumerator TYPES
    public enum eDopTimeSystem
    {
        gps = 0,
        glonass = 1,
        galileo = 2,
        beidou = 3,
        auto = 99,
    };

    // Enumerator TYPES
    public enum eClockStatus
    {
        valid = 0,
        converging = 1,
        iterating = 2,
        invalid = 3,
        error = 4,
    };

    // Enumerator TYPES
    public enum eGeoField
    {
        lat = 0,
        lon = 1,
        alt = 2,
    };
}
