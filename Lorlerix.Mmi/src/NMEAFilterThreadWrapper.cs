using System;
using IXMETRA.IO;
using Lorlerix.Mmi.Proxies;

namespace Lorlerix.Mmi
{
	public class NMEAFilterThreadWrapper
	{
		/// <summary>
		/// Null until doWork runs, while CommsCycle is already registered from the constructor.
		/// </summary>
		CheckedClientSocketDevice nmeaSocket;

		// Constructor
		public NMEAFilterThreadWrapper()
		{
			// sets the handler to be called every Cycle, (contains subscriber output devices)	
			IXMETRA.Timer.UI.AddCycle(this.CommsCycle);
		}

		// the thread starting point.
		public void doWork()
		{
			// initializes the input channel
			NMEAFilterProxy.Instance.Init();

			// connects the client (input) socket
			nmeaSocket = new CheckedClientSocketDevice("localhost", 9011);

			// asigns the process to the message
			nmeaSocket.OnBytes += new BytesHandler(this.nmeaSocket_OnBytes);
		}

		// every cycle loop send and reads the messages
		private void CommsCycle(object sender, EventArgs args)
		{
			// Every exception from a cycle is dropped, including the null socket before doWork has
			// run.
			try
			{
				// callback to nmeaSocket_OnBytes -> reads next message
				nmeaSocket.Cycle();

				foreach (ISubscriber sub in NMEAFilterProxy.Instance.GetSubscribers())
				{
					sub.nmeaServerOut.Cycle();
					sub.nmeaClientOut.Cycle();
				}
			}
			catch (Exception)
			{
				// Ignore
			}
		}

		// the key processing code, passes each message on to the subscribers
		private void nmeaSocket_OnBytes(Bytes nmeaMessageBytes)
		{
			string nmeaMessage = nmeaMessageBytes.DirectString();
			// Runs inside nmeaSocket.Cycle, so each message is processed on the timer cycle.
			NMEAFilterProxy.Instance.ProcessMessage(nmeaMessage);
		}
	}
}
