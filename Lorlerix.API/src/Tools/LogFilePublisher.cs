/*
 * Trace listener that appends each message, with an HH:mm:ss.fff timestamp, to a file and opens
 * and closes the file on every write.
 */
using System;
using System.Diagnostics;

using IXMETRA.IO;
using System.IO;

namespace Lorlerix.API.Tools
{
	public class LogFilePublisher : TraceListener
	{
		string traceFile = @"\\diagtrace.log";

		public LogFilePublisher(string traceFile)
		{
			this.traceFile = traceFile;
		}

		public override void Write(string message)
		{
			lock (traceFile)
			{
				// Any exception from opening or writing is swallowed, so a missing or locked file
				// drops the message instead of failing the traced call.
				try
				{
					using (StreamWriter w = File.AppendText(traceFile))
					{
						w.Write(DateTime.Now.ToString("HH:mm:ss.fff") + ": " + message);
					}
				}
				catch (Exception) { }
			}

		}

		public override void Write(string message, string category)
		{
			lock (traceFile)
			{
				try
				{
					using (StreamWriter w = File.AppendText(traceFile))
					{
						w.Write(DateTime.Now.ToString("HH:mm:ss.fff") + ": " + category + " - " + message);
					}
				}
				catch (Exception) { }
			}
		}

		public override void WriteLine(string message)
		{
			Write(message + Environment.NewLine);
		}

		public override void WriteLine(string message, string category)
		{
			Write(message + Environment.NewLine, category);
		}
	}
}
