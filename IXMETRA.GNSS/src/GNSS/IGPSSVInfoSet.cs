/*
 * Enumerable set of GPS satellite infos, read by position through GetSV or looked up by PRN.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGPSSVInfoSet : System.Collections.Generic.IEnumerable<IGPSSVInfo>, System.Collections.IEnumerable, IFlattenable, IRegularClass<IGPSSVInfoSet>, ICloneable
    {
        int NmrSV { get; }
        IGPSSVInfo GetSV(int i);
        int Find(PRN prn);
    }
}
