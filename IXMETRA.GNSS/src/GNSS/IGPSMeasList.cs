/*
 * Indexable, enumerable list of GPS measurements, with NmrMeas giving their count.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGPSMeasList : IFlattenable, IRegularClass<IGPSMeasList>, ICloneable, IArray<IGPSMeas>, System.Collections.Generic.IEnumerable<IGPSMeas>, System.Collections.IEnumerable
    {
        int NmrMeas { get; }
    }
}
