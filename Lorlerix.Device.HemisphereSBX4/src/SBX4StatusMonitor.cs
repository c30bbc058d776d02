/*
 * Adds an Autodist NMEA monitor, which matches only GPGGA sentences, to the local
 * correction-device status monitors. The monitor starts disabled. StartAll subscribes to the
 * device's OperatingModeChanged so the monitor is enabled only while the mode is AUTODIST, then
 * starts it on the given GGA host and port. Stop unsubscribes, and Cycle runs the base monitors
 * before the GGA monitor.
 */
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Tools.StatusMonitor;
using Lorlerix.API.Device;

namespace Lorlerix.Device.HemisphereSBX4
{
    public class SBX4StatusMonitor : CorrectionDeviceStatusMonitor
    {
        ICorrectionDevice device;
        public SBX4StatusMonitor()
        {
            GGAMonitor = new NMEAMonitor();
            GGAMonitor.StatusName = "Autodist";
            GGAMonitor.Thresholds.Update(30, 60, 300);
            GGAMonitor.MatchOnly(new[] { "GPGGA" });
            GGAMonitor.Enabled = false;
            AddMonitor(GGAMonitor);
        }

        public NMEAMonitor GGAMonitor { get; private set; }

        public void StartAll(ICorrectionDevice device, IConnectivity connections, string ggaHost, int ggaPort)
        {
            base.StartAll(device, connections);

            this.device = device;
            device.OperatingModeChanged += EnableGGAAccordingToOperatingMode;
            // Applied once right after subscribing, so the current mode takes effect before any
            // change event arrives.
            EnableGGAAccordingToOperatingMode();

            GGAMonitor.Start(ggaHost, ggaPort);
        }

        public override void Stop()
        {
            GGAMonitor = null;

            if (device != null)
            {
                device.OperatingModeChanged -= EnableGGAAccordingToOperatingMode;
            }

            base.Stop();
        }

        public override void Cycle()
        {
            base.Cycle();
            GGAMonitor.Cycle();
        }

        void EnableGGAAccordingToOperatingMode()
        {
            GGAMonitor.Enabled = (device.OperatingMode == SBX4Mode.Distance);
        }
    }
}
