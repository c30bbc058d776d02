/*
 * Ephemeris records for one GPS satellite as an array of IGPSEphemeride, with Current exposing one
 * record and HasEphemeris and IsHealthy summarising it.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGPSEphemerisSV : IArray<IGPSEphemeride>, System.Collections.Generic.IEnumerable<IGPSEphemeride>, System.Collections.IEnumerable, IRegularClass<IGPSEphemerisSV>, ICloneable, IFlattenable
    {
        PRN PRN { get; }
        bool IsHealthy { get; }
        bool HasEphemeris { get; }
        IGPSEphemeride Current { get; }
    }
}
