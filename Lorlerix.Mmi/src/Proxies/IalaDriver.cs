using System;
using Lorlerix.API.CorrectionDevice;
using Lorlerix.API.Device;
using Lorlerix.Device.HemisphereSBX4;
using Lorlerix.Mmi.Configuration.Iala;

namespace Lorlerix.Mmi.Proxies
{
    /// <summary>
    /// MF beacon receiver manager: the receiver's driver in this program (Direct, Threaded) or the
    /// client of its remote stub (Remote), as the Iala settings' Mode says.
    /// </summary>
    public sealed class IalaDriver
    {
        /// <summary>
        /// Built on first use of Instance; building it connects to the receiver.
        /// </summary>
        static readonly IalaDriver instance = new IalaDriver();

        private ISBX4Proxy sbx4;

        /// <summary>
        /// The empty static constructor stops the type from being marked beforefieldinit, so the
        /// instance is only built on first access.
        /// </summary>
        static IalaDriver()
        {
        }

        private IalaDriver()
        {
            Configuration.Iala.Settings settings = Configuration.Iala.Settings.App;
            IXMETRA.Timer timer = IXMETRA.Timer.Current;

            if (settings.Mode == RunMode.Remote)
            {
                this.sbx4 = new RemoteSBX4(timer, settings.RemoteName, settings.RemotePort);
            }
            else
            {
                this.sbx4 = new SBX4App(timer, new StdConnectivity(settings.HostName, settings.ControlPort, settings.Data1Port, 0));
            }
        }

        public static IalaDriver Instance
        {
            get
            {
                return IalaDriver.instance;
            }
        }

        public ICorrectionDeviceConfig Proxy
        {
            get
            {
                return this.sbx4.CorrectionDeviceConfig;
            }
        }
    }
}
