/*
 * Indexable, enumerable list of Galileo measurements, with NmrMeas giving their count.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGalileoMeasList : IFlattenable, IRegularClass<IGalileoMeasList>, ICloneable, IArray<IGalileoMeas>, System.Collections.Generic.IEnumerable<IGalileoMeas>, System.Collections.IEnumerable
    {
        int NmrMeas { get; }
    }
}
