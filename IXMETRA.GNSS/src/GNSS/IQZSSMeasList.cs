/*
 * Indexable, enumerable list of QZSS measurements, with NmrMeas giving their count.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IQZSSMeasList : IFlattenable, IRegularClass<IQZSSMeasList>, ICloneable, IArray<IQZSSMeas>, System.Collections.Generic.IEnumerable<IQZSSMeas>, System.Collections.IEnumerable
    {
        int NmrMeas { get; }
    }
}
