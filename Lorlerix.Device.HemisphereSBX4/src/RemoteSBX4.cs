/*
 * Talks to an SBX-4 proxy through a checked client TCP socket wrapped in a telegram device. The
 * constructor registers two timer cycles, the socket's first and then the proxy's own Cycle.
 * CorrectionDeviceConfig returns the proxy itself.
 */
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API;

namespace Lorlerix.Device.HemisphereSBX4
{
    public interface ISBX4Proxy
    {
        /// <summary>
        /// Lets callers reach the proxy's configuration and watchdog through a single interface.
        /// </summary>
        ICorrectionDeviceConfig CorrectionDeviceConfig { get; }
        IWatchDog WatchDog { get; }
    }

    public class RemoteSBX4: CorrectionDeviceProxy, ISBX4Proxy
    {
        IXMETRA.IO.CheckedClientSocketDevice clientSocket;

        public RemoteSBX4(IXMETRA.Timer timer, string host, int port)
        {
            clientSocket = new IXMETRA.IO.CheckedClientSocketDevice(host, port);

            TelegramDevice = new IXMETRA.IO.TelegramDevice { Device = clientSocket };

            timer.AddCycle(new System.EventHandler(CycleSocket));
            timer.AddCycle(new System.EventHandler(Cycle));
        }

        void CycleSocket(object sender, System.EventArgs args)
        {
            clientSocket.Cycle();
        }

        public ICorrectionDeviceConfig CorrectionDeviceConfig
        {
            get { return this; }
        }
    }
}
