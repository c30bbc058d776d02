/*
 * Enumerable set of Glonass satellite infos, read by position through GetSV or looked up by Slot
 * with Find.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGlonassSVInfoSet : System.Collections.Generic.IEnumerable<IGlonassSVInfo>, System.Collections.IEnumerable, IFlattenable, IRegularClass<IGlonassSVInfoSet>, ICloneable
    {
        int NmrSV { get; }
        IGlonassSVInfo GetSV(int i);
        int Find(Slot slot);
    }
}
