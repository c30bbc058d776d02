namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// Satellite infromation status. 
    /// </summary>
    /// <remarks>
    /// Status codes identifying these tracked satellites observations so that they can be excluded 
    /// from use in positioning algorithms. 
    /// </remarks>
    // Enumerator TYPES
    public enum eObsStatus
    {
        /// <summary>
        /// Implicit values restart after each explicit one. misclosure is 7 and noIonoCorr is 16.
        /// </summary>
        good,                   // This observation has no known problems
        badHealth,              // The SVs health indicates a problem with this observation
        oldephemeris,           // A parameter used in the creation of this observation was over 30 minutes or 4 hours old
        elevationError = 6,     // This SVs elevation is lower than the set PVT Elevation Masks, SET PVTELEVMASK and SET SATELLITECONFIG.  (SetSatelliteConfig in SOL_BioSatInfo)
        misclosure,             // This observation has too much of a range residual
        noDiffCorr,             // No corresponding correction in the Base Station data
        noEphemeris,            // No ephemeris information for this SV
        invalidIode,            // Different ephemeris data sets are being used for correction data and the PVT ephemeris
        lockedOut,              // The SV is locked out
        lowPower,               // The signal power is too low with too much message degradation
        obsl2,                  // This observation is of the secondary frequency
        unknown = 15,
        noIonoCorr,             // Ionospheric correction is unavailable or unknown
        notUsed,                // Internally excluded
        obsl1,                  // This observation is of the primary frequency
        obse1,                  // Galileo ranging observation in the primary frequency
        obsl5,                  // GPS ranging observation in the SPS primary frequency
        obse5,                  // Galileo ranging observation in the ALT-BOC carrier
        obsb2,                  // This observation is of the 3rd frequency.
        obsb1,                  // BEIDOU ranging observation in the primary frequency.
        /// <summary>
        /// Explicit because values 23 and 24 are skipped.
        /// </summary>
        noSignalMatch = 25,     // signal is not in the currently selected signal combination.
        supplementary,          // carrier phase observation with only supplementary correction had been applied (SBAS L5, QZSS L5, Galileo E5b,alt-BOC)
        na = 99,                // not using any measurements for this SV (disqualified due to satellite mask angles or QZSS)
        badIntegrity = 100,     // SV satellite is marked as unhealthy
        lossOfLock,             // loss of lock of SV (this indicator becomes a cycle reset in future)
        noAmbiguity             // cycle reset (no ambiguity resolved for this integer Carrier phase obseravtion)
    };

    /// <summary>
    /// Signal noise errors. 
    /// </summary>
    // Enumerator TYPES
    public enum eCorrelationType  // This is used for determining Signal Noise measurements, avoiding multi-path reflection errors.
    {
        na = 0,
        stdCorr = 1,
        narrowCorr = 2,
        rsrvd = 3,
        PAC = 4,
    };

    /// <summary>
    /// Types of satellite navigation system. 
    /// </summary>
    // Enumerator TYPES
    public enum eSatSystem
    {
        gps = 0,
        glonass = 1,
        sbas = 2,
        galileo = 5,
        beiDou = 6,
        qzss = 7,
        /// <summary>
        /// none is 31, while all is 0x20, which is 32.
        /// </summary>
        none = 31,
        all = 0x20,
    };

    /// <summary>
    /// Status codes for tracked satellite.
    /// </summary>
    // Enumerator TYPES
    public enum eTrackState
    {
        idle,
        skySearch,
        wideBandPullIn,
        narrowBandPullIn,
        PLL,
        chnlSteer = 6,
        FLL = 7,
        chnlAlign = 9,
        codeSearch,
        aidPLL,
    };

    /// <summary>
    /// Status codes for tracked SV channel status message.
    /// </summary>
    public enum eChTrackStatusMasks
    {
        /// <summary>
        /// Masks for fields of the channel status word. Shift the masked value right by the mask's
        /// low bit to get the field.
        /// </summary>
        trackstate = 0x1f,
        svChNo = 0x1F << 5,
        plf = 0x1 << 10,    // subframe information
        parKnown = 0x1 << 11,
        codeLock = 0x1 << 12,    //This bit was labelled PRN Lock, but the phase lock loop is what we use to determine this.
        corrType = 0x7 << 13,
        satSyst = 0x7 << 16,
        grouping = 0x1 << 20,    // tells which channels may not track together
        sigType = 0x1F << 21,
        fec = 0x1 << 26,
        primL1Ch = 0x1 << 27,
        cfMeas = 0x1 << 28,
        prnLock = 0x1 << 30,
    };
}
