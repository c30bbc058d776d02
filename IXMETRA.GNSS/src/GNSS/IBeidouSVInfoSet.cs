/*
 * Enumerable set of BeiDou satellite infos, read by position through GetSV or looked up by PRN
 * with Find.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IBeidouSVInfoSet : System.Collections.Generic.IEnumerable<IBeidouSVInfo>, System.Collections.IEnumerable, IFlattenable, IRegularClass<IBeidouSVInfoSet>, ICloneable
    {
        int NmrSV { get; }
        IBeidouSVInfo GetSV(int i);
        int Find(PRN prn);
    }
}
