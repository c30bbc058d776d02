using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using IXMETRA.IO;

namespace IXMETRA.IO
{
    /// <summary>
    /// A socket device that listens for inbound connection requests
    /// </summary>
    public class ServerSocketDevice : Device, IBytesServer
    {
        /// <summary>
        /// Create a new server device on the speciified port
        /// </summary>
        /// <param name="_port">Port on which to listen</param>
        public ServerSocketDevice(int _port) : this(_port, true) { }
        
        /// <summary>
        /// Create a new server device on the speciified port
        /// </summary>
        /// <param name="_port">Port on which to listen</param>
        /// <param name="asyncMode">A thread is created to perform the reading from the port (minimizes blocking the calling thread)</param>
        public ServerSocketDevice(int _port, bool asyncMode)
        {
            this.port = _port;
            this.listener = new Listener(asyncMode);
            // Listening starts in the constructor; if binding fails IsOpen stays false and nothing
            // is thrown.
            this.listener.Start(this);
        }
        /// <summary>
        /// Dispose of this instance and detach all associated output instances
        /// </summary>
        public override void Close()
        {
            foreach (ClientSocketDevice deviceList in this.clients)
            {
                // Handlers are detached before closing so a closing client cannot feed this server
                // data.
                deviceList.OnBytes -= this.ReceiveBytes;
                deviceList.IDBytes -= this.ReceiveIDBytes;
                deviceList.Close();
            }
            this.clients.Clear();
            this.OnClientsChanged();

            // The open-state event is raised only if the listener was actually running.
            if (this.IsOpen)
            {
                if (this.listener != null)
                {
                    this.listener.Stop();
                    this.listener = null;
                }
                this.OnIsOpenChanged();
            }
            base.Close();
        }

        /// <summary>
        /// See whether this object's network port matches another value
        /// </summary>
        /// <param name="_port">Port to compare to this one</param>
        /// <returns>true if the ports are identical</returns>
        public bool IsTheSameAs(int _port)
        {
            return this.port == _port;
        }

        /// <summary>
        /// Whether the socket is open for dynamic input and is therefore available for transfers
        /// </summary>
        public override bool IsOpen
        {
            get
            {
                return (this.listener != null) && this.listener.IsListening;
            }
        }
        /// <summary>
        /// Send bytes to every connected client
        /// </summary>
        /// <param name="bytes"></param>
        public override void SendBytes(Bytes bytes)
        {
            this.SendBytesToAll(bytes);
        }
        /// <summary>
        /// Perform operation cycle by monitoring the network port and carrying each connected client
        /// </summary>
        public override void Cycle()
        {
            if (this.listener != null)
                this.listener.Cycle();
            // Clients are cycled before ClearClosed, so those that closed during this cycle are
            // removed in the same call.
            foreach (ClientSocketDevice deviceList in this.clients)
                deviceList.Cycle();
            this.ClearClosed();
        }

        /// <summary>
        /// Number of the network port on which the socket listens
        /// </summary>
        /// <value>Int32 - port number</value>
        public int Port
        {
            get { return this.port; }
        }
        /// <summary>
        /// Send bytes to every connected client
        /// </summary>
        /// <param name="bytes"></param>
        public void SendBytesToAll(Bytes bytes)
        {
            foreach (ClientSocketDevice client in this.clients)
                client.SendBytes(bytes);
        }
        /// <summary>
        /// Send bytes to all connected clients besides the identified one
        /// </summary>
        /// <param name="bytes"></param>
        public void SendBytesToAllExcept(int clientID, Bytes bytes)
        {
            foreach (ClientSocketDevice client in this.clients)
            {
                if (client.Ident != clientID)
                    client.SendBytes(bytes);
            }
        }
        /// <summary>
        /// Send bytes only to the specific client
        /// </summary>
        /// <param name="bytes"></param>
        public void SendBytesToClient(int clientID, Bytes bytes)
        {
            foreach (ClientSocketDevice client in this.clients)
            {
                if (client.Ident == clientID)
                    client.SendBytes(bytes);
            }
        }
        /// <summary>
        /// Break the connection with the clasecified client
        /// </summary>
        public void DropClient(int clientID)
        {
            foreach (ClientSocketDevice client in this.clients)
            {
                if (client.Ident == clientID)
                    client.Close();
            }
        }

        /// <summary>
        /// Connect a new client to this port
        /// </summary>
        /// <param name="socket">Operating system socket to use for communication (forms the basis of the new external connection as a client)</param>
        public void AddClient(Socket socket)
        {
            ClientSocketDevice newClient = new ClientSocketDevice(socket);
            // Identifiers start at 1 and only grow, so a dropped client's ID is never reused by
            // this server.
            newClient.Ident = this.nextClientID++;
            newClient.OnBytes += this.ReceiveBytes;
            newClient.IDBytes += this.ReceiveIDBytes;
            this.clients.Add(newClient);
            this.OnClientsChanged();
        }

        /// <summary>
        /// The number of clients now connected to this port
        /// </summary>
        /// <value>Int32 - number of clients</value>
        public int NmrClient
        {
            get { return this.clients.Count; }
        }

