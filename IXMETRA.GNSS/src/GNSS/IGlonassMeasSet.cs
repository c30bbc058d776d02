using System;
namespace IXMETRA.GNSS
{
    /// <summary>
    /// Every GLONASS measurement of one epoch, split by frequency, listed whole, and grouped per
    /// satellite.
    /// </summary>
    public interface IGlonassMeasSet : IRegularClass<IGlonassMeasSet>, IConstellation, IFlattenable, IRegularClass<IConstellation>, ICloneable
    {
        IGlonassMeasList CA { get; }
        bool HasCA { get; }
        bool HasL1 { get; }
        bool HasL2 { get; }
        IGlonassMeasList L1 { get; }
        IGlonassMeasList L2 { get; }
        /// <summary>
        /// The epoch is stamped in GPS time.
        /// </summary>
        GPSTime GPSTime { get; }
        IGlonassMeasList All { get; }
        IGlonassMeasSVList SV { get; }
        /// <summary>
        /// Returns the index of the slot in SV, or -1 if it is absent.
        /// </summary>
        int Find(Slot slot);
    }
}
