using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;

/*-------------------------------------
* There are several possible connect errors:
* Bad host-name - 11001 (Windows socket error: host not found)
* port not cofigured or listening on the required port - 10061 (WIndows socket error: connection refused)
* no activity on port - 10060 (Windows socket error: connection timed out)
* 
* tests with a host that is available:
* 
* localHost, sever listening on required port - OK. Connected within 10 ms.
* localHost, no listener on required port - Error reported in about 1 second - unpredictable.
* hostname, server listening on port - OK. Connected within about 12 ms.
* hostname, no listener on required port - Error reported immediately
*/

/* Socket error codes from Windows XP
* There are few enough of these to enumerate them rather than do a master search
* of all the possible Microsoft errors. The following are probably the ones to handle:
*
* WSAEADDRINUSE 10048 port is already in use (or TIME_WAIT state). Only 1 socket can be used
* on a particular port and protocol at a given time.
*
* WSAECONNREFUSED 10061 the attempted connection was refused by the remote host. This may simply mean
* that the server is not running at the required port at the moment.
*
* WSAEFAULT 10014 bad pointer used in call
* WSAEINPROGRESS 10036 This is an asynchrnous call that is already in progress
* WSAEINTR 10004 interupted by another call
* WSAEINVAL 10022 invalid argumemt
* WSAEMfILE 10024 no more socket descriptors available
* WSAEMSGSIZE 10040 the message was too large to fit into the buffer supplied
* WSAENETDOWN 10050 network unavailable
* WSAENETUNREACH 10051 network cant be reached from this host at this time
* WSAENOBUFS 10055 No free buffer space
* WSAENOTCONN 10057 socket is not connected
* WSAENOTSOCK 10038 descriptor is not a socket
* WSAEOPNOTSUPP 10045 Item not supported
* WSAEPROTONOSUPPORT 10043 requested protocol is not supported
* WSAESOCKTNOSUPPORT 10044 socket type not supported
* WSAETIMEDOUT 10060 connection timed out. May mean remote host is down or unreachable
* WSASYSNOTREADY 10091 Network support not ready
* WSAVERNOTSUPPORT 10092 Version not supported - check WSAStartup
*/

namespace IXMETRA.IO
{
	/// <summary>
	/// TCP client device. Every Cycle it either keeps trying to connect (client side) or drains
	/// pending bytes. A silent drop is noticed by CheckSocketConnection after a quiet period.
	/// </summary>
	public class ClientSocketDevice:Device
	{
		private EventHandler socketBytesSent;
        
		private string host;                        // given by constructor
		private int port;
        private int ident = 0;

		private IPAddress addr;						// resolved from host
        public Socket socket;						// active

		private bool isLocal;
		private bool isResolving;
		private bool isOpen;
		private bool isOpening;
		private bool isServer;                      // socket was created by server accept
		private bool reportOpen;
		private bool hasShutDown;
        private OnIDBytes idBytes;                  // for mul;ti threading with ID
        private EventHandler connectionGone;        // check it after no activity for a while
		private Bytes active;						// temporary bytes to read data

        private DateTime lastActivity;              // timer, used to check the connection when to much time elapses without activity

        public event EventHandler SocketBytesSent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { socketBytesSent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { socketBytesSent -= value; }
        } // SocketBytesSent

        private Int32 receiveTimeout = 10;          // seconds
		
		//--------- constructors ---------------------

		
		public ClientSocketDevice( string _host, int _port )
		{
			hasShutDown = false;
			host = _host;
			port = _port;

			// A localhost link resolves its address inline in Open instead of on a worker thread.
			isLocal = (host.ToLower() == "localhost" || host == "127.0.0.1");
			isResolving = false;
			isServer = false;
			isOpen = false;
			reportOpen = false;
			connectionGone = null;
            ResetActivityTimer();
			
			active = new Bytes();
			active.Capacity = 1024;

			// One socket for the object (a failed connect replaces it with a new one, see AcceptConnect).
			// After Shutdown sets it to null, Open cannot reconnect it, so callers recreate the
			// device (see HasShutdown).
			socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
		} // Client constructor

