/*
 * Measurements for every system at once; each per-system property is redeclared with a
 * measurement-set type, hiding the info-set member inherited from IConstellation.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGNSSMeasSet : IRegularClass<IGNSSMeasSet>, IConstellation, IRegularClass<IConstellation>, ICloneable, IFlattenable
    {
        IGPSMeasSet GPS { get; }
        IGlonassMeasSet Glonass { get; }
        IGalileoMeasSet Galileo { get; }
        IBeidouMeasSet Beidou { get; }
        IQZSSMeasSet QZSS { get; }
    }
}
