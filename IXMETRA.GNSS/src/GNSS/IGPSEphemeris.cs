/*
 * All GPS ephemeris data, one IGPSEphemerisSV per satellite; Contains tests for a PRN and Find
 * fetches by PRN.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGPSEphemeris : System.Collections.Generic.IEnumerable<IGPSEphemerisSV>, System.Collections.IEnumerable, IRegularClass<IGPSEphemeris>, ICloneable, IFlattenable
    {
        bool Contains(PRN prn);
        IGPSEphemerisSV Find(PRN prn);
        int NmrSV { get; }
    }
}
