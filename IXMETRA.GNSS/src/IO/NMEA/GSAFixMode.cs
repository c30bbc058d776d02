/*
 * GSA fix mode; NotPresent is 0, then NoFix 1, Fix2D 2, Fix3D 3.
 */
namespace IXMETRA.IO.NMEA
{
    public enum GSAFixMode
    {
        NotPresent = 0,
        NoFix,
        Fix2D,
        Fix3D
    }
}
