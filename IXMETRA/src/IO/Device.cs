using System;
using System.Net.Sockets;

namespace IXMETRA.IO
{
    /// <summary>
    /// An abstract singleton instance of an input or output mechanism
    /// </summary>
    public abstract class Device : MarshalByRefObject, IDevice
    {
        /// <summary>
        /// Whether the device is active and available for on-demand transfers
        /// </summary>
        /// <value>bool - true if device is usable</value>
        public abstract bool IsOpen { get; }

        /// <summary>
        /// Create a new device instance
        /// </summary>
        public Device()
        {
            // The pool hands out TimedInput wrappers for ReceiveBytes so a fresh one is not
            // allocated per packet; 10 is its initial size.
            this.timedPool = new MemoryPool<TimedInput>(10);
        }
        /// <summary>
        /// Remove all event handlers, close the device, and release its resources
        /// </summary>
        public virtual void Close()
        {
            // Receive handlers are dropped before disposal so no data reaches subscribers during
            // or after closing.
            this.onBytes = null;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Send a string value as encoded bytes
        /// </summary>
        /// <value>String - text that should be converted to bytes via ASCII code</value>
        public void SendString(string text)
        {
            Bytes bytes = new IXMETRA.IO.Bytes();
            bytes.Add(text);
            this.SendBytes(bytes);
        }
        /// <summary>
        /// Send a set of bytes (not text, as in SendString)
        /// </summary>
        /// <value>Bytes to send</value>
        public Bytes Send
        {
            set { this.SendBytes(value); }
        }
        /// <summary>
        /// Remove the current receive handler
        /// </summary>
        public void ClearOnBytes()
        {
            this.onBytes = null;
        }
        /// <summary>
        /// Send operation cycle notification
        /// </summary>
        /// <param name="sender">Not defined</param>
        /// <param name="args">Not defined</param>
        public void CycleHandler(object sender, EventArgs args)
        {
            this.Cycle();
        }

        // Async action thread - shared by all device classes (share one thread).
        private static TimerThread asyncActionThread = null;

        /// <summary>
        /// The shared thread processing handling of asynchronous operations
        /// </summary>
        /// <value>TimerThread handling asynchronous operations</value>
        public static TimerThread AsyncActionThread
        {
            get { return Device.asyncActionThread; }
            set { Device.asyncActionThread = value; }
        }

        /// <summary>
        /// Carry out abstract implementation details of sending bytes
        /// </summary>
        /// <param name="bytes">Bytes to send</param>
        public abstract void SendBytes(Bytes bytes);
        /// <summary>
        /// Carry out abstract implementation details of each operational cycle
        /// </summary>
        public abstract void Cycle();

        /// <summary>
        /// Notify users that bytes have been received
        /// </summary>
        /// <param name="bytes">Bytes that just arrived</param>
        protected void ReceiveBytes(Bytes bytes)
        {
            if (bytes == null)
                return;

            // The handler is copied to a local so another thread unsubscribing between the null
            // check and the call cannot cause a null invocation.
            BytesHandler onBytesLocal = this.onBytes;
            if (onBytesLocal != null)
                onBytesLocal.Invoke(bytes);

            TimedInputHandler delIn = this.inputReceived;
            if (delIn != null)
            {
                double seconds = Timer.AgeMS;
                // The pooled input is returned right after the handlers run, so subscribers must
                // not keep it after their call returns.
                TimedInput input = this.timedPool.Obtain();
                input.AssignDirect(seconds, bytes);
                delIn.Invoke(input);
                this.timedPool.Recover(input);
            }
        }
        /// <summary>
        /// Notify users that a timed input has been received
        /// </summary>
        /// <param name="input">Input that just arrived</param>
        protected void ReceiveInput(TimedInput input)
        {
            if (input == null)
                return;

            BytesHandler onBytesLocal = this.onBytes;
            if (onBytesLocal != null)
                onBytesLocal.Invoke(input.Bytes);

            TimedInputHandler delIn = this.inputReceived;
            if (delIn != null)
                delIn.Invoke(input);
        }
        /// <summary>
        /// Notify users that bytes have been sent
        /// </summary>
        /// <param name="bytes">Bytes that were just sent</param>
        protected void EchoSendBytes(Bytes bytes)
        {
            if (bytes == null)
                return;

            BytesHandler onSendBytesLocal = this.onSendBytes;
            if (onSendBytesLocal != null)
                onSendBytesLocal.Invoke(bytes);
        }
        /// <summary>
        /// Send the IsOpenChanged event to each subscriber
        /// </summary>
        protected virtual void OnIsOpenChanged()
        {
            EventHandler delIsOpenChanged = this.isOpenChanged;
            if (delIsOpenChanged != null)
                delIsOpenChanged(this, new ValueArgs<bool>(this.IsOpen));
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
        /// Receipt of a byte packet
        /// </summary>
        public event BytesHandler OnBytes
        {
            add { this.onBytes += value; }
            remove { this.onBytes -= value; }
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
        /// Sending of a byte packet
        /// </summary>
        public event BytesHandler OnSendBytes
        {
            add { this.onSendBytes += value; }
            remove { this.onSendBytes -= value; }
        }

        void IDisposable.Dispose()
        {
            this.Close();
        }
        
        /// <summary>
        /// Detailed method to dispose of by derived classes
        /// </summary>
        /// <param name="disposing">true if object is being disposed</param>
        protected virtual void Dispose(bool disposing)
        {
            if (this.disposed)
                return;

            // disposed is set only for an explicit dispose, never from a finalizer path.
            if (disposing)
                this.disposed = true;
        }

        // Members
        //
        /// <summary>
        /// Whether the device has been closed and the associated resources released
        /// </summary>
        protected bool disposed = false;

        private BytesHandler onBytes = null;
        private BytesHandler onSendBytes = null;
        private EventHandler isOpenChanged = null;
        private TimedInputHandler inputReceived = null;

        private MemoryPool<TimedInput> timedPool;
    }
}
