/*
 * One Glonass ephemeris record for a slot: position, clock, status and M data stamped with ToI. It
 * compares itself with another record through HasTheSameBody, IsTheSame and TbDifference, and
 * IsTooOld checks its age against a given time.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGlonassEphemeride : IRegularClass<IGlonassEphemeride>, ICloneable, IFlattenable
    {
        Slot Slot { get; }
        GPSTime ToI { get; }
        GlonassPosn Posn { get; }
        GlonassClock Clock { get; }
        GlonassStatus Status { get; }
        GlonassM M { get; }
        bool HasTheSameBody(IGlonassEphemeride ephem);
        bool IsTheSame(IGlonassEphemeride ephem);
        System.TimeSpan TbDifference(IGlonassEphemeride ephem);
        bool IsTooOld(GPSTime when);
    }
}
