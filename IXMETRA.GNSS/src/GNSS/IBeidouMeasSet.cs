/*
 * Groups BeiDou measurements taken at one GPSTime: all of them, per-band lists with Has flags for
 * CA, L1 and L2, and per-satellite views through SV.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IBeidouMeasSet : IRegularClass<IBeidouMeasSet>, IConstellation, IFlattenable, IRegularClass<IConstellation>, ICloneable
    {
        IBeidouMeasList CA { get; }
        bool HasCA { get; }
        bool HasL1 { get; }
        bool HasL2 { get; }
        IBeidouMeasList L1 { get; }
        IBeidouMeasList L2 { get; }
        GPSTime GPSTime { get; }
        IBeidouMeasList All { get; }
        IBeidouMeasSVList SV { get; }
    }
}
