/*
 * Wraps another IObsControl behind the same interface. Each request method forwards directly to
 * the wrapped control on the calling thread, and none of them goes through a timer.
 */
using IXMETRA;
using Lorlerix.API.Device;
using IXMETRA.GNSS;

namespace Lorlerix.API.GNSSDevice
{
    public class ThreadedObsControl : IObsControl
    {
        public ThreadedObsControl(IObsControl _control, Timer deviceTimer, Timer localTimer)
        {
            localThread = localTimer;
            control = _control;
        }

        public void InitForQC()
        {
            control.InitForQC();
        }

        public void RequestAlmanac()
        {
            control.RequestAlmanac();
        }

        public void RequestEphemerides()
        {
            control.RequestEphemerides();
        }

        public void RequestGPSEphemeris(PRN prn)
        {
            control.RequestGPSEphemeris(prn);
        }

        public void RequestGlonassEphemeris(Slot slot)
        {
            control.RequestGlonassEphemeris(slot);
        }

        private IObsControl control;
        private Timer localThread;
    }
}