		// constructor for the socket from listening to accept connection
		public ClientSocketDevice( Socket fromServer )
		{
			hasShutDown = false;
			IPEndPoint iPEP = (IPEndPoint)fromServer.RemoteEndPoint;	// What endpoint is it from
			IPAddress iPA = iPEP.Address;
			host = SocketInfo.GetHost( iPA );							// get the ip address
			port = iPEP.Port;											// and the service port

			isLocal = false;
			isServer = true;
			isOpen = true;
			reportOpen = false;
			connectionGone = null;
            ResetActivityTimer();
			
			active = new Bytes();
			active.Capacity = 1024;
			
			socket = fromServer;										// grab the new socket for use
		} // ServerToThis Constructor

        public DateTime LastActivity { get { return lastActivity; } }

		private static void BytesCleaner( Bytes bytes ){ bytes.Empty(); } // used when the socket is cleaned up

		
		public override void Close()
		{
			Shutdown();						// clean up the CLIENT socket (doesnt bother the SERVER) 
			base.Close();					// from the parent class
		} // Close

		/// <summary>
		/// Safe to call repeatedly: ObjectDisposedException from an already closed socket is
		/// swallowed. IsOpenChanged fires only on the open-to-closed change.
		/// </summary>
		private void Shutdown()
        {
            try
            {
                if (socket != null)
                {
                    socket.Shutdown(SocketShutdown.Both);       // no more transmit and no more receive
                    socket.Close();                             // clean it up
                }
                socket = null;                                  // garbage collect
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("ClientSocketDevice.Shutdown - shutdown error: " + e.ToString());
            }
            if (isOpen)
            {
                isOpen = false;
                OnIsOpenChanged();
            }
			// Set even if the close threw, so owners can always detect that this instance is
			// finished.
			hasShutDown = true;
		} // Shutdown
        
		// is open when connected
		public override bool IsOpen { get{ return isOpen; } }

        public bool HasShutdown { get { return hasShutDown; } } // Used by CheckedClientSocketDevice to achieve a reset

		public bool IsTheSameAs( string _host, int _port )
		{
            return host == _host && port == _port;
		} // IsTheSameAs

			
		public override void SendBytes( Bytes bytes )
		{
			// Sends are dropped, not queued, while closed.
			if (!isOpen || bytes == null) return;	// the connection has to be open and bytes must be valid

			try
			{
                int sent = socket.Send( bytes.GetData(), 0, bytes.Length, SocketFlags.None );
                // Only a real send counts as activity. That postpones the keep-alive check and
                // cancels any pending drop report.
                if (sent > 0)
                {
                    ClearConnectionGone();  // If activity has taken place, CheckSocketConnection done if no response.
                    ResetActivityTimer();   // reset after a sende, so that keep-alive timer starts after a send
                    if (socketBytesSent != null) socketBytesSent( this, EventArgs.Empty );    // this is set when a send is completed
                }
			}
            catch (SocketException e)
            {
                System.Diagnostics.Debug.WriteLine("ClientSocketDevice.SendBytes: " + e.ToString());
                // A failed send closes the socket for good; the owner has to replace the device.
                Shutdown();
            }
		} // Send

		public override void Cycle()                // in the Device parent class (IDevice)
		{
            if (!isOpen)                        // Not connected. isOpen is set in on accept connect
            {
                if (!isServer)                      // Listening connections don't need to do anything else here...
                {
                    try
                    {
                        Open();                         // ... but client sockets do. Make sure the connectiion is open
                    }
                    catch (Exception e)                 // Just in case - dont crash like we did with the StorageDevice!
                    {
                        System.Diagnostics.Debug.WriteLine("ClientSocketDevice.Cycle: " + e.ToString());
                    }
                }
                return;                         // if not open, get out here
            }

            // Open, check whether to report isOpenChanged
            if (reportOpen)                     // this is so that the open calls will return while connection is in progress
            {
                OnIsOpenChanged();              // (would that cause a call back to this Cycle method? Safer to use a flag perhaps)
                reportOpen = false;
            }

            // Process open link
            try
            {
                // The reused buffer is cleared first so handlers only ever see this cycle's bytes.
                Bytes rxd = active;
                rxd.Empty();

                if (Receive(rxd))                       // node returns with isOpen false if the host does an orderly shutdown
                {
                    ReceiveBytes(rxd);                  // for custom incoming byte processing (local echoes and Modem simulator )
                    ReceiveIDBytes(rxd);                // data received from remote device; dispatched by device I/O managers
                }
            }
            catch (SocketException e)
            {
                System.Diagnostics.Debug.WriteLine("ClientSocketDevice.Cycle: " + e.ToString());
                Close();                                // S001: for the windows or environment exit.
            }
        } // Cycle

