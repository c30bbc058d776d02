/*
 * One Galileo satellite's measurements: its status info keyed by PRN, plus an indexable,
 * enumerable list of its per-frequency measurements, reached by index, by frequency through
 * FindFreqy, or through the CA, L1 and L2 shortcuts.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGalileoMeasSV : IRegularClass<IGalileoMeasSV>, IGalileoSVInfo, ISVInfo<PRN>, IFlattenable, IRegularClass<ISVInfo<PRN>>, IRegularClass<IGalileoSVInfo>, ICloneable, IArray<IGalileoMeas>, System.Collections.Generic.IEnumerable<IGalileoMeas>, System.Collections.IEnumerable
    {
        IGalileoMeas CA { get; }
        IGalileoMeas FindFreqy(GPSFreqy freq);
        GalileoMeasSVInfo Info { get; }
        bool HasInfo { get; }
        IGalileoMeasList Meas { get; }
        IGalileoMeas L1 { get; }
        IGalileoMeas L2 { get; }
        IGalileoMeas GetMeas(int i);
        int NmrMeas { get; }
    }
}
