/*
 * One Glonass satellite's measurements: its status info keyed by Slot, plus an indexable,
 * enumerable list of its per-frequency measurements, reached by index, by GlonassFrequency or
 * through the CA, L1 and L2 shortcuts; Channel is guarded by HasChannel.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGlonassMeasSV : IRegularClass<IGlonassMeasSV>, IGlonassSVInfo, ISVInfo<Slot>, IFlattenable, IRegularClass<ISVInfo<Slot>>, IRegularClass<IGlonassSVInfo>, ICloneable, IArray<IGlonassMeas>, System.Collections.Generic.IEnumerable<IGlonassMeas>, System.Collections.IEnumerable
    {
        IGlonassMeas CA { get; }
        IGlonassMeas FindFreqy(GlonassFrequency freq);
        bool HasChannel { get; }
        int Channel { get; }
        GlonassMeasSVInfo Info { get; }
        bool HasInfo { get; }
        IGlonassMeasList Meas { get; }
        IGlonassMeas L1 { get; }
        IGlonassMeas L2 { get; }
        IGlonassMeas GetMeas(int i);
        int NmrMeas { get; }
    }
}