        /// <summary>
        /// Poll returning readable together with zero bytes available is the usual sign that the
        /// peer closed. In that case the close is scheduled for the next timer cycle, and only
        /// once, rather than done here.
        /// </summary>
        public void CheckSocketConnection()             // call when no activity for a period so that port failure can be reported
        {
            try
            {
                // Restarted first so the check does not repeat on every cycle while the link stays
                // idle.
                ResetActivityTimer();
                if (this.socket.Poll(1, SelectMode.SelectRead) && (this.socket.Available == 0))
                {
                    if (connectionGone == null)
                    {
                        connectionGone = new EventHandler(ConnectionGone);
                        Timer.Current.FireNextCycle(connectionGone);
                    }
                }
                else
                {
                    ClearConnectionGone();  // in case it was set in error
                }
            }
            catch (SocketException e)
            {
                System.Diagnostics.Debug.WriteLine("CheckSocketConnection: " + e.ToString());
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine("CheckSocketConnection: " + e.ToString());
            }
        }

        /// <summary>
        /// Appends everything currently queued to bytes. Returns true only if at least one byte
        /// arrived. Loops at most 26 times so a steady stream cannot hold the cycle.
        /// </summary>
        public bool Receive(Bytes bytes)						// default read with timeout
        {
            if (!isOpen) return false;
            int Attempts = 25;                          // How many times should we wait for data on the client port.
            int BytesReceivied = 0;						// Number of bytes actually received.
            int ExceptCount = 0;                        // Prevent this from looping on an unlikely problem
            bool BytesWereReceived = false;             // Return value.
            bool Cycle = true;

            if (socket == null) System.Diagnostics.Debug.WriteLine("ClientSocketDevice.Receive: socket is null");

            while (Cycle)
            {	// Keep reading bytes until there aren't any more.
                try
                {
                    //Check to see if bytes are available.			If non-zero, read them.
                    // Available (FIONREAD) tells how many bytes can be read without blocking, so the
                    // Receive below never waits.
                    int bytesInPort = socket.Available;

                    if (bytesInPort > 0)
                    {
                        //There are bytes to process, resize our array accordingly.
                        int PriorSize = bytes.Length;
                        bytes.SetLength(PriorSize + bytesInPort);

                        BytesReceivied = socket.Receive(bytes.Data, PriorSize, bytesInPort, 0);
                        // Trims the buffer when fewer bytes came than were announced, e.g. 100
                        // announced and 60 read leaves Length = PriorSize + 60.
                        if (BytesReceivied < bytesInPort)    // 0 (no data), <0 if error. Can it be < bytesInPort? May not be reliable?
                        {
                            bytes.SetLength(PriorSize + BytesReceivied);
                        }
                        if (BytesReceivied > 0)
                        {
                            ResetActivityTimer();
                            ClearConnectionGone();
                            BytesWereReceived = true;
                        }
                    }
                    else
                    {
                        Cycle = false;
                    }
                }
                catch (SocketException e)
                {
                    System.Diagnostics.Debug.WriteLine("Server socket receive error 1: " + e.Message);
                    BytesReceivied = 0;
                }
                catch (Exception e) // 10014 WSAEFAULT (Bad address) has shown up here.
                {
                    System.Diagnostics.Debug.WriteLine("Server socket receive error 2: " + e.Message);
                    BytesReceivied = 0;
                }
                // Counts every pass, including failed ones, so repeated exceptions also end
                // the loop after 26 tries.
                if (++ExceptCount > Attempts) Cycle = false;   // Out of the circular loop if we have checked enough times.
            } // while (Cycle)

            return BytesWereReceived;
        } // Receive

