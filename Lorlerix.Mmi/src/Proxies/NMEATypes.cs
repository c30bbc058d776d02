/*
 * Declares the message callback and the enumerations that describe NMEA output: ports, the two
 * sub-streams, message types, PPP DQI levels and connection status.
 */
namespace Lorlerix.Mmi.Proxies
{
    public delegate void NMEAMessageHandler(string msg);

    public enum NMEAPORT
    {
        LD5 = 1,
        LD6 = 3,
    }

    public enum NMEASub
    {
        NMEAa = 0,
        NMEAb = 1,
    }

    /// <summary>
    /// None has the last value, 13, and follows every real type.
    /// </summary>
    public enum NMEAType
    {
        GGA = 0,
        GLL = 1,
        VTG = 2,
        ZDA = 3,
        GST = 4,
        GSA = 5,
        GSV = 6,
        GRS = 7,
        RMC = 8,
        UKOOA = 9,
        HDT = 10,
        GPGSV = 11,
        GLGSV = 12,
        None = 13,
    }

    public enum PPPDQI
    {
        Mode1 = 2,
        Nominal = 5,
        /// <summary>
        /// Mode2 shares the value 5 with Nominal, so the two compare equal and converting 5 to text
        /// may give either name.
        /// </summary>
        Mode2 = 5,
    }

    internal enum StatusCode
    {
        NotConnected = 0,
        NoData = 1,
        Data = 2,
    }
}
