/*
 * Satellite status bit flags, one bit each; for example, Tracked, Used and CA together give 0x1 +
 * 0x2 + 0x100 = 0x103.
 */
using System;
namespace IXMETRA.GNSS
{
    [Flags]
    public enum SVInfoFlags
    {
        None = 0,
        Tracked = 0x1,
        Used = 0x2,
        Position = 0x4,
        SNR = 0x8,
        SNRL2 = 0x10,
        BelowMask = 0x20,
        Unhealthy = 0x40,
        Disabled = 0x80,
        CA = 0x100,
        L1 = 0x200,
        L2 = 0x400
    }
}
