using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Router
{
    /// <summary>
    /// A simple server wrapper around sockets
    /// </summary>
    public class ServerSocket
    {
        #region Members

        /// <summary>
        /// Listener that takes connection
        /// requests in its own thread
        /// </summary>
        private Listener listener;

        /// <summary>
        /// Current list of clients
        /// </summary>
        private List<ClientSocket> clients;

        /// <summary>
        /// Recieves Bytes via events
        /// </summary>
        public EventHandler<BytesEventArgs> OnBytes;

        #endregion Members

        #region Contructors

        /// <summary>
        /// Constructor, setup variable communications 
        /// port by default
        /// </summary>
        /// <param name="_port">Port to wait for connections on</param>
        public ServerSocket(int _port)
            : this(new IPEndPoint(IPAddress.Any, _port), true)
        {
        }

        /// <summary>
        /// Constructor, setup variable comms port, 
        /// async or blocking
        /// </summary>
        /// <param name="endPoint">The endpoint the server operates on</param>
        public ServerSocket(IPEndPoint endPoint)
            : this(endPoint, true)
        {
        }

        /// <summary>
        /// Constructor, setup variable comms port, 
        /// async or blocking
        /// </summary>
        /// <param name="endPoint">Local end point</param>
        /// <param name="asyncMode">Async or blocking mode?</param>
        public ServerSocket(IPEndPoint endPoint, bool asyncMode)
        {
            // The listener starts at construction, so a failed bind leaves the listener socket
            // null without throwing.
            clients = new List<ClientSocket>(0);
            ServerEndPoint = endPoint;

            listener = new Listener();
            listener.Start(this);
        }

        #endregion Contructors

        #region Methods

        /// <summary>
        /// Cycle all clients and pass bytes on
        /// </summary>
        public void ReadFromClients()
        {
            // This runs on the caller's thread. Calling AddClient or ClearClosedConnections from a
            // handler during the loop would break the enumeration.
            foreach (ClientSocket _socket in clients)
            {
                // Received data leaves through ReceiveBytes events, which are raised during this
                // call.
                _socket.ReadBytes();
            }
        }

        /// <summary>
        /// Send a string to all clients
        /// </summary>
        /// <param name="text">Text to send</param>
        public void SendString(string text)
        {
            Bytes msg = new Bytes();
            msg.Add(text);

            SendBytes(msg);
        }

        /// <summary>
        /// Send bytes to all clients
        /// </summary>
        /// <param name="bytes">Bytes to send</param>
        public void SendBytes(Bytes bytes)
        {
            foreach (ClientSocket _socket in clients)
            {
                _socket.SendBytes(bytes);
            }
        }

        /// <summary>
        /// See if there are any new clients
        /// </summary>
        public void AcceptConnections()
        {
            // New clients are added only here, on the polling thread, and never from the accept
            // worker thread.
            listener.Cycle();
        }

        /// <summary>
        /// Access port number
        /// </summary>
        public int Port
        {
            get
            {
                return ServerEndPoint.Port;
            }
        }

        /// <summary>
        /// Add a new client based on a created
        /// socket session
        /// </summary>
        /// <param name="socket">New socket session</param>
        public void AddClient(Socket socket)
        {
            ClientSocket _socket = new ClientSocket(socket);
            // The server subscribes before adding the client, so every data event from the client
            // reaches OnBytes.
            _socket.OnBytes += ReceiveBytes;
            clients.Add(_socket);
        }

        /// <summary>
        /// Clear all clients that have quit
        /// </summary>
        public void ClearClosedConnections()
        {
            int n = clients.Count;

            // Work backwards
            for(int i=n-1; i>=0; i--)
            {
                ClientSocket socket = clients[i];

                if (!socket.IsOpen)
                {
                    // The handler is removed before Close, so a closing client cannot raise data
                    // into the server.
                    socket.OnBytes -= ReceiveBytes;
                    socket.Close();
                    clients.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Receive bytes from client and redirect upwards
        /// </summary>
        /// <param name="sender">Sending client socket</param>
        /// <param name="e">Send/Receive event arguments</param>
        private void ReceiveBytes(object sender, BytesEventArgs e)
        {
            // Empty events are dropped. Subscribers only ever see a non-null Bytes.
            if (e.Bytes != null)
            {
                if (OnBytes != null)
                {
                    OnBytes(this, e);
                }
            }
        }

        /// <summary>
        /// Close the server and clients
        /// </summary>
        public void Close()
        {
            foreach (ClientSocket _socket in clients)
            {
                _socket.Close();
            }

            clients.Clear();

            // Close listener thread
            if (listener != null && IsOpen)
            {
                listener.Stop();
                listener = null;
            }
        }
        #endregion Methods

        #region Properties

        /// <summary>
        /// Server end point and port
        /// </summary>
        public IPEndPoint ServerEndPoint { get; set; }

        /// <summary>
        /// Indicate whether server is open
        /// </summary>
        public bool IsOpen
        {
            // This is false once Close has set listener to null.
            get { return listener != null && listener.IsListening; }
        }

        #endregion Properties

        #region Listener

        /// <summary>
        /// Listens for new connections in its own thread 
        /// to give us a handle to poll for connections
        /// in the main loop.
        /// </summary>
        public class Listener
        {
            #region Members

            /// <summary>
            /// Listener socket
            /// </summary>
            private Socket listener;
            
            /// <summary>
            /// Socket we take in
            /// </summary>
            private Socket toAdd;

            /// <summary>
            /// Parent server
            /// </summary>
            private ServerSocket parent;

            /// <summary>
            /// Listener port
            /// </summary>
            private int port;

            /// <summary>
            /// Thread flag
            /// </summary>
            private bool accepting;

            #endregion Members

            #region Contructors

            /// <summary>
            /// Default constructor
            /// </summary>
            public Listener()
            {
                port = -1;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Start listening
            /// </summary>
            /// <param name="_parent">Parent server</param>
            public void Start(ServerSocket _parent)
            {
                try
                {
                    listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    port = _parent.Port;

                    listener.Bind(_parent.ServerEndPoint);
                    // The backlog is Int32.MaxValue, and the OS caps it at its own maximum.
                    listener.Listen(Int32.MaxValue);

                    accepting = false;

                    parent = _parent;
                }
                catch(Exception)
                {
                    // On failure parent stays null, so IsListening is false and Cycle never queues
                    // an accept.
                    listener = null;
                }
            }

            /// <summary>
            /// Safely close server
            /// </summary>
            public void Stop()
            {
                if (parent != null)
                {
                    try
                    {
                        listener.Close();
                        listener = null;
                    }
                    catch (Exception) { }

                    parent = null;
                }
            }

            /// <summary>
            /// Cycle the listener, called
            /// periodically to pick up new
            /// connections and establish into 
            /// client sockets
            /// </summary>
            public void Cycle()
            {
                // The accepting flag allows only one pending Accept at a time. The next connection
                // is handed over on a later Cycle.
                if (parent != null && !accepting)
                {
                    // Pick up new connection
                    if (toAdd != null)
                    {
                        // A socket accepted by the worker is added on the polling thread, one
                        // Cycle after it was accepted.
                        parent.AddClient(toAdd);
                        toAdd = null;
                    }

                    accepting = true;

                    ThreadPool.QueueUserWorkItem(AttemptConnect, this);
                }
            }

            /// <summary>
            /// Try to collect a client socket
            /// </summary>
            /// <param name="obj"></param>
            public void AttemptConnect(object obj)
            {
                try
                {
                    // This blocks a thread-pool thread until a client connects or the listener
                    // socket is closed.
                    toAdd = listener.Accept();
                }
                catch (SocketException) 
                {
                }
                catch (Exception) { }

                // The flag is cleared after either success or failure, so Cycle will queue another
                // accept.
                accepting = false;
            }

            #endregion Methods

            #region Properties

            /// <summary>
            /// Indicate whether we are listening
            /// </summary>
            public bool IsListening
            {
                get { return (parent != null); }
            }

            #endregion Properties
        }

        #endregion Listener
    }

}
