/*
 * Constellations used for a position; GPS and GPS_GLONASS alias earlier values, while GPS_BEIDOU
 * follows MultiConst as 5.
 */
namespace Lorlerix.API
{
    public enum PositionConstellation
    {

        NotApplicable,
        GPSOnly,
        GPSGlonass,
        GlonassOnly,
        MultiConst,
        // Names used by 014.
        GPS_BEIDOU,
        GPS_GLONASS_BEIDOU,
        GPS = GPSOnly,
        GPS_GLONASS = GPSGlonass

    }

}
