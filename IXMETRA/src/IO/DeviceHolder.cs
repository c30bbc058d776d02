using System;
using System.Net.Sockets;

namespace IXMETRA.IO
{
    /// <summary>
    /// An IDevice instance that passes all commands to another IDevice instance ('wrapper')
    /// </summary>
    public sealed class DeviceHolder : IDevice
    {
        /// <summary>
        /// Create a new device instance
        /// </summary>
        public DeviceHolder()
        {
            // A holder starts closed until a device that reports open is attached.
            this.isOpen = false;
        }

        /// <summary>
        /// Create a new device instance that delegates to a wrapper
        /// </summary>
        /// <param name="value">The device instance to wrap</param>
        public DeviceHolder(IDevice value)
        {
            this.isOpen = false;
            this.SetDevice(value);
        }

        /// <summary>
        /// Create a new device instance that delegates to a wrapper
        /// </summary>
        /// <param name="value">The device instance to wrap</param>
        /// <param name="ownsDevice">true if the wrapper is to be closed along with this instance</param>
        public DeviceHolder(IDevice value, bool ownsDevice)
        {
            this.isOpen = false;
            this.SetDevice(value);
            // Ownership is set after SetDevice, so it decides only whether Close disposes the
            // wrapped device.
            this.ownsDevice = ownsDevice;
        }

        /// <summary>
        /// Whether the wrapper's lifetime is tied to this instance
        /// </summary>
        /// <value>bool - wrapper's lifetime</value>
        public bool OwnsDevice
        {
            get { return this.ownsDevice; }
            set { this.ownsDevice = value; }
        }
        /// <summary>
        /// Device connection status has changed
        /// </summary>
        public event EventHandler IsOpenChanged
        {
            add { this.isOpenChanged += value; }
            remove { this.isOpenChanged -= value; }
        }

        /// <summary>
        /// Whether the device is active and available for on-demand transfers
        /// </summary>
        /// <value>bool - true if device is usable</value>
        public bool IsOpen
        {
            get { return this.isOpen; }
        }

        /// <summary>
        /// Send bytes down the wrapper
        /// </summary>
        /// <param name="bytes">Bytes to send</param>
        public void SendBytes(Bytes bytes)
        {
            // With no wrapped device, sends are dropped without error.
            if(this.device != null)
                this.device.SendBytes(bytes);
        }

        /// <summary>
        /// Receipt of a byte packet
        /// </summary>
        public event BytesHandler OnBytes
        {
            add { this.onBytes += value; }
            remove { this.onBytes -= value; }
        }

        /// <summary>
        /// Sending of a byte packet
        /// </summary>
        public event BytesHandler OnSendBytes
        {
            add { this.onSendBytes += value; }
            remove { this.onSendBytes -= value; }
        }

        /// <summary>
        /// Receipt of a time-tagged byte packet
        /// </summary>
        public event TimedInputHandler TimedInputReceived
        {
            add { this.inputReceived += value; }
            remove { this.inputReceived -= value; }
        }

        /// <summary>
        /// Pass through byte events 
        /// </summary>
        /// <param name="input">marked input received</param>
        public void HandleBytes(TimedInput input)
        {
            // Only the timed event is subscribed on the wrapped device, so plain byte subscribers
            // here are fed from it; this keeps each packet from arriving twice.
            BytesHandler onBytesLocal = this.onBytes;
            if (onBytesLocal != null)
                onBytesLocal.Invoke(input.Bytes);

            TimedInputHandler delIn = this.inputReceived;
            if (delIn != null)
                delIn.Invoke(input);
        }
        /// <summary>
        /// Pass through sent byte events 
        /// </summary>
        /// <param name="bytes">Bytes received</param>
        public void HandleSendBytes(Bytes bytes)
        {
            BytesHandler onSendBytesLocal = this.onSendBytes;
            if (onSendBytesLocal != null)
                onSendBytesLocal.Invoke(bytes);
        }
        private void HandleOpenChanged(object sender, EventArgs args)
        {
            this.SetIsOpen(this.device != null && this.device.IsOpen);
        }
        private void SetIsOpen(bool _isOpen)
        {
            // The event fires only on a real change, so repeated open notifications do not reach
            // subscribers.
            if (this.isOpen == _isOpen)
                return;

            this.isOpen = _isOpen;

            EventHandler delIsOpenChanged = this.isOpenChanged;
            if (delIsOpenChanged != null)
                delIsOpenChanged(this, new ValueArgs<bool>(this.isOpen));
        }

        /// <summary>
        /// Retrieve the wrapper instance
        /// </summary>
        /// <value>IDevice - the wrapper instance</value>
        public IDevice Device
        {
            get { return this.device; }
            set { this.SetDevice(value); }
        }
        private void SetDevice(IDevice value)
        {
            // Do nothing if same device
            if ((object)this.device == (object)value)
                return;

            // Remove event handlers from old device
            if (this.device != null)
            {
                this.device.IsOpenChanged -= this.HandleOpenChanged;
                this.device.TimedInputReceived -= this.HandleBytes;
                this.device.OnSendBytes -= this.HandleSendBytes;
            }

            // Assign new device
            this.device = value;

            // Attach event handlers to new device and fire events
            if (value != null)
            {
                value.IsOpenChanged += this.HandleOpenChanged;
                value.TimedInputReceived += this.HandleBytes;
                value.OnSendBytes += this.HandleSendBytes;
            }

            // The open state is recomputed after every swap, so replacing an open device with null
            // raises a change to closed.
            this.SetIsOpen(this.device != null && this.device.IsOpen);
        }

        /// <summary>
        /// Dispose of the device instance and its wrapper
        /// </summary>
        public void Close()
        {
            if (this.device != null)
            {
                // The device is detached through the property first, so handlers are removed and
                // the closed state is raised before any disposal.
                IDevice close = this.device;
                this.Device = null;
                // A device that is not owned stays open for its other users.
                if(ownsDevice)
                    close.Dispose();
            }

            GC.SuppressFinalize(this);
        }

        void IDisposable.Dispose()
        {
            this.Close();
        }

        private IDevice device = null;
        private bool ownsDevice = false;
        private bool isOpen;
        private EventHandler isOpenChanged = null;
        private BytesHandler onBytes = null;
        private BytesHandler onSendBytes = null;
        private TimedInputHandler inputReceived = null;
    }
}