        /// <summary>
        /// The unique identifier of the clasecified client
        /// </summary>
        /// <param name="i">The index of the client as found in this object's list of clients</param>
        /// <returns>The client's unique integer identifier</returns>
        public int GetClientID(int i)
        {
            return this.clients[i].Ident;
        }

        /// <summary>
        /// Obtain serial input tagged with the identification of the source client
        /// </summary>
        public event OnIDBytes IDBytes
        {
            add { this.idBytes += value; }
            remove { this.idBytes -= value; }
        }

        private event OnIDBytes idBytes = null;

        /// <summary>
        /// Perform operational cycle via event subscribers
        /// </summary>
        /// <param name="sender">Not used</param>
        /// <param name="args">Not used</param>
        public void EventCycle(object sender, EventArgs args)
        {
            this.Cycle();
        }

        /// <summary>
        /// Notify the subscribers that serial input has arrived containing the client ID
        /// </summary>
        /// <param name="ident">Client ID</param>
        /// <param name="bytes">Serial packet</param>
        public virtual void ReceiveIDBytes(int ident, Bytes bytes)
        {
            OnIDBytes delegateList = this.idBytes;
            if (delegateList != null)
                delegateList(ident, bytes);
        }

        /// <summary>
        /// An array of unique integers identifying newly connected clients
        /// </summary>
        /// <value>Array of unique client identifiers</value>
        /// <remarks>
        /// This quantity exist primarily to facilitate data binding to a GridView.  
        /// However, this is not a best-practice as use of GridView.RowCreated method better maintains model/view separation.
        /// </remarks>
        public int[] Clients
        {
            // This returns the cached array itself; it is rebuilt only on ClientsChanged and may
            // be replaced by a new array when the count changes.
            get { return this.clientIDs; }
        }

        /// <summary>
        /// Notify subscribers to the ClientsChanged event
        /// </summary>
        public event EventHandler ClientsChanged
        {
            add { this.clientsChanged += value; }
            remove { this.clientsChanged -= value; }
        }

        /// <summary>
        /// Notify subscribers to the ClientsChanged event
        /// </summary>
        public void OnClientsChanged()
        {
            // The ID array is refreshed before subscribers run, so they read the current list.
            this.AssertClientList();
            EventHandler clientsChangedLocal = this.clientsChanged;
            if (clientsChangedLocal != null)
                clientsChangedLocal(this, EventArgs.Empty);
        }

        private void AssertClientList()
        {
            // Recreate client array
            int nmrClient = this.clients.Count;
            // The array is reallocated only when the count changes; otherwise its contents are
            // overwritten in place.
            if (nmrClient != this.clientIDs.Length)
                this.clientIDs = new int[nmrClient];
            for (int i = 0; i < nmrClient; ++i)
                this.clientIDs[i] = this.clients[i].Ident;
        }

        private bool Open()
        {
            if (this.IsOpen)    // Already open
                return true;

            this.listener.Start(this);
            this.OnIsOpenChanged();
            return this.IsOpen;
        }

        private void ClearClosed()
        {
            bool changed = false;
            int count = this.clients.Count;
            // Iterating backwards lets RemoveAt run without skipping the element after a removed
            // one.
            for (int i = count-1; i >=0; --i)
            {
                ClientSocketDevice current = this.clients[i];
                if (current.IsOpen)
                {
                    // Client responding

                    // Check on connection so we can detect dropouts
                    if ((DateTime.Now - current.LastActivity).TotalSeconds > 15)
                        current.CheckSocketConnection();
                    continue;
                }

                // Detach handlers and remove client
                current.OnBytes -= this.ReceiveBytes;
                current.IDBytes -= this.ReceiveIDBytes;
                current.Close();
                this.clients.RemoveAt(i);
                changed = true;
            }
            if (changed)
                this.OnClientsChanged();
        }

        private int port;
        private Listener listener;
        private EventHandler clientsChanged = null;
        private int nextClientID = 1;
        private int[] clientIDs = new int[0];
        private List<ClientSocketDevice> clients = new List<ClientSocketDevice>(0);

        /// <summary>
        /// A socket that listens for client connection requests
        /// </summary>
        public class Listener
        {
            /// <summary>
            /// Accept thread IDs start at 1000 and are shared across all listeners through this
            /// static counter.
            /// </summary>
            private static int nextID = 1000;

            private bool isAsync = false;
            private bool accepting = false;
            private Socket toAdd;
            private ServerSocketDevice parent;
            private Socket listener;
            private int port;
            private ClockTick wait;

            private TimerThread acceptThread = null;

            /// <summary>
            /// Create a new listener
            /// </summary>
            /// <param name="asyncMode">A thread is created to perform the reading from the port (minimizes blocking the calling thread)</param>
            public Listener(bool asyncMode)
            {
                this.port = -1;
                this.wait = new ClockTick();
                this.isAsync = asyncMode;
            }

            /// <summary>
            /// Whether this listener is both initialized and actively awaiting connections
            /// </summary>
            public bool IsListening
            {
                // Listening is judged by the parent link, which Start sets only after bind and
                // listen succeed.
                get { return this.parent != null; }
            }

