/*
 * Client-side app that reaches a receiver over a socket: a GNSSDeviceProxy whose telegram device
 * runs on a CheckedClientSocketDevice. The supplied timer ticks both the socket and the proxy,
 * requests go through Control.ObsControl, and parser blocks from Control are re-raised through
 * BlockOut.
 */
using IXMETRA;
using IXMETRA.IO;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.API.Device;

namespace Lorlerix.Device.VeltaVel
{
    public class RemoteOem6App : GNSSDeviceProxy, IOem6App
    {
        private CheckedClientSocketDevice clientSocket;
        public RemoteOem6App(Timer _timer, string host, int port)
        {
            clientSocket = new CheckedClientSocketDevice(host, port);

            TelegramDevice td = new TelegramDevice();
            td.Device = clientSocket;
            TelegramDevice = td;

            // Two separate cycle handlers: one ticks the socket, the other the proxy's own Cycle.
            _timer.AddCycle(CycleSocket);
            _timer.AddCycle(Cycle);

            Control.ParserOutput += HandleControlParserOutput;
        }

        private void CycleSocket(object sender, System.EventArgs args)
        {
            clientSocket.Cycle();
        }

        public void RequestAlmanac()
        {
            Control.ObsControl.RequestAlmanac();
        }

        public void RequestEphemeris()
        {
            // Passes PRN.Null and Slot.Null instead of a particular satellite.
            Control.ObsControl.RequestGPSEphemeris(PRN.Null);
            Control.ObsControl.RequestGlonassEphemeris(Slot.Null);
        }

        public void RequestVersion()
        {
        }

        #region IOem6App Members

        private ParserBlockHandler blockOut;

        public event ParserBlockHandler BlockOut
        {
            // Synchronized locks the instance for add and remove, so concurrent subscriptions
            // cannot lose a handler.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                blockOut += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                blockOut -= value;
            }
        }
        #endregion

        private void HandleControlParserOutput(ParserBlock block)
        {
            // Copying to a local keeps the null check and the call on the same delegate even if
            // the last handler is removed in between.
            ParserBlockHandler blockOut = this.blockOut;
            if (null != blockOut)
                blockOut(block);
        }

        IDeviceDirect IOem6App.DeviceDirect
        {
            get
            {
                return Control.Device;
            }
        }

        private IDeviceDirect DeviceDirect
        {
            get
            {
                return Control.Device;
            }
        }
    }
}
