/*
 * Trace listener that sends each message, prefixed with an HH:mm:ss.fff timestamp and, when given,
 * the category, to DebugChannel on the port passed to the constructor, which opens that port.
 */
using System;

using System.Diagnostics;

using IXMETRA.IO;

namespace Lorlerix.API.Tools
{
	public class SocketPublisher : TraceListener
	{
		int outputPort = 9404;

		public SocketPublisher(int outputPort)
		{
			this.outputPort = outputPort;
			DebugChannel.Open(outputPort);
		}


		public override void Write(string message)
		{
			DebugChannel.Send(outputPort, DateTime.Now.ToString("HH:mm:ss.fff") + ": " + message);
		}

		public override void Write(string message, string category)
		{
			DebugChannel.Send(outputPort, DateTime.Now.ToString("HH:mm:ss.fff") + ": " + category + " - " + message);
		}
		
		public override void WriteLine(string message)
		{
			// The newline is appended before Write, so the timestamp appears once per line.
			Write(message + Environment.NewLine);
		}

		public override void WriteLine(string message, string category)
		{
			Write(message + Environment.NewLine, category);
		}
	}
}
