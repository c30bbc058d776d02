/*
 * Callback type that receives one RTCM message.
 */
namespace IXMETRA.IO.RTCM
{
    public delegate void RTCMMessageHandler(Message message);
}