            /// <summary>
            /// Start actively listening for connections (either with explicit checks or with a new thread)
            /// </summary>
            /// <param name="_parent">Object to notify of connection success</param>
            public void Start(ServerSocketDevice _parent)
            {
                // Start open worker thread.
                try
                {
                    this.listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Async mode uses a blocking socket on its own thread; sync mode is
                    // non-blocking so Cycle never stalls.
                    this.listener.Blocking = isAsync;
                    this.port = _parent.Port;
                    IPEndPoint local = new IPEndPoint(IPAddress.Any, this.port);

                    // Bind it to the end point. This is equiv to getting an address and port  No is actuall conn.
                    this.listener.Bind(local);

                    // Listen. There are still no actuall connections.
                    this.listener.Listen(int.MaxValue);

                    // The async mode uses a thread to handle the accepting. That thread is 1 threads per
                    // device, so it is much more efficient than having each client that connects hav its on 
                    // async thread
                    if (this.isAsync)
                    {
                        // In async mode one timer thread per listener does the blocking accepts,
                        // not one thread per client.
                        this.acceptThread = new TimerThread("Server accept thread", nextID++, 20.0);
                        this.acceptThread.Start();
                    }

                    // Reset flags
                    this.accepting = false;

                    // Notify of this having been accomplished
                    this.parent = _parent;
                }
                catch (Exception)
                {
                    // Remember that we failed
                    this.listener = null;
                }
            }
            /// <summary>
            /// Respond to an incoming socket
            /// </summary>
            /// <param name="ar">Result info</param>
            public void OnAccept(IAsyncResult ar)
            {
                // Notification that a new device is open
                try
                {
                    if (this.listener != null)
                        this.toAdd = this.listener.EndAccept(ar);
                }
                catch (Exception)
                {
                    // Can't do anything but fail to get the port
                    // Don't crash, just fail quietly.
                }

                // Clearing accepting lets the next Cycle hand over the accepted socket and start
                // another accept.
                this.accepting = false;
            }
            /// <summary>
            /// Stop listening and release the socket and the accepting thread
            /// </summary>
            public void Stop()
            {
                if (this.parent == null)
                    return;

                try
                {
                    // The socket is closed before joining the thread so a blocking Accept on that
                    // thread is released.
                    this.listener.Close();

                    if (this.acceptThread != null)
                    {
                        this.acceptThread.Stop();
                        this.acceptThread.Join();
                        this.acceptThread = null;
                    }
                    this.listener = null;
                }
                catch (Exception)
                {
                    // Don't crash, just fail quietly.
                }
                this.parent = null;
            }
            /// <summary>
            /// Carry out an operational cycle to detect incoming connections
            /// </summary>
            public void Cycle()
            {
                // Do nothing if not listening.
                if (this.parent == null)
                    return;

                // Check whether we need to start accepting a connection, or the last accept is done.

                if (isAsync)
                {
                    // If accepting is false, try to accept a new connection
                    if (!this.accepting)
                    {
                        // There was a connection added. Tell our parent. We need to notify of
                        // a device that was added by our own system. Actually, this is probably
                        // a device that has connected. Makes no sense naming it.
                        if (this.toAdd != null)
                        {
                            // Clients are added on the cycling thread, not the accept thread, so
                            // the client list is only touched by Cycle's caller.
                            this.parent.AddClient(this.toAdd);
                            this.toAdd = null;
                        }

                        // Start accepting before we take action to add a connection
                        this.accepting = true;
                        this.acceptThread.TheTimer.FireASAP(ConnectAsynchronously);
                    }
                }
                else
                {
                    // Check for the wait time being over.
                    if (!this.wait.HasExpired)
                        return;

                    // Set next check time of 1/4 second.
                    this.wait.Init(Now.X + 250);
                    AttemptConnect(false);
                }
            }
            /// <summary>
            /// Try to obtain a socket connection without blocking for an indefinite period if an incoming connection request is unavailable
            /// </summary>
            /// <param name="calledAsynchrously">If true, this method is being called from the asynchronous thread</param>
            public void AttemptConnect(bool calledAsynchrously)
            {
                try
                {
                    Socket current = null;
                    if (calledAsynchrously)
                    {
                        current = this.listener.Accept();
                        // The accepted socket is parked in toAdd for Cycle to hand to the parent.
                        this.toAdd = current;
                    }
                    else
                    {
                        try
                        {
                            // Non-blocking 'Accept' throws if no connection is pending
                            current = this.listener.Accept();
                            // Notify if we have a new device.
                            this.parent.AddClient(current);
                        }
                        catch (SocketException)
                        {
                        }
                    }
                }
                catch (SocketException)
                {

                }
                catch (Exception)
                {
                    // Don't crash, just fail quietly.
                }
            }
            private void ConnectAsynchronously(object sender, EventArgs args)
            {
                this.AttemptConnect(true);
                // Clearing accepting here, after the accept returns, is what lets Cycle collect
                // toAdd.
                this.accepting = false;
            }
        }
    }
}