		public int Ident { get{ return ident; } set{ ident = value; } }
		public string Host { get{ return host; } }
		public int Port { get{ return port; } }
		public bool IsOpening{ get{ return isOpening; } }

		/// <summary>
		/// Fired by the timer after CheckSocketConnection sees a drop. Closing here makes IsOpen
		/// false.
		/// </summary>
		public void ConnectionGone( object sender, EventArgs args )
		{
			Close();					// ClientSocketDevice.Cycle checks open periodically and calls Open if not open
			ClearConnectionGone();		// reduce a heap of timer runs if site not available
		} // ConnectionGone

		public void ClearConnectionGone()
		{
			if (connectionGone != null)
			{
				Timer.Current.Remove( connectionGone );
				connectionGone = null;
			}
		} // ClearConnectionGone
        //================== IO Managers use this ID and event to dispatch bytes from worker thread=========
        //Event for clients (CAN NOTE!!)
        public event OnIDBytes IDBytes { add{ idBytes += value; }
            remove{ idBytes -= value; }
        } // OnIDByte (Event only for clients using multi-threading)
        // Called when bytes are available - By Asynch read completed or Receive within Cycle
        public virtual void ReceiveIDBytes( Bytes bytes )
        {
            // Tags the bytes with Ident so one handler can tell several sockets apart.
            if (idBytes != null) idBytes(ident, bytes);
        } 
        // If given an address, routines will connect to it rather than look up the host. If NULL, they
    // will lookup the host.
    private void ResolveIPAddress( object state )
    {
        isResolving = true;
        addr = SocketInfo.GetAddress( host );
        isResolving = false;
    } // ResolveIPAddress

    private void ResolveIPAddress( object sender, EventArgs args )
    {
        isResolving = true;
        addr = SocketInfo.GetAddress( host );
        isResolving = false;
    } // ResolveIPAddress

    // returns true when the connection is open or has been started
    private bool Open()
    {
        if (isOpen) return true;
        if (isOpening) return false;

        if (addr == null && !isResolving)   // if the Address has not been resolved, try to do this
        {                                   // may succeed fairly quickly, depending on DNS.
            // Set here as well, before the work is queued, so the next Cycle does not queue a
            // second lookup.
            isResolving = true;
            if (isLocal)
            {	// just do it
                ResolveIPAddress( this, EventArgs.Empty );                 // call this directly - it does not need to be asynchronous
            }
            else
            {	// ! local
                if (AsyncActionThread != null)  // Let this happen on its own thread, or on thread pool
                {
                    AsyncActionThread.TheTimer.FireASAP( new EventHandler( ResolveIPAddress ) );
                }
                else
                {
                    ThreadPool.QueueUserWorkItem( new WaitCallback( ResolveIPAddress ) ); 
                }
            }
        } // not resolving

        // A lookup that fails leaves addr null and isResolving false, so the next Cycle queues it
        // again.
        if (addr == null) return false;         // cant connect untll Address is determined - no host name

        try
        {
            // Cleared by whichever connect path runs, including on failure, so a failed attempt
            // does not block later retries.
            isOpening = true;
            if (AsyncActionThread != null)  // Let this happen on its own thread, or on thread pool
            {
                AsyncActionThread.TheTimer.FireASAP(DoSynchronousConnection);
            }
            else
            {       // Asynchronous connect
                IPEndPoint iPEP = new IPEndPoint( addr, port );
                AsyncCallback ac = new AsyncCallback( AcceptConnect );
                socket.BeginConnect( iPEP, ac, socket );	// start asynchronous accept here - AceptConnect is called
                                                        // with status. It is not at all guaranteed that this will actually complete...
            }
            return true;                            // started ok. Not connected yet.
        }
        catch (Exception e)
        {
            System.Diagnostics.Debug.WriteLine("ClientSocketDevice.Open: " + e.ToString());
            isOpening = false;
            return false;
        }
    } // Open

