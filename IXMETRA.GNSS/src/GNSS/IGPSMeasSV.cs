/*
 * One GPS satellite's measurements: its status info keyed by PRN, plus an indexable, enumerable
 * list of its per-frequency measurements, reached by index, by frequency or through the CA, L1 and
 * L2 shortcuts.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGPSMeasSV : IRegularClass<IGPSMeasSV>, IGPSSVInfo, ISVInfo<PRN>, IFlattenable, IRegularClass<ISVInfo<PRN>>, IRegularClass<IGPSSVInfo>, ICloneable, IArray<IGPSMeas>, System.Collections.Generic.IEnumerable<IGPSMeas>, System.Collections.IEnumerable
    {
        IGPSMeas CA { get; }
        IGPSMeas FindFreqy(GPSFreqy freq);
        GPSMeasSVInfo Info { get; }
        bool HasInfo { get; }
        IGPSMeasList Meas { get; }
        IGPSMeas L1 { get; }
        IGPSMeas L2 { get; }
        IGPSMeas GetMeas(int i);
        int NmrMeas { get; }
    }
}
