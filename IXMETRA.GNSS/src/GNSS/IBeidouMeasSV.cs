/*
 * One BeiDou satellite's measurements: the satellite's status info keyed by PRN, and also an
 * indexable, enumerable list of its per-frequency measurements, reached by index, by frequency or
 * through the CA, L1 and L2 shortcuts.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IBeidouMeasSV : IRegularClass<IBeidouMeasSV>, IBeidouSVInfo, ISVInfo<PRN>, IFlattenable, IRegularClass<ISVInfo<PRN>>, IRegularClass<IBeidouSVInfo>, ICloneable, IArray<IBeidouMeas>, System.Collections.Generic.IEnumerable<IBeidouMeas>, System.Collections.IEnumerable
    {
        IBeidouMeas CA { get; }
        IBeidouMeas FindFreqy(GPSFreqy freq);
        BeidouMeasSVInfo Info { get; }
        bool HasInfo { get; }
        IBeidouMeasList Meas { get; }
        IBeidouMeas L1 { get; }
        IBeidouMeas L2 { get; }
        IBeidouMeas GetMeas(int i);
        int NmrMeas { get; }
    }
}
