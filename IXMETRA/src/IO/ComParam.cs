/*
 * Bundles one serial port's settings, defaulting to port 1 at 9600 baud, 8 data bits, no parity,
 * one stop bit and no handshake.
 */
using System.IO.Ports;

namespace IXMETRA.IO
{
	public class ComParam
	{
		public ComParam()
		{
			ComPort = new ComPort();
			Baud = new ComBaud(9600);
			DataBits = 8;
			Parity = Parity.None;
			StopBits = StopBits.One;
			Handshake = new ComHandshake();
		}
		
		public ComPort ComPort;
		public ComBaud Baud;
		public int DataBits;
		public Parity Parity;
		public StopBits StopBits;
		public ComHandshake Handshake;
	}
}
