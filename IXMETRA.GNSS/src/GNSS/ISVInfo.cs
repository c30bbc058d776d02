/*
 * Status of one satellite of any system, keyed by an Ident of type T, which is PRN or Slot in the
 * shown interfaces. Each of its eleven boolean properties has a like-named bit in SVInfoFlags, for
 * example IsTracked and Tracked. Elevation, azimuth and SNR on two bands complete the record.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface ISVInfo<T> : IFlattenable, IRegularClass<ISVInfo<T>>, ICloneable
    {
        bool IsTracked { get; }
        bool IsUsed { get; }
        bool HasPosition { get; }
        bool HasSNR { get; }
        bool HasSNRL2 { get; }
        bool BelowMask { get; }
        bool Unhealthy { get; }
        bool Disabled { get; }
        bool HasCA { get; }
        bool HasL1 { get; }
        bool HasL2 { get; }
        string StatusDesc { get; }
        T Ident { get; }
        SAngle Elev { get; }
        SAngle Azi { get; }
        double SNR { get; }
        double SNR_L2 { get; }
    }
}
