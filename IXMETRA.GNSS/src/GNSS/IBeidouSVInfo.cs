/*
 * BeiDou satellite status: the common SV info plus its PRN.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IBeidouSVInfo : ISVInfo<PRN>, IFlattenable, IRegularClass<ISVInfo<PRN>>, IRegularClass<IBeidouSVInfo>, ICloneable
    {
        PRN PRN { get; }
    }
}
