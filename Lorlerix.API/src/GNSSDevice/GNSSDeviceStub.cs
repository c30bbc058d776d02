/*
 * Device-side counterpart of the GNSS proxy: stub components and a receiver server are attached to
 * a local GNSS controller on one side and to a telegram device on the other. The telegram device
 * and the GNSS device are set independently, and each setter rebinds the components. Cycle is not
 * registered on any timer here, so the owner must call it. Each call ticks the module and control
 * stubs and lets the receiver server check time synch.
 */
using System;

using IXMETRA.IO;
using IXMETRA.GNSS;

namespace Lorlerix.API.GNSSDevice
{
    public class GNSSDeviceStub
    {
        private TelegramDevice teleDevice = null;
        private IGNSSDeviceController gnss = null;

        private ReceiverServer.ReceiverServer rxServer = null;

        private WatchDogStub watchDog = null;
        private Device.ExtendedModuleStub module = null;
        private ControlStub control = null;

        public GNSSDeviceStub()
        {
            rxServer = new ReceiverServer.ReceiverServer();

            module = new Device.ExtendedModuleStub();
            control = new ControlStub();

            watchDog = new WatchDogStub();
            // Uses the same filter values as the watchdog in GNSSDeviceProxy.
            watchDog.SetFilter(66, 51);
        }

        public GNSSDeviceStub(TelegramDevice _teleDevice, IGNSSDevice _gnss)
            : this()
        {
            SetTeleDevice(_teleDevice);
            // A device that does not implement IGNSSDeviceController becomes null here and leaves
            // the components detached.
            SetGNSSDevice(_gnss as IGNSSDeviceController);
        }

        // *************************************************************

        public void Cycle(object sender, EventArgs args)
        {
            module.Cycle(sender, args);
            control.Cycle(sender, args);

            rxServer.CheckForTimeSynch();
        }

        // *************************************************************

        public TelegramDevice TelegramDevice
        {
            get { return teleDevice; }
            set { SetTeleDevice(value); }
        }

        private void SetTeleDevice(TelegramDevice _teleDevice)
        {
            // Unlike the proxy, a null device is passed on to every component rather than handled
            // separately.
            if (teleDevice == _teleDevice) { return; }
            if (teleDevice != null) { teleDevice.TelegramReceived -= new TelegramHandler(HandleTeleDeviceTelegramReceived); }

            teleDevice = _teleDevice;
            if (teleDevice != null) { teleDevice.TelegramReceived += new TelegramHandler(HandleTeleDeviceTelegramReceived); }

            watchDog.TelegramDevice = teleDevice;

            module.TelegramDevice = teleDevice;
            control.TelegramDevice = teleDevice;

            rxServer.TelegramDevice = teleDevice;
        }

        private void HandleTeleDeviceTelegramReceived(Telegram telegram)
        {
        }

        // *************************************************************

        public IGNSSDevice GNSS
        {
            get { return gnss; }
            set { SetGNSSDevice(value as IGNSSDeviceController);  }
        }

        /// <summary>
        /// Components are wired to the GNSS device whether or not a link is set; a null device
        /// detaches them.
        /// </summary>
        private void SetGNSSDevice(IGNSSDeviceController _gnss)
        {
            // Calls with the same device return early, so the rebinding below runs only on a real
            // change.
            if (gnss == _gnss) { return; }
            gnss = _gnss;

            IGNSSDevice device = gnss;
            watchDog.WatchDog = device != null ? device.WatchDog : null;
            module.Module = device != null ? device.Module : null;
            // Control comes from the controller interface rather than IGNSSDevice, whose Control
            // only exposes an IControlViewer.
            control.Control = gnss != null ? gnss.Control : null;

            rxServer.Module = device != null ? device.Module : null;
            rxServer.Observation = device != null ? device.Observation : null;

            // After the backing objects change, the current telegram device is assigned again to
            // module, control and receiver server; the watchdog keeps its earlier assignment.
            if (teleDevice != null)
            {
                module.TelegramDevice = teleDevice;
                control.TelegramDevice = teleDevice;
                rxServer.TelegramDevice = teleDevice;
            }
        }

        // *************************************************************
    }
}