    /// <summary>
    /// Blocking connect, run on the action thread so the cycle thread is not held up.
    /// </summary>
    private void DoSynchronousConnection(object sender, EventArgs args)
    {
        if (socket == null)
        {
            System.Diagnostics.Debug.WriteLine("ClientSocketDevice.DoSynchronousConnection - socket == null");
            return;
        }                // take care: can be null
        try
        {
            IPEndPoint iPEP = new IPEndPoint(addr, port);
            socket.Connect(iPEP);
            // Only the first change to open asks Cycle to report it.
            bool wasOpen = isOpen;
            isOpen = true;
            if (!wasOpen)
            {
                reportOpen = true;
                ResetActivityTimer();       // for link keep alive
            }
        }
        catch (SocketException e)
        {
            System.Diagnostics.Debug.WriteLine("ClientSocketDevice.DoSynchronousConnection: " + e.ToString());
            // Expect to check this later. This does not mean quit trying.
        }
        catch (Exception e)
        {
            System.Diagnostics.Debug.WriteLine("ClientSocketDevice.DoSynchronousConnection: " + e.ToString());
        }
        isOpening = false;
    } // DoSynchronousConnecton

    private void AcceptConnect(IAsyncResult iar)
    {
        try
        {
            socket.EndConnect(iar);

            bool wasOpen = isOpen;
            isOpen = true;
            if (!wasOpen)
            {
                ResetActivityTimer();       // for link keep alive
                reportOpen = true;
            }
        }
        catch (SocketException e)
        {
            System.Diagnostics.Debug.WriteLine("ClientSocketDevice.AcceptConnect: " + e.ToString());
            // Expect to check this later. This does not mean quit trying. The next attempt gets a
            // fresh socket: under Mono a connect on a socket whose connect failed never completes.
            if (socket == iar.AsyncState)
            {
                socket.Close();
                socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
            }
        }
        catch (Exception e)
        {
            System.Diagnostics.Debug.WriteLine("ClientSocketDevice.AcceptConnect: " + e.ToString());
        }
        isOpening = false;
    } // AcceptConnect

    private void ResetActivityTimer()       // for link keep alive
    {
        lastActivity = DateTime.Now;
    }

    /// <summary>
    /// Blocks until exactly size bytes have been read. Throws TimedOut after receiveTimeout seconds
    /// in total, e.g. 10 s means 10000 ms measured from entry.
    /// </summary>
    public int Read(byte[] buffer, int offset, int size)
    {
        int tickCount = Environment.TickCount;
        // Wait for data to be ready.
        Int32 dataRead = 0;
        do
        {
            List<Socket> TheSocket = new List<Socket>(new Socket[] { socket });
            // The timeout argument is in microseconds: each wait lasts up to 100 ms; the overall
            // limit comes from the TickCount check.
            Socket.Select(TheSocket, null, null, 100000);     // (false = error) 
            if (Environment.TickCount > (tickCount + receiveTimeout * 1000))
            {
                // For few apps to exceed the max Int32 value, it will wrap to a negative value if it will reach
                // max. Int32 between the last call to this method and the next one.
                System.Diagnostics.Debug.WriteLine("ClientSocketDevice.Read: receive TIMED OUT: size was " + size.ToString());
                throw new SocketException((int)SocketError.TimedOut);
            }
            // Nothing to read yet: wait again instead of blocking in Receive.
            if (TheSocket.Count == 0)
                continue;
            try
            {
                dataRead += socket.Receive(buffer, offset + dataRead, size - dataRead, 0);
            }
            catch (SocketException ex)
            {
                // Temporary conditions are retried after 30 ms. Any other error is passed to the
                // caller.
                if (ex.ErrorCode == (int)SocketError.WouldBlock ||
                    ex.ErrorCode == (int)SocketError.IOPending ||
                    ex.ErrorCode == (int)SocketError.NoBufferSpaceAvailable)
                {
                    Thread.Sleep(30);
                    // Socket buffer can be full or not enough buffer is available,
                    // however, TCP stack will try indefinitely to handle this case
                    // Also Pending IO indication is only for async call, thus temporise and try again
                    continue;
                }
                throw;
            }
        }
        while (dataRead < size);
        return dataRead;
    } // Read

    private enum SocketError : int
    {
        IOPending = 997,
        NoBufferSpaceAvailable = 10055,
        TimedOut = 10060,
        WouldBlock = 10035,
    } // SocketError
    }
}
