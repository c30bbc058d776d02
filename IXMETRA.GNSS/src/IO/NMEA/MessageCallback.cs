/*
 * Callback type that receives one NMEA message.
 */
namespace IXMETRA.IO.NMEA
{
    public delegate void MessageCallback(IMessage message);
}
