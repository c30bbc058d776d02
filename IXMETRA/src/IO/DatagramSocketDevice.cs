/*
 * Exchanges UDP datagrams for a Device: the constructor opens the socket at once, SendBytes sends
 * to the resolved host:port, and each Cycle drains the waiting datagrams into ReceiveBytes. A null
 * client is the closed state that all of them test.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace IXMETRA.IO
{
	/// <summary>
	/// UDP device: listens for datagrams on the port and sends datagrams to host:port. Each Cycle
	/// passes on the datagrams that have arrived.
	/// </summary>
	public class DatagramSocketDevice : Device
	{
		private string host;
		private int port;
		private UdpClient client;
		private IPEndPoint remote;

		public DatagramSocketDevice(string _host, int _port)
		{
			host = _host;
			port = _port;
			Open();
		}

		public string Host { get { return host; } }
		public int Port { get { return port; } }

		public override bool IsOpen
		{
			get { return client != null; }
		}

		private void Open()
		{
			try
			{
				IPAddress address;
				// A literal address is used as it is; otherwise the first address that DNS returns
				// for the name is used.
				if (!IPAddress.TryParse(host, out address))
					address = Dns.GetHostAddresses(host)[0];
				remote = new IPEndPoint(address, port);

				client = new UdpClient();
				client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				// Listening on the given port is tried first; if that bind fails, any free port is
				// taken, so the device can still send.
				try { client.Client.Bind(new IPEndPoint(IPAddress.Any, port)); }
				catch (SocketException) { client.Client.Bind(new IPEndPoint(IPAddress.Any, 0)); }
				OnIsOpenChanged();
			}
			catch (Exception)
			{
				if (client != null) client.Close();
				client = null;
			}
		}

		public override void SendBytes(Bytes bytes)
		{
			if (client == null || bytes.Length == 0) return;
			try
			{
				client.Send(bytes.GetData(), bytes.Length, remote);
				EchoSendBytes(bytes);
			}
			catch (SocketException) { }
		}

		public override void Cycle()
		{
			if (client == null) return;
			try
			{
				// Testing Available keeps Receive from blocking, and each datagram becomes one
				// Bytes.
				while (client.Available > 0)
				{
					IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
					byte[] data = client.Receive(ref from);
					ReceiveBytes(new Bytes(data));
				}
			}
			catch (SocketException) { }
		}

		public override void Close()
		{
			if (client != null)
			{
				client.Close();
				client = null;
				OnIsOpenChanged();
			}
			base.Close();
		}
	}
}
