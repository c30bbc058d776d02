/*
 * An NMEA message with a type and talker that builds a Telegram through CreateTelegram.
 */
using System;
namespace IXMETRA.IO.NMEA
{
    public interface IMessage
    {
        string Type { get; }
        string Talker { get; }
        Telegram CreateTelegram();
    }
}
