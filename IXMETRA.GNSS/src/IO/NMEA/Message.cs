/*
 * Wraps a parsed NMEA telegram, exposes its type and talker through overridable properties, and
 * hands back that same telegram instance when asked to create one.
 */
using System;
using IXMETRA.IO;

namespace IXMETRA.IO.NMEA
{
/// <summary>
/// A simple base class for NMEA message handling.
/// </summary>
public class Message : IMessage
{
    private Telegram telegram;

    public Message(Telegram _telegram)
    {
        telegram=_telegram;
    }

    public virtual string Type {get {return telegram.Type;}}
    public virtual string Talker {get {return telegram.Talker;}}
    public Telegram TheTelegram {get {return telegram;}}

    public virtual Telegram CreateTelegram()
    {
        return telegram;
    }
}
}
