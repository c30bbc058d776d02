/*
 * Groups Galileo measurements taken at one GPSTime: all of them, per-band lists with Has flags for
 * CA, L1 and L2, and per-satellite views through SV.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGalileoMeasSet : IRegularClass<IGalileoMeasSet>, IConstellation, IFlattenable, IRegularClass<IConstellation>, ICloneable
    {
        IGalileoMeasList CA { get; }
        bool HasCA { get; }
        bool HasL1 { get; }
        bool HasL2 { get; }
        IGalileoMeasList L1 { get; }
        IGalileoMeasList L2 { get; }
        GPSTime GPSTime { get; }
        IGalileoMeasList All { get; }
        IGalileoMeasSVList SV { get; }
    }
}
