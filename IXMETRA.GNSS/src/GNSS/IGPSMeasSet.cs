using System;
namespace IXMETRA.GNSS
{
    /// <summary>
    /// Every GPS measurement of one epoch, split by frequency, listed whole, and grouped per
    /// satellite.
    /// </summary>
    public interface IGPSMeasSet : IRegularClass<IGPSMeasSet>, IConstellation, IFlattenable, IRegularClass<IConstellation>, ICloneable
    {
        IGPSMeasList CA { get; }
        bool HasCA { get; }
        bool HasL1 { get; }
        bool HasL2 { get; }
        IGPSMeasList L1 { get; }
        IGPSMeasList L2 { get; }
        GPSTime GPSTime { get; }
        IGPSMeasList All { get; }
        IGPSMeasSVList SV { get; }
        /// <summary>
        /// Returns the index of the PRN in SV, or -1 if it is absent.
        /// </summary>
        int Find(PRN prn);
    }
}
