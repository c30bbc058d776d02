namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Welterex satellite systems.
    /// </summary>
    public enum SVConstellation
    {
        /// <summary>Signal is not identified.</summary>
        Unknown,
        /// <summary>Signal was received from a GPS satellite.</summary>
        GPS,
        /// <summary>Signal was received from a GLONASS satellite.</summary>
        Glonass, 
        /// <summary>Signal was received from a Galileo satellite.</summary>
        Galileo, 
        /// <summary>Signal was received from a static SBAS satellite.</summary> 
        SBAS
    };

    public enum SignalType
    {
        /// <summary>
        /// Codes must match the receiver's signal values exactly.
        /// </summary>
        GPSL1CA = 0x21,
        GPSL2Y = 0x44,
        GPSL2C = 0x45,
        GPSL2P = 0x46,
        GPSL5 = 0x67,
        //
        GLOL1CA = 0x881,
        GLOL1P = 0x882,
        GLOL2CA = 0x8A3,
        GLOL2P = 0x8A4,
        //
        BDSB1D1 = 0x3181,
        BDSB1D2 = 0x3182,
        BDSB2D1 = 0x3203,
        BDSB2D2 = 0x3204,
        SBASL1 = 0x1021,
        SBASL5 = 0x1062,
        GALE1 = 0x28C1,
        GALE1TEST = 0x28C6,
        GALE5A = 0x28E2,
        GALE5ATEST = 0x28E7,
        GALE5B = 0x2903,
        GALE5BTEST = 0x2908,
        GALALTBOC = 0x2924,
        GALALTBOCTEST = 0x2929,
        QZSSL1CA = 0x39A1,
        QZSSL2C = 0x39C3,
        QZSSL5 = 0x39E4,
        /// <summary>
        /// Sits numerically between the GPS and GLONASS codes, so range checks cannot tell unknown
        /// signals apart.
        /// </summary>
        UNKNOWN = 0x29A,
    }

    /// <summary>
    /// Single-bit masks of a status word, bit 0 to bit 5.
    /// </summary>
    [System.Flags]
    public enum Bits
    {
        bit0 = 1, bit1 = 2, bit2 = 4, bit3 = 8, bit4 = 16, bit5 = 32
    }
}
