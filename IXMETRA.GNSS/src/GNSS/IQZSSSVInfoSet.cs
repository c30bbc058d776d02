/*
 * Enumerable set of QZSS satellite infos, read by position through GetSV or looked up by PRN.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IQZSSSVInfoSet : System.Collections.Generic.IEnumerable<IQZSSSVInfo>, System.Collections.IEnumerable, IFlattenable, IRegularClass<IQZSSSVInfoSet>, ICloneable
    {
        int NmrSV { get; }
        IQZSSSVInfo GetSV(int i);
        int Find(PRN prn);
    }
}
