/*
 * Flag enum of GPS and GLONASS signal bits, combinable with bitwise OR.
 */
namespace Lorlerix.Device.VeltaVel
{
    // Enumerator TYPES
    [System.FlagsAttribute]
    public enum eGpsGloSigMask
    {
        gpsL1 = 0x0,
        gpsL2 = 0x2,
        gpsL5 = 0x4,
        gloL1 = 0x10,
        gloL2 = 0x20,
    };
}
