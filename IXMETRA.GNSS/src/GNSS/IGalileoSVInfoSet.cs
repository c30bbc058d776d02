/*
 * Enumerable set of Galileo satellite infos, read by position through GetSV or looked up by PRN
 * with Find.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGalileoSVInfoSet : System.Collections.Generic.IEnumerable<IGalileoSVInfo>, System.Collections.IEnumerable, IFlattenable, IRegularClass<IGalileoSVInfoSet>, ICloneable
    {
        int NmrSV { get; }
        IGalileoSVInfo GetSV(int i);
        int Find(PRN prn);
    }
}
