/*
 * Which systems are present: none, GPS, Glonass, or both together.
 */
namespace IXMETRA.IO.NMEA
{
    public enum ConstellationMode
    {
        Empty,
        GPS,
        Glo,
        GPSGlo
    }
}
