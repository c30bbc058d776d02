/*
 * Glonass satellite status: the common SV info plus its Slot.
 */
using System;
namespace IXMETRA.GNSS
{
    public interface IGlonassSVInfo : ISVInfo<Slot>, IFlattenable, IRegularClass<ISVInfo<Slot>>, IRegularClass<IGlonassSVInfo>, ICloneable
    {
        Slot Slot { get; }
    }
}
