/*
 * Where satellite info came from; Unknown is 255, apart from the others.
 */
namespace IXMETRA.GNSS
{
    public enum InfoSource
    {
        Almanac = 1,
        Ephemeris = 2,
        Unknown = 255
    }
}
