namespace Lorlerix.Device.VeltaVel
{
    /// <summary>Lorlerix Standard Solution - the fusion of the Worldwide and Standard solutions to enable continuous high quality.</summary>
    // Enumerator TYPES
    public enum LorlerixSolStatus
    {
        /// <summary>
        /// Declared order gives GOOD 0, SETTLING 1 and BAD 2.
        /// </summary>
        GOOD = 0, // GOOD Lorlerix Standard corrections are in use.  
        SETTLING, // SETTLING Worldwide corrections are in use until Lorlerix Standard corrections are validated.  
        BAD, // BAD UNCORRECTED solution is computed as no Worldwide or Lorlerix Standard corrections are available.  
    };

    /// <summary>Lorlerix Solution types.</summary>
    // Enumerator TYPES
    public enum LorlerixSolType
    {
        UNKNOWN = 0, // UNKNOWN solution.  
        UNCORRECTED, // UNCORRECTED single point solution.  
        DIFFERENTIAL = 2, // DIFFERENTIAL single point solution.  
        SBAS = 4, // SBAS corrections.  
        /// <summary>
        /// These values follow from SBAS = 4: STANDARD is 5, RTK 6, ULTRA 7 and APEX 8.
        /// </summary>
        STANDARD, // Lorlerix Standard corrections.  
        RTK, // CORS+ Lorlerix Precise.  
        ULTRA, // ULTRA Lorlerix Precise.  
        APEX, // Lorlerix Precise APEX.    
    };

    // Enumerator TYPES
    public enum LorlerixSystemType
    {
        /// <summary>
        /// Values mirror eSatSystem, with -1 added for no system.
        /// </summary>
        NONE = -1,
        GPS = 0,
        GLONASS = 1,
        SBAS = 2,
        GALILEO = 5,
        BEIDOU = 6,
        QZSS = 7,
    };
}
