/*
 * Two VTG modes, Default (0) and Old (1).
 */
namespace IXMETRA.IO.NMEA
{
    public enum VTGMode
    {
        Default,
        Old
    }
}
