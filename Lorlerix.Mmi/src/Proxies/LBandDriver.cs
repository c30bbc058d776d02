/*
 * Runs one L-band receiver device and shares it with remote clients. LBR1 builds the device from
 * the L-band settings and starts it standalone. It then wraps a server socket in a telegram device
 * that both a demodulator stub and a watchdog stub use. On each application timer cycle it pumps
 * the socket, the device and the demodulator stub. LBandDriver is a singleton that holds one LBR1,
 * re-raises the controller's Initialised event and exposes the demodulator configuration. The
 * nested LBandAccess is a fixed snapshot of demodulator access settings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Lorlerix.API.Device;
using Lorlerix.API;
using Lorlerix.API.CorrectionDevice;
using IXMETRA.IO;
using Lorlerix.Device.SeptentrioLBR1;
using Lorlerix.Mmi.Configuration.LBand;
using Lorlerix.Mmi.BaseClasses;
using Lorlerix.Mmi.Configuration;

namespace Lorlerix.Mmi.Proxies
{
    /// <summary>
    /// LBand device manager
    /// </summary>
    public class LBR1
    {
        public const int ThreadID = 102;

        SeptentrioLBR1 lbr1;

        DemodulatorStub demodStub;
        WatchDogStub watchDogStub;
        TelegramDevice teleDevice;
        ServerSocketDevice socket;
        IXMETRA.Timer timer;

        /// <summary>
        /// InitComponents must run first because InitStub passes lbr1 and its watchdog to the
        /// stubs. The cycle is added last so nothing is pumped before it is wired up.
        /// </summary>
        public LBR1()
        {
            this.timer = IXMETRA.Timer.Current;
            InitComponents();   
            InitStub();
            timer.AddCycle(Cycle);
        }

        private void InitStub()
        {
            // The socket listens on the configured remote port and is the transport behind the
            // telegram device that both stubs share.
            socket = new ServerSocketDevice(Configuration.LBand.Settings.App.RemotePort);			
			teleDevice = new TelegramDevice();
			teleDevice.Device = socket;
			
			demodStub = new DemodulatorStub();
			demodStub.TelegramDevice = teleDevice;
			demodStub.Demodulator = lbr1;
			
			watchDogStub = new WatchDogStub();
			watchDogStub.TelegramDevice = teleDevice;
			watchDogStub.WatchDog = lbr1.WatchDog;
        }

        /// <summary>
        /// Called by the timer. In each pass the socket is served before the device, and the device
        /// before the demodulator stub.
        /// </summary>
        public void Cycle(object sender, EventArgs args)
        {
			socket.Cycle();
			lbr1.Cycle();
			demodStub.Cycle();
        }

        class LBandAccess : ILBandAccess
        {
            DateTime timeStamp;
            public LBandAccess()
            {
                timeStamp = DateTime.Now;
            }
            bool enabled;
            string serviceCode;
            string newFormatCode;
            List<int> rtcmMessageTypes;
            /// <summary>
            /// Copies the demodulator's access fields at construction, so later changes on the
            /// device are not reflected. The message type list is the same object, not a copy. The
            /// parameterless constructor leaves the flag false and the other fields null.
            /// </summary>
            public LBandAccess(IDemodulatorConfig demod)
            {
                timeStamp = DateTime.Now;
                enabled = demod.AccessEnabled;
                serviceCode = demod.ServiceCode;
                newFormatCode = demod.NewFormatCode;
                rtcmMessageTypes = demod.RTCMMessageTypes;
            }


            #region ILBandAccess Members

            public bool AccessEnabled
            {
                get
                {
                    return enabled;
                }
            }

            public string ServiceCode
            {
                get
                {
                    return serviceCode;
                }
            }

            public string NewFormatCode
            {
                get
                {
                    return newFormatCode;
                }
            }

            public List<int> RTCMMessageTypes
            {
                get
                {
                    return rtcmMessageTypes;
                }
            }

            #endregion

            #region ILBandMessage Members

            /// <summary>
            /// Description is always empty and Content always null, so the snapshot carries no raw
            /// message bytes.
            /// </summary>
            public string Description
            {
                get
                {
                    return string.Empty;
                }
            }

            #endregion

            #region IMessage Members

            public DateTime TimeStamp
            {
                get
                {
                    return timeStamp;
                }
            }

            public Bytes Content
            {
                get
                {
                    return null;
                }
            }

            #endregion
        }

        /// <summary>
        /// Initializes the L-BAND device, its station database and demo mode, then starts it standalone.
        /// </summary>
        protected void InitComponents()
        {
            StdLBandController.Industry.Add(new Lorlerix.Device.SeptentrioLBR1.Factory());
            StdLBandController.Industry.Add(new Lorlerix.Device.SeptentrioLBR1.Factory());
            
            lbr1 = new Lorlerix.Device.SeptentrioLBR1.SeptentrioLBR1(ThreadID, Configuration.LBand.Settings.App, Configuration.LBand.Settings.App, 0);
            // The stations database and demo mode are both set before InitStandalone starts the
            // device.
            lbr1.StationsDB = new StdStationDatabase(Configuration.LBand.Settings.App.StationsDBPath);
            lbr1.DemoMode = Configuration.LBand.Settings.App.DemoMode;
            lbr1.InitStandalone();            
        }

        public IDemodulatorConfig Demodulator
        {
            get { return lbr1; }
        }

        public ILBandController LBandController
        {
            get { return lbr1; }
        }
        
        public IWatchDog WatchDog
        {
            get { return lbr1.WatchDog; }
        }
    }


    public sealed class LBandDriver
    {
        static readonly LBandDriver instance = new LBandDriver();

        public event System.EventHandler Initialised;

        private LBR1 lbandDriver;

        /// <summary>
        /// Because of the empty static constructor, the instance is created on first use of a
        /// static member. That builds the device and adds its cycle to the current timer.
        /// </summary>
        static LBandDriver()
        {
        }

        private LBandDriver()
        {
            this.lbandDriver = new LBR1();
            this.lbandDriver.LBandController.Initialised += HandleLBandInitialised;
        }

        private void HandleLBandInitialised(object sender, EventArgs e)
        {
            // Forwards the controller's sender unchanged. With no subscriber, the event is
            // dropped.
            if (Initialised != null)
            {
                Initialised(sender, e);
            }
        }

        public static LBandDriver Instance
        {
            get
            {
                return LBandDriver.instance;
            }
        }

        public IDemodulatorConfig Demodulator
        {
            get 
            {
                return this.lbandDriver.Demodulator;
            }
        }
    }
}
