using System;
using IXMETRA.GNSS;
using Lorlerix.API;
using Lorlerix.API.GNSSDevice;
using Lorlerix.Device.VeltaVel;

namespace Lorlerix.Mmi.Proxies
{
    /// <summary>
    /// GNSS card manager: the card's driver, run directly, on its own thread or through the remote
    /// stub, as the GNSS settings' Mode says.
    /// </summary>
    public sealed class GnssDriver
    {
        /// <summary>
        /// Built on first use of Instance; building it connects to the card.
        /// </summary>
        static readonly GnssDriver instance = new GnssDriver();

        private Oem6Driver gnssDriver;
        private bool hasMeas;

        /// <summary>
        /// The empty static constructor stops the type from being marked beforefieldinit, so the
        /// instance is only built on first access.
        /// </summary>
        static GnssDriver()
        {
        }

        private GnssDriver()
        {
            this.gnssDriver = new Oem6Driver(IXMETRA.Timer.Current, Configuration.GNSS.Settings.App);
            this.gnssDriver.Observation.MeasChanged += HandleMeasChanged;
        }

        private void HandleMeasChanged(IGNSSMeasSet meas)
        {
            this.hasMeas = true;
        }

        public static GnssDriver Instance
        {
            get
            {
                return GnssDriver.instance;
            }
        }

        public IExtendedGNSSDeviceController GNSSDevice
        {
            get
            {
                return this.gnssDriver;
            }
        }

        /// <summary>
        /// True once the card has reported measurements.
        /// </summary>
        public bool HasMeas
        {
            get
            {
                return this.hasMeas;
            }
        }
    }
}
