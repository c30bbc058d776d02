/*
 * Units a broadcast parameter can carry, from dimensionless to radians.
 */
namespace IXMETRA.GNSS
{
    public enum ICDUnits
    {
        DimensionLess,
        Metres,
        MetresRoot,
        Seconds,
        SecondsPerSecond,
        SecondsPerSqSeconds,
        SemiCircle,
        Radian
    }
}
