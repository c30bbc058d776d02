/*
 * Indexable, enumerable list of Glonass measurements, with NmrMeas giving their count.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGlonassMeasList : IFlattenable, IRegularClass<IGlonassMeasList>, ICloneable, IArray<IGlonassMeas>, System.Collections.Generic.IEnumerable<IGlonassMeas>, System.Collections.IEnumerable
    {
        int NmrMeas { get; }
    }
}
