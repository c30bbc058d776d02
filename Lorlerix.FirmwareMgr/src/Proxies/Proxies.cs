/*
 * Adapts a socket-based IXMETRA device to the IDeviceDirect and IDeviceListener interfaces. The
 * constructor creates a CheckedClientSocketDevice, hooks its byte events and registers Cycle with
 * the shared UI timer, which then pumps the socket. Incoming bytes return through OnBytes as a
 * StdMessage on MessageReceived, and bytes the socket sends are passed on through OnSendBytes.
 * Dispose undoes each of these registrations.
 */
using System;
using System.Collections.Generic;

using Lorlerix.API.Device;

using IXMETRA.IO;
using IXMETRA;

namespace Lorlerix.FirmwareMgr.Proxies
{	
    public class DirectCommissionDevice : IDeviceDirect, IDeviceListener
    {
        #region Public Members

        /// <summary>
        /// Raised from BytesSent with the raw bytes the socket reports as sent. Because it is a
        /// field, callers can assign it as well as add to it.
        /// </summary>
        public EventHandler<BytesSentEventArgs> OnSendBytes;

        #endregion // Public Members

        #region Constructors

        public DirectCommissionDevice(string host, int port)
        {
            _DirectConnection = new CheckedClientSocketDevice(host, port);
            if (_DirectConnection != null)
            {
                _DirectConnection.OnSendBytes += BytesSent;
                _DirectConnection.OnBytes += OnBytes;
            }

            Timer.UI.AddCycle(Cycle);
        }

        #endregion // Constructors

        #region IDeviceDirect Members

        /// <summary>
        /// Removes Cycle from the timer before closing the socket, so no later tick pumps a closed
        /// connection. It then unhooks the byte events and drops the message subscribers.
        /// </summary>
        public void Dispose()
        {
            if (_DirectConnection != null)
            {
                Timer.UI.Remove(Cycle);

                _DirectConnection.Close();

                _DirectConnection.OnSendBytes -= BytesSent;
                _DirectConnection.OnBytes -= OnBytes;

                _MessageReceived = null;
                _MessageSent = null;
            }
        }

        public bool IsOpen
        {
            get { return (_DirectConnection != null && _DirectConnection.IsOpen); }
        }
        
        /// <summary>
        /// Writes the message's Content straight to the socket, then raises MessageSent with the
        /// same message.
        /// </summary>
        public void SendMessage(IMessage message)
        {
            _DirectConnection.SendBytes(message.Content);
            if (_MessageSent != null)
            {
                _MessageSent(message);
            }
        }

        #endregion // IDeviceDirect Members

        #region IDeviceListener Members

        public event MessageHandler MessageReceived
        {
            add { _MessageReceived += value; }
            remove { _MessageReceived -= value; }
        }

        public event MessageHandler MessageSent
        {
            add { _MessageSent += value; }
            remove { _MessageSent -= value; }
        }

        #endregion // IDeviceListener Members
        
        #region Private Members

        private MessageHandler _MessageReceived;
        private MessageHandler _MessageSent;
        private CheckedClientSocketDevice _DirectConnection;

        /// <summary>
        /// Wraps each received byte block in a StdMessage labelled as received; nothing is raised
        /// when no listener is attached.
        /// </summary>
        private void OnBytes(Bytes bytes)
        {
            if (_MessageReceived != null)
            {
                _MessageReceived(new StdMessage("Received message", bytes));
            }
        }

        private void BytesSent(Bytes bytes)
        {
            if (OnSendBytes!=null) OnSendBytes(this,new BytesSentEventArgs(bytes));
        }

        #endregion // Private Members

        #region Timer

        public void Cycle(object sender, EventArgs e)
        {
            // Both the UI timer and the transmitter's own timer pump this device; the socket device
            // reads into one shared buffer, so a cycle that finds another one running is skipped.
            if (!System.Threading.Monitor.TryEnter(_DirectConnection)) return;
            try
            {
                _DirectConnection.Cycle();
            }
            finally
            {
                // Exit sits in finally so the lock is released even if the socket cycle throws;
                // otherwise TryEnter would fail and every later cycle would be skipped.
                System.Threading.Monitor.Exit(_DirectConnection);
            }
        }

        #endregion // Timer
    }

    /// <summary>
    /// Carries the bytes a device reported as sent to OnSendBytes subscribers.
    /// </summary>
    public class BytesSentEventArgs : EventArgs
    {
        public BytesSentEventArgs(Bytes b)
        {
            Message = b;
        }

        public Bytes Message
        {
            get;
            private set;
        }
    }
}
