/*
 * Wraps another IDeviceDirect so that its sent and received message notifications are re-raised
 * through the local Timer. Each device event wraps the message in a new StdMessage and passes it
 * to localTimer.Call, which then runs OnMessageSent or OnMessageReceived to raise this object's
 * own events. SendMessage goes straight to the wrapped device on the caller's thread.
 */
using IXMETRA;
using Lorlerix.API.Device;

namespace Lorlerix.API.GNSSDevice
{
    public class ThreadedDeviceDirect : IDeviceDirect
    {
        public ThreadedDeviceDirect(IDeviceDirect _device, Timer deviceTimer, Timer localTimer)
        {
            localThread = localTimer;

            device = _device;
            device.MessageReceived += new MessageHandler(HandleDeviceMessageReceived);
            device.MessageSent += new MessageHandler(HandleDeviceMessageSent);
        }

        private void HandleDeviceMessageSent(IMessage message)
        {
            localThread.Call<StdMessage>(OnMessageSent, new StdMessage(message));
        }

        private void HandleDeviceMessageReceived(IMessage message)
        {
            localThread.Call< StdMessage>(OnMessageReceived, new StdMessage(message));
        }

        private void OnMessageSent(IMessage message)
        {
            if (MessageSent != null)
                MessageSent(message);
        }

        private void OnMessageReceived(IMessage message)
        {
            if (MessageReceived != null)
                MessageReceived(message);
        }

        /// <summary>
        /// Sending does not pass through either timer.
        /// </summary>
        public void SendMessage(IMessage message)
        {
            device.SendMessage(message);
        }

        public event MessageHandler MessageReceived;
        public event MessageHandler MessageSent;

        private IDeviceDirect device;
        private Timer localThread;
    }
}
