/*
 * Adapts a byte-level IDevice into a telegram channel. Bytes arriving from the device go to a
 * TelegramDecoder, whose TelegramReceived event this class exposes, and SendTelegram encodes
 * telegrams onto the device. It mirrors the device's open state in IsOpen and raises IsOpenChanged
 * only on real transitions. Whenever Device is replaced, it moves its event subscriptions from the
 * old device to the new one.
 */
namespace IXMETRA.IO
{
    public class TelegramDevice : ITelegramDevice
    {
        public TelegramDevice()
        {
            decoder = new TelegramDecoder();
            isOpen = false;
        }

        public IDevice Device
        {
            get { return device; }
            set
            {
                SetDevice(value);
            }
        }

        public bool IsOpen
        {
            get { return isOpen; }
        }
        public event System.EventHandler IsOpenChanged;

        public event System.EventHandler DeviceChanged;
        protected void OnDeviceChanged(object sender, System.EventArgs args)
        {
            System.EventHandler handler = DeviceChanged;
            if (handler != null)
                handler(sender, args);
        }

        private void SetDevice(IDevice inDevice)
        {
            // Assigning the same device again does nothing, so no DeviceChanged is raised.
            if (device == inDevice)
                return;

            if (device != null)
            {
                // Unsubscribing with a new delegate works because delegates compare equal by
                // target and method; skipping this would leave the old device feeding this
                // decoder.
                device.OnBytes -= new BytesHandler(OnBytes);
                device.IsOpenChanged -= new System.EventHandler(OnOpenChanged);

                // Detaching reports the channel closed before the new device's state is taken.
                SetIsOpen(false);
            }
            device = inDevice;
            if (device != null)
            {
                device.OnBytes += new BytesHandler(OnBytes);
                device.IsOpenChanged += new System.EventHandler(OnOpenChanged);

                // device already holds the new one here, so IsOpenChanged handlers that read
                // Device see it.
                SetIsOpen(device.IsOpen);
            }
            OnDeviceChanged(this, System.EventArgs.Empty);
        }

        private void OnOpenChanged(object sender, System.EventArgs args)
        {
            if (device != null)
            {
                SetIsOpen(device.IsOpen);
            }
        }

        private void SetIsOpen(bool _isOpen)
        {
            if (isOpen == _isOpen)
                return;

            isOpen = _isOpen;

            System.EventHandler handler = IsOpenChanged;
            if (handler != null)
                handler(this, System.EventArgs.Empty);
        }

        private void OnBytes(Bytes bytes)
        {
            decoder.AddBytes(bytes);
        }

        public void SendTelegram(Telegram telegram)
        {
            if (device != null)
                device.SendBytes(telegram.Encode());
            // TelegramSent is raised even when no device is attached and nothing was sent.
            OnTelegramSent(telegram);
        }

        public event TelegramHandler TelegramReceived
        {
            add { decoder.TelegramReceived += value; }
            remove { decoder.TelegramReceived -= value; }
        }
        public event TelegramHandler TelegramSent
        {
            add { telegramSent += value; }
            remove { telegramSent -= value; }
        }

        protected void OnTelegramSent(Telegram telegram)
        {
            TelegramHandler handler = telegramSent;
            if (handler != null)
            {
                handler(telegram);
            }
        }

        /// <summary>
        /// Lets subclasses inject a telegram through the decoder's TelegramReceived event as if it
        /// had arrived from the device.
        /// </summary>
        protected void PseudoTelegramReceived(Telegram telegram)
        {
            decoder.OnTelegramReceived(telegram);
        }

        #region Data

        private IDevice                         device;

        private TelegramDecoder                 decoder;

        private TelegramHandler                 telegramSent;

        private bool                            isOpen;

        #endregion
    }
}
