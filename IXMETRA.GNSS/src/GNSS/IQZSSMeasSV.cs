/*
 * One QZSS satellite's measurements: its status info keyed by PRN, plus an indexable, enumerable
 * list of its per-frequency measurements, reached by index, by frequency or through the CA, L1 and
 * L2 shortcuts.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IQZSSMeasSV : IRegularClass<IQZSSMeasSV>, IQZSSSVInfo, ISVInfo<PRN>, IFlattenable, IRegularClass<ISVInfo<PRN>>, IRegularClass<IQZSSSVInfo>, ICloneable, IArray<IQZSSMeas>, System.Collections.Generic.IEnumerable<IQZSSMeas>, System.Collections.IEnumerable
    {
        IQZSSMeas CA { get; }
        IQZSSMeas FindFreqy(GPSFreqy freq);
        QZSSMeasSVInfo Info { get; }
        bool HasInfo { get; }
        IQZSSMeasList Meas { get; }
        IQZSSMeas L1 { get; }
        IQZSSMeas L2 { get; }
        IQZSSMeas GetMeas(int i);
        int NmrMeas { get; }
    }
}
