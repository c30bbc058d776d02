/*
 * Runs an Oem6App on its own device thread and exposes it to a caller on another thread. The
 * constructor builds the app on DeviceThread, hands it to the base Init with host and port, then
 * applies the stream settings. Request methods are marshalled to the device thread with
 * DeviceThread.Call, while parser blocks from the app are copied and re-raised on LocalThread
 * through BlockOut.
 */
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel
{
    public class ThreadedOem6App : ThreadedGNSSDeviceController, IOem6App
    {
        private Oem6App app;

        public ThreadedOem6App(Timer localThread, Settings settings)
            :
            base("Oem6")
        {
            // Built on DeviceThread, so the app's timer cycles and events run on the device
            // thread.
            app = new Oem6App(DeviceThread, settings);
            app.BlockOut += HandleBlock;
            
            // The stream settings below are applied after Init, on the app's Oem6Device.
            Init(app, localThread, settings.HostName, settings.HostPort);

            app.Oem6Device.TrackSVStreamControl = settings.SVTrackingStream;
            app.Oem6Device.ExtEventStreamControl = settings.ExtEventStream;
            if (settings.CommissionAtStartup)
            {
                // Runs only when CommissionAtStartup is set.
                app.Control.ObsControl.InitForQC();
            }
        }

        public void RequestAlmanac()
        {
            // Runs on the device thread, not the caller's.
            DeviceThread.Call(app.RequestAlmanac);
        }

        public void RequestEphemeris()
        {
            DeviceThread.Call(app.RequestEphemeris);
        }

        public void RequestVersion()
        {
            DeviceThread.Call(app.RequestVersion);
        }

        #region IOem6App Members

        private ParserBlockHandler blockOut;

        public event ParserBlockHandler BlockOut
        {
            add
            {
                blockOut += value;
            }
            remove
            {
                blockOut -= value;
            }
        }

        private void HandleBlock(ParserBlock block)
        {
            // A clone is queued, so the handlers on the local thread get their own copy of the
            // block.
            LocalThread.Call(SendBlock, block.Clone());
        }

        private void SendBlock(ParserBlock block)
        {
            ParserBlockHandler blockOut = this.blockOut;
            if (null != blockOut)
                blockOut(block);
        }


        public void SetSNRMask(double snrMask)
        {
            // These setters call the app directly on the calling thread, unlike the request
            // methods above.
            app.SetSNRMask(snrMask);
        }

        public void SetPrecision(int precision)
        {
            app.SetPrecision(precision);
        }

        /// <summary>
        /// Set the elevation mask for position calculation.
        /// </summary>
        public void SetPvtElevMask(Degree elevMask)
        {
            app.SetPvtElevMask(elevMask);
        }

        /// <summary>
        /// Sets an elevation mask for tracking SVs.
        /// </summary>
        public void SetTrackingElevMask(Degree elevMask)
        {
            app.SetTrackingElevMask(elevMask);
        }

        /// <summary>
        /// Set the elevation mask for normal PSR position.
        /// </summary>
        public void SetPSRElevMask(Degree psrElevMask)
        {
            app.SetPSRElevMask(psrElevMask);
        }

        /// <summary>
        /// Set the elevation mask for PPP position.
        /// </summary>
        public void SetPPPElevMask(Degree pppElevMask)
        {
            app.SetPPPElevMask(pppElevMask);
        }

        #endregion

        #region IOem6App Members

        public IDeviceDirect DeviceDirect
        {
            get
            {
                // Comes from the base class's Control, not from the app.
                return Control.Device;
            }
        }

        #endregion

        #region IOem6App Members

        public Oem6Device Oem6Device
        {
            get { return app.Oem6Device; }
        }

        #endregion
    }
}
