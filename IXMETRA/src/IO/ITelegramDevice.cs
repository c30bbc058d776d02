/*
 * A device that sends telegrams and raises events for telegrams received and sent.
 */
namespace IXMETRA.IO
{

public delegate void TelegramHandler(Telegram telegram);

public interface ITelegramDevice
{
    event TelegramHandler   TelegramReceived;
    
    event TelegramHandler       TelegramSent;
    
    void SendTelegram(Telegram telegram);
}

}
