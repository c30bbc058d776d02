namespace Lorlerix.Device.VeltaVel
{
    /// <summary>
    /// PVT solution status codes. 
    /// </summary>
    // Enumerator TYPES
    public enum SolStatus
    {
        /// <summary>
        /// Values follow in sequence from 0, so inserting a member shifts every later value.
        /// </summary>
        solComputed = 0,    // no errors
        insufficientObs,    // not enough satellites to compute solution
        noConvergence,      // Solution is calculated - but has not converged accuratly enough for a valid solution to be output. ' 
        singularity,        // bad geometry
        covTrace,           // too many iterations, i.e. lack of convergence, chi square test variable.
        coldStart,          // not enough DGPS correction or phases
        vhLimit,
        variance,           // Solution is computed - but the calculated standard deviation is too high which is then used to flag a poor solution. Ignore this reference solution type.
        integrityWarning,
        pending,            // when a FIX POSITION command is entered, the receiver computes its own position and determines if the fixed position is valid
        invalidFix,
        unauthorized
    };

    /// <summary>
    /// PVT position types. 
    /// </summary>   
    public enum PosType  // WelteRex IntelliDatum ADVANCED L-Band Position Types
    {
        /// <summary>
        /// Values are sparse and must match the numbers sent by the receiver.
        /// </summary>
        none = 0,                      // No solution
        fixedPos = 1,                  // Position has been fixed by fix position command
        fixedHeight = 2,               // Position has been fixed by fix height/auto command'
        dopplerVelocity = 8,           // the velocity is computed using instantaneous Doppler
        single = 16,                   // Solution calculated using only code and time information with no SingleProcessing corrections applied. The position is computed using a standalone unfiltered algorithm.
        psrDiff = 17,
        waas = 18,                     // WAAS
        propagated = 19,               // This solution contains no new information and the previous epoch's solution is propagated forward.
        omniStar = 20,
        l1Float = 32,                  // This solution uses a float value for the median of the pseudorange double difference. The receiver can use signals from satellites of more than one constellation and a subset of those is used to produce the L1 solution.
        ionoFreeFloat = 33,            // The solution is computed with L1 and L2 signals but without full ambiguity resolution.
        narrowFloat = 34,
        l1Int = 48,                    // Solution computed by the RTK filter where the position was calculated using widelane L1 ambiguities.
        narrowInt = 50,                // A solution where the receiver fully resolves the integer ambiguities to a high level of confidence.
        omniStarHp = 64,
        pppConverging = 68,
        ppp = 69,
        operational = 70,
        warning = 71,
        outOfBounds = 72
    };

    /// <summary>
    /// PVT alert flags.
    /// </summary>
    // Enumerator TYPES
    [System.FlagsAttribute]
    public enum PVTAlertFlag
    {
        /// <summary>
        /// A flags enum whose zero member means no failure bit is set.
        /// </summary>
        IntegrityMonitored = 0,
        IntegrityFailedRAIM = 1,
        IntegrityFailedHPCA = 2,
        GalileoIonoStormActive = 4,
    };

    /// <summary>
    /// Datum upon which the PVT position is based. 
    /// </summary>
    // Enumerator TYPES
    public enum PVTDatum
    {
        WGS84 = 0,
        Galileo = 1,
        PZ9002 = 2,
        UserDatum1 = 250,
        UserDatum2 = 251
    };

    /// <summary> Output error codes for Legacy PVT. </summary>
    // Enumerator TYPES
    public enum PVTError
    {
        /// <summary>
        /// Station blocks whose error byte is anything but NoError are discarded.
        /// </summary>
        NoError = 0,
        NotEnoughMeasurements = 1,
        NotEnoughEphemerides = 2,
        DOPTooLarge = 3,
        SumSqResidsTooLarge = 4,
        NoConvergence = 5,
        NotEnoughMeasAfterOutlierRejection = 6,
        PositionOutputProhibited = 7,
        NotEnoughDiffCorrections = 8,
        BaseStnCoordsNotAvailable = 9,
    };

    /// <summary>
    /// Indicated the solution type. 
    /// </summary>
    // Enumerator TYPES
    public enum PVTSolutionType
    {
        ThreeD = 0,
        TwoD = 1
    };

    /// <summary> Time system of PVT solution.</summary>
    // Enumerator TYPES
    public enum PVTTimeSystem
    {
        GPSTime = 0,
        GalileoTime = 1
    };

    /// <summary>
    /// Bit mask indicating type of corrections which were used to correct measurements in solution.
    /// </summary>
    // Enumerator TYPES
    [System.FlagsAttribute]
    public enum PVTWACorrInfo  // WA = Wide Area
    {
        OrbitAndSatelliteClock = 0,
        Range = 1,
        IonosphericInfo = 2,
        OrbitAccuracyInfo = 4,
        DO229PrecisionApproachActive = 8,
    };
}
