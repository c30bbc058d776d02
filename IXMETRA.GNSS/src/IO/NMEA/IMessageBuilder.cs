/*
 * Builds messages from telegrams whose type Accepts returns true for.
 */
namespace IXMETRA.IO.NMEA
{
    public interface IMessageBuilder
    {
        bool Accepts(string type);
        IMessage Construct(Telegram telegram);
    }
}
