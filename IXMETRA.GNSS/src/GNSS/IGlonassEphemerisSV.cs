/*
 * Ephemeris records for one Glonass slot as an array of IGlonassEphemeride, read by position
 * through GetEphem or by slot through FindEphem; Current exposes one record and HasEphemeris
 * summarises the satellite.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGlonassEphemerisSV : IRegularClass<IGlonassEphemerisSV>, ICloneable, IFlattenable, IArray<IGlonassEphemeride>, System.Collections.Generic.IEnumerable<IGlonassEphemeride>, System.Collections.IEnumerable
    {
        Slot Slot { get; }
        IGlonassEphemeride FindEphem(Slot slot);
        IGlonassEphemeride GetEphem(int i);
        bool HasEphemeris { get; }
        IGlonassEphemeride Current { get; }
        int NmrEphem { get; }
    }
}
