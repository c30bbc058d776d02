// Stand-in for the device: on the unit, SetSerialLine switches the RS232/RS422/RS485 line drivers of the
// external connectors. Here there are no line drivers; the call is only traced.
using System;

namespace Router.Control
{
	/// <summary>
	/// Line drivers of the external com ports.
	/// </summary>
	public static class ComPorts
	{
		/// <summary>
		/// Switches the line driver of an external port.
		/// </summary>
		/// <param name="port">Connector port</param>
		/// <param name="mode">Line type</param>
		public static void SetSerialLine (ComPort port, ComPortMode mode)
		{
			System.Diagnostics.Trace.WriteLine (string.Format ("ComPorts.SetSerialLine: {0} {1}", port, mode));
		}
	}
}
