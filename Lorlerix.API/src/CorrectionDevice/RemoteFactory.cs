/*
 * Builds one RemoteDriverComponent for a demodulator proxy and reports it through CreationComplete
 * once the proxy is initialised. With host and port, Create makes its own socket device and proxy
 * and registers Cycle on the shared timer to pump them in the meantime; with a supplied proxy and
 * device, it only waits for that proxy. Creation happens at once inside Create if the proxy is
 * already initialised, and otherwise from the Initialised event. Afterwards the factory drops its
 * proxy reference and its timer cycle.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.API.CorrectionDevice
{
    //*************************************************************************
    //*************************************************************************
    /// <summary>
    /// Spawns one RemoteDriverComponent each time the demodulator proxy
    /// is initialised.
    /// </summary>
    
    public class RemoteFactory : ILBandFactory
    {
        public event FactoryCompletionHandler CreationComplete;

        DemodulatorProxy proxy;

        DemodulatorProxy externalProxy = null;

        IXMETRA.IO.Device device;

        #region Public IF

        ///*****************************************************************

        public RemoteFactory(string host, int port)
        {
            Name = "REMOTE";
            this.host = host;
            this.port = port;
        }

        public RemoteFactory(DemodulatorProxy proxy, IXMETRA.IO.Device device)
        {
            proxy.Initialised += new EventHandler(ProxyInitialised);

            Name = "REMOTE";
            externalProxy = proxy;
            this.device = device;
        }

        ///*****************************************************************

        public void Create()
        {
            if (externalProxy == null)
            {
                device = new IXMETRA.IO.CheckedClientSocketDevice(host, port);
                proxy = new DemodulatorProxy();
                proxy.Initialised += new EventHandler(ProxyInitialised);
                proxy.TelegramDevice = new IXMETRA.IO.TelegramDevice();
                proxy.TelegramDevice.Device = device;

                // Until the proxy reports initialisation, nothing else pumps the new socket device
                // and proxy, so Cycle is hooked to the shared timer.
                IXMETRA.Timer.Current.AddCycle(Cycle);
            }
            else
            {
                proxy = externalProxy;
            }

            // Covers a proxy that finished initialising before Create was called; otherwise
            // ProxyInitialised calls CreateLBandParts later.
            if (proxy.IsInitialised)
            {
                CreateLBandParts();
            }

        }

        ///************************************************************************
        /// <summary>
        /// Gets the component's name.
        /// </summary>

        public string Name { get; private set; }

        ///************************************************************************

        public IDemodulatorConfig DemodulatorProxy
        {
            get { return proxy; }
        }

        #endregion

        #region Private Methods

        private void ProxyInitialised(object sender, EventArgs args)
        {
            CreateLBandParts();   
        }

        private void CreateLBandParts()
        {
            // The driver keeps the proxy and device and, through its CycleComponent, takes over
            // cycling them once the factory lets go of them below.
            RemoteDriverComponent driver = new RemoteDriverComponent(proxy, device);

            FactoryCompletionHandler fch = CreationComplete;
            // tell LBandManager a new parts are created
            if (fch != null)
            {
                LBandFactoryResult result = new LBandFactoryResult(driver, driver);

                // Exceptions from subscribers are swallowed so that the release steps after this
                // block still run.
                try
                {
                    fch(this, result);
                }
                catch (Exception)
                {
                }
            }

            // release the references to the events
            if (externalProxy == null)
            {
                proxy.Initialised -= ProxyInitialised;
                device = null;
            }
            // From here on, the DemodulatorProxy property returns null.
            proxy = null; 
            IXMETRA.Timer.Current.Remove(Cycle);
        }

        private void Cycle(object sender, EventArgs args)
        {
            if (device != null)
            {
                device.Cycle();
            }
            if (proxy != null)
            {
                proxy.Cycle(sender, args);
            }
        }

        #endregion

        /// <summary>
        /// Stays -1 unless the host-and-port constructor sets it; host and port are used only on
        /// Create's own-proxy path.
        /// </summary>
        int port = -1;
        string host;
    }
}
