/*
 * Bridges serial com ports and TCP server sockets inside a Windows Forms window, forwarding bytes
 * along configured port-to-port routes. The constructor loads the configuration, registers each
 * configured com port with the TCP port it is exposed on, adds the configured routes and opens
 * server sockets, then starts a background thread running Run. Run polls every 40 ms: it lets the
 * control handler process messages, accepts clients, reads each open com port and pushes the bytes
 * through TransferData along forward and reverse routes and to that port's own socket clients,
 * then has sockets read from and prune their clients. Bytes a socket raises through OnBytes reach
 * HandleSocketInput and go to the com port mapped to that socket. The route and port dictionaries
 * are shared between that thread and the public route methods.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Lorlerix.LD5.Common;
using Router.Config;
using Router.Control;
using ComPort = Router.Control.ComPort;

namespace Router
{
    public class RouterForm : Form
    {
        private System.ComponentModel.IContainer components;        
        /// <summary>
        /// Background thread running Run; started as the last step of the constructor.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Checked by Run before each pass; set true by the Closed handler or the finalizer, after
        /// which the loop exits at its next check.
        /// </summary>
        private bool endThread;
        /// <summary>
        /// Maps a TCP port number to the com port number behind it; TransferData and
        /// HandleSocketInput use it to choose a serial write over a socket send.
        /// </summary>
        private Dictionary<int, int> socketToComPort;
        /// <summary>
        /// Reverse of socketToComPort, used by Run to find the TCP port node of a com port that
        /// produced data.
        /// </summary>
        private Dictionary<int, int> comPortToSocket;
        // local port to remote port
        private Dictionary<int, List<int>> routes;
        /// <summary>
        /// Output port to the input ports routed to it bidirectionally, so data arriving at an
        /// output can flow back; unidirectional routes add nothing here.
        /// </summary>
        private Dictionary<int, List<int>> reverseRoutes;
        // keyed by tcp port number
        private Dictionary<int, TimedComPort> comPortList;
        // keyed by tcp port number
        private Dictionary<int, ServerSocket> sockets;
        /// <summary>
        /// TCP ports whose server sockets bind to loopback only; an entry must exist before
        /// CreateServerSocket runs for that port.
        /// </summary>
        private Dictionary<int, bool> protectedSockets;
        private RouterConfig config;
        /// <summary>
        /// Control channel on Settings.App.ControlPort, cycled once per pass in Run; its
        /// ConfigChanged event updates com port parameters.
        /// </summary>
        private TTPControl messageHandler;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Hooks the Closed event that stops the Run loop; the client area is 110 by 0 pixels.
        /// </summary>
        private void InitializeComponent()
        {
			this.SuspendLayout();
			// 
			// RouterForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(110, 0);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RouterForm";
			this.Text = "Router";
			this.Closed += new System.EventHandler(this.RouterForm_Closed);
			this.ResumeLayout(false);
        }

        public RouterForm()
        {
            Thread.CurrentThread.Name = "Main Thread";

            this.InitializeComponent();

            // Must run before the MFPresent and GnssPresent checks below.
            HardwareVariant.Load();

            // The config must exist before the com port, device and bridge loops below read from
            // it.
            InitConfig(Settings.App.GetConfigFile());

            comPortList = new Dictionary<int, TimedComPort>();
            routes = new Dictionary<int, List<int>>();
            reverseRoutes = new Dictionary<int, List<int>>();
            socketToComPort = new Dictionary<int, int>();
            comPortToSocket = new Dictionary<int, int>();
            sockets = new Dictionary<int, ServerSocket>();
            protectedSockets = new Dictionary<int, bool>();
            
            // External ports get both a com port entry and a serial line mode.
            foreach (ExtComPortParam comPortParam in config.ExtCom.ExternalComs)
            {
                AddComPort(comPortParam);
                SetPortMode(comPortParam);
            }

            if (HardwareVariant.MFPresent)
            {
                AddDevice(config.IALA);
            }

            if (HardwareVariant.GnssPresent)
            {
                AddDevice(config.GNSS);
            }
            // The L-band device is added on every hardware variant, unlike IALA and GNSS.
            AddDevice(config.LBand);

            // Routes come after all com ports so AddRoute can tell com-mapped ports apart and
            // create sockets only for plain TCP ports.
            foreach (TCPBridgeConfig route in config.Bridges.Bridges)
            {
                AddRoute(route.InputPort, route.OutputPort, route.UniDirectional);
            }

            // Creates the sockets for com-mapped ports, which AddRoute skipped; protected ones
            // bind to loopback.
            foreach (var entry in socketToComPort)
            {                
                CreateServerSocket(entry.Key);
            }

			messageHandler = new TTPControl(Settings.App.ControlPort, Settings.App.IsProtected, this);
			messageHandler.ConfigChanged += ComConfigChanged;

            // Starting last means Run sees fully built maps and a ready message handler.
            thread = new Thread(new ThreadStart(Run));
            thread.Name = "RouterForm";            
            thread.Start();
            
        }

        /// <summary>
        /// Only signals the loop to stop; the thread is not joined here.
        /// </summary>
        ~RouterForm()
        {
            endThread = true;
        }

        /// <summary>
        /// Returns the config object itself, the same one SaveConfig writes.
        /// </summary>
        public RouterConfig Config
        {
            get { return this.config; }
        }

        public void SaveConfig()
        {
            // Writes to the path from Settings.App, the same one the constructor loaded from.
            config.Save(Router.Config.Settings.App.GetConfigFile());
        }

		/// <summary>
		/// Defaults to a bidirectional route.
		/// </summary>
		public void AddRoute(int inputPort, int outputPort)
		{
			AddRoute(inputPort, outputPort, false);
		}

		/// <summary>
		/// Adding the same pair twice stores it twice in the lists, so TransferData would send each
		/// chunk twice to that output.
		/// </summary>
		public void AddRoute(int inputPort, int outputPort, bool uniDirectional)
		{			
			// Ensure socket exists
			if (!socketToComPort.ContainsKey(inputPort) && 
				!sockets.ContainsKey(inputPort))
			{
				// Not a comport, create socket
				CreateServerSocket(inputPort);
			}			

			if (!socketToComPort.ContainsKey(outputPort) &&
				!sockets.ContainsKey(outputPort))
			{
				// Not a comport, create socket
				CreateServerSocket(outputPort);
			}

			if (!routes.ContainsKey(inputPort))
			{
				routes[inputPort] = new List<int>();
			}
			routes[inputPort].Add(outputPort);

			if (!uniDirectional)
			{
				// Reverse the direction
				if (!reverseRoutes.ContainsKey(outputPort))
				{
					reverseRoutes[outputPort] = new List<int>();
				}
				reverseRoutes[outputPort].Add(inputPort);
			}
		}

		/// <summary>
		/// An outputPort below zero removes every output of inputPort. Example: routes[5000] =
		/// [6000, 7000]; RemoveRoute(5000, -1) collects both, deletes the routes entry, then drops
		/// 5000 from reverseRoutes[6000] and reverseRoutes[7000], deleting lists left empty.
		/// Sockets created for the route stay open.
		/// </summary>
		public void RemoveRoute(int inputPort, int outputPort)
		{
			System.Diagnostics.Trace.WriteLine(string.Format("Entered RouterForm.RemoveRoute: ({0}, {1})", inputPort, outputPort));
			List<int> reverseOutputs;

			if (routes.ContainsKey(inputPort))
			{
				// Find the output ports and remove the input route
				reverseOutputs = routes[inputPort].FindAll(x => x == outputPort || outputPort < 0);
				routes[inputPort].RemoveAll(x => x == outputPort || outputPort < 0);
				if (routes[inputPort].Count == 0)
				{
					// No outputs remain, remove the entry
					routes.Remove(inputPort);
				}

				// remove the reverse routes
				foreach (int reverseOutput in reverseOutputs)
				{
					// A unidirectional route has no reverse entry, hence the key check; RemoveAll
					// drops every copy of inputPort, including ones from duplicate routes.
					if (reverseRoutes.ContainsKey(reverseOutput))
					{
						// remove the reverse
						reverseRoutes[reverseOutput].RemoveAll(x => x == inputPort);

						if (reverseRoutes[reverseOutput].Count == 0)
						{
							// nothing left, remove totally
							reverseRoutes.Remove(reverseOutput);
						}
					}
				}
			}

			System.Diagnostics.Trace.WriteLine("Left RouterForm.RemoveRoute");
		}

		/// <summary>
		/// Empties only the route maps; sockets and com port mappings stay, so com data still
		/// reaches its own socket clients.
		/// </summary>
		public void ClearAllRoutes()
		{
			routes.Clear();
			reverseRoutes.Clear();
		}

		/// <summary>
		/// Replaces any socket already stored for the port and subscribes HandleSocketInput to its
		/// incoming bytes.
		/// </summary>
		private void CreateServerSocket(int tcpPort)
        {
			IPAddress ipAddress = protectedSockets.ContainsKey(tcpPort) ? IPAddress.Loopback : IPAddress.Any;
            sockets[tcpPort] = new ServerSocket(new IPEndPoint(ipAddress, tcpPort));
            sockets[tcpPort].OnBytes += HandleSocketInput;            
        }

        /// <summary>
        /// Data2 is optional and skipped when its port is zero or negative; Data1 and Config are
        /// always registered.
        /// </summary>
        private void AddDevice(BuiltInDeviceConfig device)
        {
            AddComPort(device.Data1);
            if (device.Data2.Port > 0)
            {
                AddComPort(device.Data2);
            }
            AddComPort(device.Config);            
        }

        private void AddComPort(StandardParam p)
        {
            // comPortList is keyed by the com port number, so two parameters naming the same com
            // port leave only the last TimedComPort.
            comPortList[p.ComPort] = new TimedComPort(p.ComPort, (int)p.BaudRate, p.DataBits, p.Parity, p.StopBits);
            socketToComPort[p.Port] = p.ComPort;
            comPortToSocket[p.ComPort] = p.Port;

            if (p.IsProtected)
            {
                protectedSockets[p.Port] = true;
            }
        }

        /// <summary>
        /// External com numbers 3, 4 and 5 map to serial lines COM1, COM2 and COM3; for any other
        /// number no line mode is set.
        /// </summary>
        private void SetPortMode(ExtComPortParam p)
        {
            //map comport numbers to control port numbers.
            if (p.ComPort == 3)
            {
                ComPorts.SetSerialLine(ComPort.COM1, p.PortType);
            }
            else if (p.ComPort == 4)
            {
                ComPorts.SetSerialLine(ComPort.COM2, p.PortType);
            }
            else if (p.ComPort == 5)
            {
                ComPorts.SetSerialLine(ComPort.COM3, p.PortType);
            }
        }

       
        /// <summary>
        /// Null byte events are ignored. Route forwarding here uses only routes, never
        /// reverseRoutes, and never sends to plain sockets.
        /// </summary>
        private void HandleSocketInput(object sender, BytesEventArgs e)
        {
            if (e.Bytes != null)
            {
                ServerSocket sckt = sender as ServerSocket;
                // Is this a com port? write non-echo
                if (socketToComPort.ContainsKey(sckt.Port))
                {
                    int comPort = socketToComPort[sckt.Port];
                    comPortList[comPort].SendData(e.Bytes);
                }

                if (routes.ContainsKey(sckt.Port))
                {
                    // Only ports 29016 and 29017 forward socket input along their routes; data
                    // from other sockets goes only to their own com port. Sending it on normally
                    // would loop back to the client through loopback mode. Only nonzero outputs
                    // that are TCP ports mapped to a com port receive the data; others are skipped.
                    if(sckt.Port == 29016 || sckt.Port == 29017)
                    {
                        //Special case. Message may be from a client in reponse to a loopback mode
                        //message. Just writing the data out as we would normally would cause a loop. 
                        //(loopback->client->router->loopback->client.....)
                        List<int> outputList; 
                        // Cannot yield null here because the ContainsKey check above guarantees an
                        // entry.
                        routes.TryGetValue(sckt.Port, out outputList);                        
                        foreach (int outputPort in outputList)
                        {
                            if (outputPort!=0 && socketToComPort.ContainsKey(outputPort) && comPortList.ContainsKey(socketToComPort[outputPort])) { comPortList[socketToComPort[outputPort]].SendData(e.Bytes); }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only an exception outside the per-cycle try, such as from creating the buffer or from
        /// Sleep, reaches the outer catch, which ends the thread without logging.
        /// </summary>
        private void Run()
        {
            // An exception within one cycle is logged and the loop carries on with the next cycle.
            try
            {
                // buffer for incoming data
                Bytes recvBuffer = new Bytes("recvBuffer");
				
                // Checked after each sleep, so a stop request takes effect within one pass plus 40
                // ms.
                while (endThread == false)
                {
                    try
                    {
                    // Check for and process control messages 
                    messageHandler.Cycle();

                    // Check for new clients
                    foreach (ServerSocket socket in sockets.Values)
                    {
                        socket.AcceptConnections();                        
                    }

                    // Check for are we routing out to a Comm port from the data received
                    foreach (TimedComPort comPort in comPortList.Values)
                    {
                        // Only ports for which Open returns true are read in this pass.
                        if (comPort.Open())
                        {
                            Bytes recvByt = comPort.ReadData(recvBuffer);

                            if (recvByt != null)
                            {
                                if (recvByt.Length > 0)
                                {

                                    // If the com port number has no TCP mapping, the indexer
                                    // throws; the per-cycle catch logs it and the remaining ports
                                    // wait for the next pass.
                                    int node = comPortToSocket[comPort.Port];
                                    // Example: bridge 7000 to 6000 with 6000 mapped to COM4 gives
                                    // routes[7000] = [6000] and reverseRoutes[6000] = [7000];
                                    // bytes read from COM4 find no forward route for 6000, but the
                                    // reverse map sends them to socket 7000.
                                    TransferData(routes, node, recvByt);
                                    TransferData(reverseRoutes, node, recvByt);

                                    // Also push to socket clients if this port has a server
                                    if (sockets.ContainsKey(node))
                                    {
                                        // Clients of the com port's own socket also get the bytes,
                                        // alongside any routed destinations.
                                        sockets[node].SendBytes(recvByt);
                                    }

                                }
                            }
                        }
                    }


                    // read OUT data from clients
                    foreach (ServerSocket socket in sockets.Values)
                    {
                        socket.ReadFromClients();                        
                    }

                    // remove closed connections
                    foreach (ServerSocket socket in sockets.Values)
                    {
                        socket.ClearClosedConnections();
                    }

                    }
                    catch (Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine("RouterForm.Run cycle failed: " + ex);
                    }

                    // Caps the loop at about 25 passes a second and sets the polling latency.
                    Thread.Sleep(40);
                }
                
            }
            catch (Exception)
            {
                // close and leave
            }
        }

        /// <summary>
        /// For each destination, a com-mapped port gets a serial write and takes precedence over a
        /// socket on that port, whose clients then miss the data; otherwise a listening socket gets
        /// the bytes; ports with neither are skipped.
        /// </summary>
        private void TransferData(Dictionary<int, List<int>> routeMapping, int tcpPort, Bytes b)
        {
            if (routeMapping.ContainsKey(tcpPort))
            {
                // There is a route from this port, to somewhere
                List<int> destinationPorts = routeMapping[tcpPort];
                foreach (int destination in destinationPorts)
                {
                    // is there a com port
                    if (socketToComPort.ContainsKey(destination))
                    {
                        int comPort = socketToComPort[destination];
                        if (comPortList.ContainsKey(comPort))
                        {
                            comPortList[comPort].SendData(b);
                        }
                    }
                    else if (sockets.ContainsKey(destination))
                    {
                        sockets[destination].SendBytes(b);
                    }
                }
            }
        }

        private void RouterForm_Closed(object sender, System.EventArgs e)
        {
            // Signals Run to leave its loop; the thread is not joined, so a pass in progress still
            // finishes.
            endThread = true;
        }

        private void ComConfigChanged(object sender, ComConfigEventArgs e)
        {
            // Unknown com port numbers are ignored, so a change can only adjust a port registered
            // at startup, not add one.
            int port = e.Param.ComPort;
            if (comPortList.ContainsKey(port))
            {
                comPortList[port].SetParam(e.Param);
            }            
        }
        
        /// <summary>
        /// Initialise the form config
        /// </summary>
        private void InitConfig(string configPath)
        {
            // A null result leads to defaults, Init and an immediate save, so the next start finds
            // a file.
            config = RouterConfig.Load(configPath);
            if (config == null)
            {
                // Create defaults
                config = new RouterConfig();
                config.Init();
                SaveConfig();
            }

        }
    }
}
