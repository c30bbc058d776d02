using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using Router.Config;

namespace Router.Control
{
	/// <summary>
	/// The router's TTP control server. Clients of the control port send one command a line
	/// (Title[,param...]) and get a TTPReply for each. Cycle is called from the router's polling
	/// thread, so commands run between routing cycles.
	/// Commands:
	///   GetOutputStreamInfo,COMn
	///   SetOutputStreamInfo,SerialExt,COMn,baud,bits,stop,parity[,mode]
	///   SetOutputStreamInfo,SerialInt,module,role,baud,bits,stop,parity
	///   AddRoute,inputPort,outputPort[,uniDirectional]
	///   RemoveRoute,inputPort[,outputPort]
	///   ClearAllRoutes
	///   SaveConfig
	/// </summary>
	public class TTPControl
	{
		#region Members

		/// <summary>
		/// Control port server.
		/// </summary>
		private ServerSocket server;

		/// <summary>
		/// Request parser.
		/// </summary>
		private TTPParser parser;

		/// <summary>
		/// The router the commands act on.
		/// </summary>
		private RouterForm form;

		#endregion

		#region Constructor

		/// <summary>
		/// Opens the control port. A protected control port binds to loopback and accepts only local clients.
		/// </summary>
		/// <param name="controlPort">TCP control port</param>
		/// <param name="isProtected">True to accept local clients only</param>
		/// <param name="_form">The router</param>
		public TTPControl (int controlPort, bool isProtected, RouterForm _form)
		{
			form = _form;
			parser = new TTPParser ();
			parser.NewMessage += HandleMessage;

			IPAddress address = isProtected ? IPAddress.Loopback : IPAddress.Any;
			server = new ServerSocket (new IPEndPoint (address, controlPort));
			server.OnBytes += HandleBytes;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Accepts clients, reads and answers their requests, drops closed clients.
		/// </summary>
		public void Cycle ()
		{
			server.AcceptConnections ();
			server.ReadFromClients ();
			server.ClearClosedConnections ();
		}

		private void HandleBytes (object sender, BytesEventArgs e)
		{
			parser.Parse (e.Bytes);
		}

		private void HandleMessage (object sender, EventArgs e)
		{
			TTPMessage message = parser.Message;
			List<string> param = new List<string> (message.Params);
			TTPReply reply = new TTPReply (message, ResponseCode.Success);

			switch (message.Title)
			{
			case "GetOutputStreamInfo":
				reply.Code = GetOutputStreamInfo (param, reply);
				break;
			case "SetOutputStreamInfo":
				reply.Code = SetOutputStreamInfo (param, reply);
				break;
			case "AddRoute":
				reply.Code = AddRoute (param);
				break;
			case "RemoveRoute":
				reply.Code = RemoveRoute (param);
				break;
			case "ClearAllRoutes":
				form.ClearAllRoutes ();
				form.Config.Bridges.Bridges.Clear ();
				break;
			case "SaveConfig":
				form.SaveConfig ();
				break;
			default:
				reply.Code = ResponseCode.UnrecognisedCommand;
				break;
			}

			server.SendString (reply.Encode ());
		}

		/// <summary>
		/// Answers a com port's settings, its line type if external, its TCP port and the bridges at that port.
		/// </summary>
		private ResponseCode GetOutputStreamInfo (List<string> param, TTPReply reply)
		{
			TTPPortNum portNum;
			if (param.Count != 1 || !TryParse (param[0], out portNum))
			{
				return ResponseCode.InvalidParameters;
			}

			TTPComParams comParams = new TTPComParams ();
			StandardParam comParam = FindComPort ((int)portNum, comParams);
			if (comParam == null)
			{
				return ResponseCode.UnknownPort;
			}

			AddStreamInfo (comParam, comParams, reply);
			return ResponseCode.Success;
		}

		/// <summary>
		/// Changes a com port's settings (and an external port's line type) and raises ConfigChanged.
		/// </summary>
		private ResponseCode SetOutputStreamInfo (List<string> param, TTPReply reply)
		{
			TTPComParams comParams = new TTPComParams ();
			if (!comParams.Decode (string.Join (",", param.ToArray ())))
			{
				return ResponseCode.InvalidParameters;
			}

			StandardParam comParam;
			TTPComParams found = new TTPComParams ();
			if (comParams.IsExternal)
			{
				comParam = FindComPort ((int)comParams.ComPortNum, found);
				if (comParam != null && !found.IsExternal)
				{
					comParam = null;
				}
			}
			else
			{
				comParam = FindChannel (comParams.Module, comParams.PortRole);
			}

			if (comParam == null)
			{
				return ResponseCode.UnknownPort;
			}

			ComPortMode mode = ComPortMode.RS232;
			if (comParams.IsExternal && param.Count > 6 && !TryParse (param[6], out mode))
			{
				return ResponseCode.InvalidParameters;
			}

			comParam.BaudRate = (StandardParam.BaudRates)(int)comParams.Baud;
			comParam.DataBits = (int)comParams.DataBits;
			comParam.StopBits = (comParams.StopBits == TTPStopBits.stop2) ? StopBits.Two : StopBits.One;
			comParam.Parity = (comParams.Parity == TTPParity.even) ? Parity.Even :
				((comParams.Parity == TTPParity.odd) ? Parity.Odd : Parity.None);

			ExtComPortParam extParam = comParam as ExtComPortParam;
			if (extParam != null && param.Count > 6)
			{
				extParam.PortType = mode;
				if (extParam.ComPort >= 3 && extParam.ComPort <= 5)
				{
					ComPorts.SetSerialLine ((ComPort)(extParam.ComPort - 3), mode);
				}
			}

			EventHandler<ComConfigEventArgs> handler = ConfigChanged;
			if (handler != null)
			{
				handler (this, new ComConfigEventArgs (comParam));
			}

			FindComPort (comParam.ComPort, found);
			AddStreamInfo (comParam, found, reply);
			return ResponseCode.Success;
		}

		/// <summary>
		/// Adds a route (bi-directional unless the third parameter is true) and keeps it in the config.
		/// </summary>
		private ResponseCode AddRoute (List<string> param)
		{
			int inputPort;
			int outputPort;
			bool uniDirectional = false;
			if (param.Count < 2 || param.Count > 3 ||
				!int.TryParse (param[0], out inputPort) || !int.TryParse (param[1], out outputPort) ||
				(param.Count == 3 && !bool.TryParse (param[2], out uniDirectional)))
			{
				return ResponseCode.InvalidParameters;
			}

			form.AddRoute (inputPort, outputPort, uniDirectional);
			form.Config.Bridges.Bridges.Add (new TCPBridgeConfig (inputPort, outputPort, uniDirectional));
			return ResponseCode.Success;
		}

		/// <summary>
		/// Removes the route from the input port to the output port, or all its routes when no output is given.
		/// </summary>
		private ResponseCode RemoveRoute (List<string> param)
		{
			int inputPort;
			int outputPort = -1;
			if (param.Count < 1 || param.Count > 2 || !int.TryParse (param[0], out inputPort) ||
				(param.Count == 2 && !int.TryParse (param[1], out outputPort)))
			{
				return ResponseCode.InvalidParameters;
			}

			form.RemoveRoute (inputPort, outputPort);
			form.Config.Bridges.Bridges.RemoveAll (
				x => x.InputPort == inputPort && (x.OutputPort == outputPort || outputPort < 0));
			return ResponseCode.Success;
		}

		/// <summary>
		/// Response lines of a com port: its settings, "Mode, RS232" for an external port,
		/// "Socket, tcpPort" and "Bridge, input, output, uniDirectional" for each bridge at that TCP port.
		/// </summary>
		private void AddStreamInfo (StandardParam comParam, TTPComParams found, TTPReply reply)
		{
			TTPComParams comParams = new TTPComParams (comParam);
			comParams.Module = found.Module;
			comParams.PortRole = found.PortRole;
			reply.AddResponseLine (comParams.Encode ());

			ExtComPortParam extParam = comParam as ExtComPortParam;
			if (extParam != null)
			{
				reply.AddResponseLine (string.Format ("Mode, {0}", extParam.PortType));
			}

			reply.AddResponseLine (string.Format ("Socket, {0}", comParam.Port));

			foreach (TCPBridgeConfig bridge in form.Config.Bridges.Bridges)
			{
				if (bridge.InputPort == comParam.Port || bridge.OutputPort == comParam.Port)
				{
					reply.AddResponseLine (string.Format ("Bridge, {0}, {1}, {2}",
						bridge.InputPort, bridge.OutputPort, bridge.UniDirectional));
				}
			}
		}

		/// <summary>
		/// Finds a com port in the config; sets found's module and role (EXTCOM for an external port).
		/// </summary>
		private StandardParam FindComPort (int comPort, TTPComParams found)
		{
			foreach (ExtComPortParam extParam in form.Config.ExtCom.ExternalComs)
			{
				if (extParam.ComPort == comPort)
				{
					found.PortRole = DataStreamPortRole.EXTCOM;
					return extParam;
				}
			}

			foreach (BuiltInModule module in Enum.GetValues (typeof (BuiltInModule)))
			{
				foreach (DataStreamPortRole role in new DataStreamPortRole[] {
					DataStreamPortRole.DATA1, DataStreamPortRole.DATA2, DataStreamPortRole.CONFIG })
				{
					StandardParam param = FindChannel (module, role);
					if (param != null && param.ComPort == comPort)
					{
						found.Module = module;
						found.PortRole = role;
						return param;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Finds a built-in card's channel in the config; null if it has no port.
		/// </summary>
		private StandardParam FindChannel (BuiltInModule module, DataStreamPortRole role)
		{
			RouterConfig config = form.Config;
			BuiltInDeviceConfig device = (module == BuiltInModule.GNSS) ? config.GNSS :
				((module == BuiltInModule.IALA) ? config.IALA : config.LBand);

			StandardParam param = null;
			switch (role)
			{
			case DataStreamPortRole.DATA1:
				param = device.Data1;
				break;
			case DataStreamPortRole.DATA2:
				param = device.Data2;
				break;
			case DataStreamPortRole.CONFIG:
				param = device.Config;
				break;
			}

			return (param != null && param.Port > 0) ? param : null;
		}

		private static bool TryParse<T> (string text, out T value)
		{
			value = default (T);
			if (!Enum.IsDefined (typeof (T), text))
			{
				return false;
			}
			value = (T)Enum.Parse (typeof (T), text, false);
			return true;
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised when a command has changed a com port's settings.
		/// </summary>
		public event EventHandler<ComConfigEventArgs> ConfigChanged;

		#endregion
	}
}
