/*
 * GPS satellite status: the common SV info plus its PRN.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGPSSVInfo : ISVInfo<PRN>, IFlattenable, IRegularClass<ISVInfo<PRN>>, IRegularClass<IGPSSVInfo>, ICloneable
    {
        PRN PRN { get; }
    }
}
