/*
 * Holds the two serial handshake switches and converts them to and from four fixed display
 * strings.
 */
using System.ComponentModel;
using System.IO.Ports;

namespace IXMETRA.IO
{
	public class ComHandshake
	{
		/// <summary>
		/// Both switches default to off, matching the DefaultValue attributes.
		/// </summary>
		public ComHandshake()
		{
			xOnXOff = false;
			requestToSend = false;
		}
		
		private ComHandshake(bool xonxoff,bool rts)
		{
			xOnXOff = xonxoff;
			requestToSend = rts;
		}
		
		[DefaultValue(false)]
		public bool XOnXOff
		{
			get { return xOnXOff; }
			set { xOnXOff = value; }
		}
		
		[DefaultValue(false)]
		public bool RequestToSend
		{
			get { return requestToSend; }
			set { requestToSend = value; }
		}
		
		public override string ToString()
		{
			if (XOnXOff) {
				if (RequestToSend) {
					return "XON/XOFF + RTS";
				}
				return "XON/XOFF";
			}
			if (RequestToSend) {
				return "RTS";
			}
			return "None";
		}
		
		/// <summary>
		/// Accepts only the exact, case-sensitive strings ToString produces, so each of the four
		/// settings round-trips. Any other text, including null, yields null.
		/// </summary>
		public static ComHandshake Parse(string text)
		{
			if (text == "XON/XOFF + RTS")
				return new ComHandshake(true,true);
			if (text == "XON/XOFF")
				return new ComHandshake(true,false);
			if (text == "RTS")
				return new ComHandshake(false,true);
			if (text == "None")
				return new ComHandshake(false,false);
			
			return null;
		}
		
		private bool xOnXOff;
		private bool requestToSend;
	}
}
