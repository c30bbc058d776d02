/*
 * Satellite status for the whole sky, split into GPS, Glonass, Galileo, BeiDou and QZSS sets, plus
 * Other keyed by plain int.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IConstellation : IFlattenable, IRegularClass<IConstellation>, ICloneable
    {
        IGPSSVInfoSet GPS { get; }
        IGlonassSVInfoSet Glonass { get; }
        IGalileoSVInfoSet Galileo { get; }
        IBeidouSVInfoSet Beidou { get; }
        IQZSSSVInfoSet QZSS { get; }
        SVInfoSet<int> Other { get; }
    }
}
