/*
 * Groups QZSS measurements taken at one GPSTime: all of them, per-band lists with Has flags for
 * CA, L1 and L2, and per-satellite views through SV.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IQZSSMeasSet : IRegularClass<IQZSSMeasSet>, IConstellation, IFlattenable, IRegularClass<IConstellation>, ICloneable
    {
        IQZSSMeasList CA { get; }
        bool HasCA { get; }
        bool HasL1 { get; }
        bool HasL2 { get; }
        IQZSSMeasList L1 { get; }
        IQZSSMeasList L2 { get; }
        GPSTime GPSTime { get; }
        IQZSSMeasList All { get; }
        IQZSSMeasSVList SV { get; }
    }
}
