/*
 * Galileo satellite status: the common SV info plus its PRN.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGalileoSVInfo : ISVInfo<PRN>, IFlattenable, IRegularClass<ISVInfo<PRN>>, IRegularClass<IGalileoSVInfo>, ICloneable
    {
        PRN PRN { get; }
    }
}
