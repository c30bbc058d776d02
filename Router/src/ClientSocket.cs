using System;
using System.Net.Sockets;

namespace Router
{
    /// <summary>
    /// One connected client of a ServerSocket, polled by its owner
    /// </summary>
    public class ClientSocket
    {
        #region Members

        /// <summary>
        /// Client session socket
        /// </summary>
        private Socket socket;

        /// <summary>
        /// False once the peer has closed or a send or receive failed
        /// </summary>
        private bool isOpen;

        /// <summary>
        /// Recieves Bytes via events
        /// </summary>
        public EventHandler<BytesEventArgs> OnBytes;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Constructor from an accepted socket session
        /// </summary>
        /// <param name="_socket">Accepted socket</param>
        public ClientSocket(Socket _socket)
        {
            socket = _socket;
            isOpen = (socket != null);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Reads whatever has arrived and raises OnBytes with it. A socket that is readable
        /// with nothing to read has been closed by the peer.
        /// </summary>
        public void ReadBytes()
        {
            if (!isOpen)
            {
                return;
            }

            try
            {
                int available = socket.Available;
                if (available == 0)
                {
                    if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
                    {
                        isOpen = false;
                    }
                    return;
                }

                byte[] buffer = new byte[available];
                int n = socket.Receive(buffer, 0, available, SocketFlags.None);
                if (n <= 0)
                {
                    isOpen = false;
                    return;
                }

                Bytes bytes = new Bytes();
                bytes.Add(buffer, n);

                if (OnBytes != null)
                {
                    OnBytes(this, new BytesEventArgs(bytes));
                }
            }
            catch (Exception)
            {
                isOpen = false;
            }
        }

        /// <summary>
        /// Sends bytes to the client
        /// </summary>
        /// <param name="bytes">Bytes to send</param>
        public void SendBytes(Bytes bytes)
        {
            if (!isOpen || bytes == null || bytes.Length == 0)
            {
                return;
            }

            try
            {
                socket.Send(bytes.Data, 0, bytes.Length, SocketFlags.None);
            }
            catch (Exception)
            {
                isOpen = false;
            }
        }

        /// <summary>
        /// Close the session
        /// </summary>
        public void Close()
        {
            isOpen = false;
            if (socket != null)
            {
                try
                {
                    socket.Close();
                }
                catch (Exception) { }
                socket = null;
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Indicate whether the session is open
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
        }

        #endregion Properties
    }
}
