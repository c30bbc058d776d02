/*
 * Client-side GNSS device facade that builds a watchdog, a module, a control and a receiver
 * client, and binds them all to one telegram device. Init wires the components, registers Cycle on
 * the given timer and routes the module's and control's initialisation events to
 * InitialiseReceived. InitialiseReceived raises Initialised only while both module and control
 * report IsInit. Setting TelegramDevice rebinds every component together, or detaches them all
 * when it is set to null. Position and Observation are served by the receiver client.
 */
using System;

using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.GNSSDevice
{
    public class GNSSDeviceProxy : IGNSSDeviceController, IGNSSDevice
    {
        public event System.EventHandler Initialised;

        private TelegramDevice teleDevice = null;
        private WatchDogProxy watchDog = null;
        private Device.ExtendedModuleProxy module = null;
        private ControlProxy control = null;
        private ReceiverServer.ReceiverClient rxClient = null;

        // *************************************************************

        public GNSSDeviceProxy()
        {
            Init(IXMETRA.Timer.Current);
        }

        public GNSSDeviceProxy(IXMETRA.Timer timer)
        {
            Init(timer);
        }

        private void Init(IXMETRA.Timer timer)
        {
            rxClient = new ReceiverServer.ReceiverClient(timer);
            rxClient.MeasChanged += new GNSSMeasSetHandler(HandleRxClientMeasReceived);

            watchDog = new WatchDogProxy();
            watchDog.SetFilter(66, 51);

            module = new Device.ExtendedModuleProxy();
            // Module and control report into the same handler, so Initialised waits for whichever
            // of the two finishes last.
            module.Initialised += new EventHandler(InitialiseReceived);

            control = new ControlProxy();
            control.ParserOutput += new ParserBlockHandler(HandleControlParserOutput);
            control.Initialised += new EventHandler(InitialiseReceived);

            // Registered on the timer, so Cycle is driven automatically from construction on.
            timer.AddCycle(new EventHandler(Cycle));
        }

        private void HandleControlParserOutput(ParserBlock block)
        {
        }

        public void Cycle(object sender, EventArgs args)
        {
            // Ticks the watchdog, module and control in that order, passing on the timer's sender
            // and arguments.
            watchDog.Cycle(sender, args);

            module.Cycle(sender, args);
            control.Cycle(sender, args);
        }

        // *************************************************************

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set { SetTeleDevice(value); }
        }

        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            // Setting the same device again is a no-op, which keeps the telegram handler from
            // being subscribed twice.
            if (teleDevice == _teleDevice) { return; }
            // A fresh delegate to the same method on this instance compares equal to the
            // subscribed one, so this unsubscribe removes it.
            if (teleDevice != null) { teleDevice.TelegramReceived -= new TelegramHandler(HandleTeleDeviceTelegramReceived); }

            teleDevice = _teleDevice;

            // Null detaches every component, leaving the proxy idle until a new device is set.
            if (teleDevice == null)
            {
                watchDog.TelegramDevice = null;

                module.TelegramDevice = null;
                control.TelegramDevice = null;
                rxClient.TelegramDevice = null;

                return;
            }

            teleDevice.TelegramReceived += new TelegramHandler(HandleTeleDeviceTelegramReceived);
            watchDog.TelegramDevice = teleDevice;

            module.TelegramDevice = teleDevice;
            control.TelegramDevice = teleDevice;
            rxClient.TelegramDevice = teleDevice;
        }

        private void HandleTeleDeviceTelegramReceived(Telegram telegram)
        {
        }

        private void HandleRxClientGPSMeasReceived(IGPSMeasSet gpsMeas)
        {
        }

        private void HandleRxClientMeasReceived(IGNSSMeasSet meas)
        {
        }

        // *********************************************************

        public Device.OemSixModuleInformation Module { get { return module; } }
        /// <summary>
        /// Explicit interface implementations return the same objects under the types that
        /// IGNSSDevice declares.
        /// </summary>
        Device.IOemSixModuleInformation IGNSSDevice.Module { get { return module; } }

        public IControl Control { get { return control; } }
        IControlViewer IGNSSDevice.Control { get { return control; } }

        public Lorlerix.API.IPosition Position { get { return rxClient.Position; } }
        public Lorlerix.API.IObservation Observation { get { return rxClient; } }

        public IWatchDog WatchDog { get { return watchDog; } }

        private void InitialiseReceived(object sender, EventArgs args)
        {
            // Fires on each initialisation event that arrives while both are initialised, so
            // subscribers may see it more than once.
            if (module.IsInit && control.IsInit)
            {
                if (Initialised != null) { Initialised(this, EventArgs.Empty); }
            }
        }
    }
}
