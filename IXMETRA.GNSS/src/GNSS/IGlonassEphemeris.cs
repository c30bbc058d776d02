/*
 * All Glonass ephemeris data, one IGlonassEphemerisSV per slot, found by slot through Find and
 * Contains or by position through GetSV; it is also an IGlonassCalculator.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGlonassEphemeris : System.Collections.Generic.IEnumerable<IGlonassEphemerisSV>, System.Collections.IEnumerable, IRegularClass<IGlonassEphemeris>, ICloneable, IFlattenable, IGlonassCalculator
    {
        int NmrSV { get; }
        IGlonassEphemerisSV Find(Slot slot);
        bool Contains(Slot slot);
        IGlonassEphemerisSV GetSV(int i);
    }
}
