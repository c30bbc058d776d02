namespace Lorlerix.API.NMEAFilter
{
    /// <summary>
    /// Receiver message types.
    /// </summary>
    public enum NMEAType
    {
        /// <summary>
        /// Time, position and fixed data.
        /// </summary>
        GGA = 0,
        /// <summary>
        /// Geographical position - latitude/longitude.
        /// </summary>
        GLL = 1,
        /// <summary>
        /// Track made good and ground speed.
        /// </summary>
        VTG = 2,
        /// <summary>
        /// Time & Date - UTC + Current Date.
        /// </summary>
        ZDA = 3,
        /// <summary>
        /// NMEA message type.
        /// </summary>
        GST = 4,
        /// <summary>
        /// GPS DOP and Active Satellites.
        /// </summary>
        GSA = 5,
        /// <summary>
        /// Satellites in view.
        /// </summary>
        GSV = 6,
        /// <summary>
        /// GPS range residuals.
        /// </summary>
        GRS = 7,
        /// <summary>
        /// NMEA message type.
        /// </summary>
        RMC = 8,
        /// <summary>
        /// Heading O.K & Heading true.
        /// </summary>
        HDT = 9,
        /// <summary>
        /// NMEA message type.
        /// </summary>
        GPGSV = 10,
        /// <summary>
        /// Nmea message is for internal purpose, not the true messagetype.
        /// </summary>
        GLGSV = 11,
        /// <summary>
        /// None marks the absence of a message type. GPGSV and GLGSV give separate values for GPS
        /// and GLONASS satellites in view.
        /// </summary>
        None = 12
    };

    /// <summary>
    /// NMEA Message sub-types
    /// </summary>
    public enum NMEASub { NMEAa, NMEAb };
}//namespace 
