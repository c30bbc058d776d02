/*
 * Callback type that receives one NMEA telegram.
 */
namespace IXMETRA.IO.NMEA
{
    public delegate void TelegramCallback(Telegram telegram);
}
