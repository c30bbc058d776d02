/*
 * QZSS satellite status: the common SV info plus its PRN.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IQZSSSVInfo : ISVInfo<PRN>, IFlattenable, IRegularClass<ISVInfo<PRN>>, IRegularClass<IQZSSSVInfo>, ICloneable
    {
        PRN PRN { get; }
    }
}
