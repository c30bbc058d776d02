/*
 * Splits listening to received and sent messages from IDeviceDirect, which also lets a caller send
 * a message.
 */
namespace Lorlerix.API.Device
{
    public interface IDeviceListener
    {

        event MessageHandler MessageReceived;
        event MessageHandler MessageSent;

    }

    public interface IDeviceDirect : IDeviceListener
    {

        void SendMessage(IMessage message);

    }

}
