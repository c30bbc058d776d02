/*
 * Mirrors an IPPSParametersConfig in a local copy and relays changes between the two through two
 * timers. Local changes announced with Update raise ParametersChanged. That snapshots this object
 * and schedules OnLocalParametersChanged on the device timer, which writes the four settings into
 * the wrapped config and calls its Update. Device reports arrive through the config's
 * ParametersChangedFromDevice, are snapshotted and scheduled on the local timer, and end in
 * UpdateFromDevice here. UpdateFromDevice raises ParametersChangedFromDevice rather than
 * ParametersChanged, so a device value is not sent back to the device.
 */
using IXMETRA;

namespace Lorlerix.API.GNSSDevice
{
    public class ThreadedPPSParametersConfig : PPSParameters
    {
        public ThreadedPPSParametersConfig(IPPSParametersConfig _config, Timer deviceTimer, Timer localTimer)
        {
            localThread = localTimer;
            deviceThread = deviceTimer;

            config = _config;
            // With suppressUpdate set, the initial load scheduled by Set copies the config's
            // settings without raising ParametersChanged, so that load is not pushed back to the
            // device.
            suppressUpdate = true;
            Set(config);

            ParametersChanged += new DataUpdateHandler(HandleParametersChanged);
            // A null config is tolerated here; Set, SetFromDevice and OnLocalParametersChanged all
            // return early for it.
            if (config != null)
                config.ParametersChangedFromDevice += new DataUpdateHandler(HandleConfigParametersChangedFromDevice);
        }

        private void HandleParametersChanged()
        {
            SetConfig();
        }

        private void SetConfig()
        {
            // Each hop hands over a fresh PPSParameters snapshot taken when the change is
            // scheduled, so the scheduled call works on the values as they were at that moment
            // rather than on this live object.
            IPPSParametersConfig p = new PPSParameters(this);
            deviceThread.Call<IPPSParametersConfig>(OnLocalParametersChanged, p);
        }

        private void SetConfigFromDevice()
        {
            IPPSParametersConfig p = new PPSParameters(this);
            deviceThread.Call<IPPSParametersConfig>(OnLocalParametersChangedFromDevice, p);
        }

        private void HandleConfigParametersChangedFromDevice()
        {
            SetFromDevice(config);
        }

        private void SetFromDevice(IPPSParametersConfig _config)
        {
            if (_config == null)
                return;

            IPPSParametersConfig conf = new PPSParameters(_config);
            localThread.Call<IPPSParametersConfig>(OnParametersChangedFromDevice, conf);
        }

        private void Set(IPPSParametersConfig _config)
        {
            if (_config == null)
                return;

            IPPSParametersConfig conf = new PPSParameters(_config);
            localThread.Call<IPPSParametersConfig>(OnParametersChanged, conf);
        }

        protected void OnParametersChanged(IPPSParametersConfig update)
        {
            Copy(update);

            if (!suppressUpdate)
            {
                Update();
                suppressUpdate = false;
            }
        }

        protected void OnParametersChangedFromDevice(IPPSParametersConfig update)
        {
            Copy(update);
            UpdateFromDevice();
        }

        protected void OnLocalParametersChanged(IPPSParametersConfig update)
        {
            if (config == null)
                return;

            config.DelayNS = update.DelayNS;
            config.Interval = update.Interval;
            config.Polarity = update.Polarity;
            config.TimingAlignment = update.TimingAlignment;
            config.Update();
        }

        protected void OnLocalParametersChangedFromDevice(IPPSParametersConfig update)
        {
            config.DelayNS = update.DelayNS;
            config.Interval = update.Interval;
            config.Polarity = update.Polarity;
            config.TimingAlignment = update.TimingAlignment;
            config.UpdateFromDevice();
        }

        private IPPSParametersConfig config;
        private Timer localThread;
        private Timer deviceThread;
        private bool suppressUpdate;
    }
}
