/*
 * Describes one output port as a fixed table of fifteen message entries, each created either
 * supported or not supported, together with an ident, a stream ID and an output interval string.
 * The constructor builds the table once and stores the same objects in two lists, one typed for
 * configuration and one read-only. The named properties, indexers, Find and the enumerators all
 * reach those shared entries by fixed position. Every entry's IsEnabledChanged is routed to
 * OnChanged, which re-raises it as this port's Changed event, and changing Interval raises it too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel {
	public class Oem6Port: IPortConfig
	{
		private string ident;
		private string interval;
		private List<IMessageSupportConfig> ports;
		private List<IMessageSupport> readPorts;
		/// <summary>
		/// Fired when a setting is changed.
		/// </summary>
		private EventHandler changed;

		public Oem6Port(string _ident):this(_ident,""){}
		public Oem6Port(string _ident, string streamID)
		{
			// Array order fixes each entry's index, and the named properties below read positions
			// 0 to 14 by number, so inserting or reordering entries here changes what every
			// property returns.
			IMessageSupportConfig[] all = new IMessageSupportConfig[]{
																		 new MessageSupport("GGA"),
																		 new MessageSupport("GLL"),
																		 new MessageSupport("VTG"),
																		 new MessageNotSupported("SVG"),
																		 new MessageNotSupported("GGADP"),
																		 new MessageNotSupported("GNS"),
																		 new MessageSupport("GRS"),
																		 new MessageSupport("GSA"),
																		 new MessageSupport("GST"),
																		 new MessageSupport("GSV"),
																		 new MessageNotSupported("MSS"),
																		 new MessageSupport("RMC"),
																		 new MessageSupport("ZDA"),
																		 new MessageSupport("HDT"),
																		 new MessageNotSupported("ALM"),
																	 };
			ident=_ident;
			int nPort=all.Length;
			interval="ONTIME 1";
			ports=new List<IMessageSupportConfig>(nPort);
			readPorts=new List<IMessageSupport>(nPort);
			for (int i=0;i<nPort; i++)
			{
				// Both lists get the same instance, so an edit made through ports is visible
				// through readPorts.
				ports.Add(all[i]);
				readPorts.Add(all[i]);
				// This subscription is what makes a per-message enable toggle show up as this
				// port's Changed event.
				ports[i].IsEnabledChanged+=new EventHandler(OnChanged);
			}
			StreamID=streamID;
		}
		// Fields for IPortConfig
		string myStreamID;
		public string StreamID{get{return myStreamID;}set{myStreamID=value;}}
		
		public IMessageSupportConfig GGA{get{return ports[0];}}
		public IMessageSupportConfig GLL{get{return ports[1];}}
		public IMessageSupportConfig VTG{get{return ports[2];}}
		public IMessageSupportConfig SVG{get{return ports[3];}}
		public IMessageSupportConfig GGADP{get{return ports[4];}}
		public IMessageSupportConfig GNS{get{return ports[5];}}
		public IMessageSupportConfig GRS{get{return ports[6];}}
		public IMessageSupportConfig GSA{get{return ports[7];}}
		public IMessageSupportConfig GST{get{return ports[8];}}
		public IMessageSupportConfig GSV{get{return ports[9];}}
		public IMessageSupportConfig MSS{get{return ports[10];}}
		public IMessageSupportConfig RMC{get{return ports[11];}}
		public IMessageSupportConfig ZDA{get{return ports[12];}}
		/// <summary>
		/// ALM is at index 14, after HDT at 13, following the array order rather than the order of
		/// these properties.
		/// </summary>
		public IMessageSupportConfig ALM{get{return ports[14];}}
		public IMessageSupportConfig HDT{get{return ports[13];}}

		IMessageSupport IPort.GGA{get{return ports[0];}}
		IMessageSupport IPort.GLL{get{return ports[1];}}
		IMessageSupport IPort.VTG{get{return ports[2];}}
		IMessageSupport IPort.SVG{get{return ports[3];}}
		IMessageSupport IPort.GGADP{get{return ports[4];}}
		IMessageSupport IPort.GNS{get{return ports[5];}}
		IMessageSupport IPort.GRS{get{return ports[6];}}
		IMessageSupport IPort.GSA{get{return ports[7];}}
		IMessageSupport IPort.GST{get{return ports[8];}}
		IMessageSupport IPort.GSV{get{return ports[9];}}
		IMessageSupport IPort.MSS{get{return ports[10];}}
		IMessageSupport IPort.RMC{get{return ports[11];}}
		IMessageSupport IPort.ZDA{get{return ports[12];}}
		IMessageSupport IPort.HDT{get{return ports[13];}}

		#region IPort
		public int Count{get{return ports.Count;}	}
		public IMessageSupportConfig this[int index]	{		get		{			return ports[index];		}	}
		IMessageSupport IPort.this[int index]	{		get		{			return readPorts[index];		}	}

		public string Ident{get{return ident;}}
		public event EventHandler Changed{add{changed+=value;}remove{changed-=value;}}
		public void OnChanged(object sender, EventArgs args)
		{
			// The sender is passed on only when it is a MessageSupport, so any other sender
			// produces an event argument carrying null.
			MessageSupport mp=sender as MessageSupport;
			if (changed!=null) changed(this,new ValueArgs<IMessageSupport>(mp));
		}
		
		public IMessageSupportConfig Find(string name)
		{
			// Linear scan comparing Name with ordinal, case-sensitive ==, where the first match
			// wins and an unknown name returns null.
			foreach (IMessageSupportConfig imsp in readPorts)
			{
				if (imsp.Name==name) return imsp;
			}
			return null;
		}
		IMessageSupport IPort.Find(string name)
		{
			foreach (IMessageSupport imsp in ports)
			{
				if (imsp.Name==name) return imsp;
			}
			return null;
		}

		/// <summary>
		/// An interval change has no message of its own, so it is reported as a change of the GGA
		/// entry at index 0, and assigning the current value raises nothing.
		/// </summary>
		public string Interval{get{return this.interval;}set{if (interval!=value){interval=value;OnChanged(GGA,null);}}}
		public IEnumerator<IMessageSupportConfig> GetEnumerator()
		{return ports.GetEnumerator ();}
		IEnumerator IEnumerable.GetEnumerator()
		{return ports.GetEnumerator ();}
		
		IEnumerator<IMessageSupport> IEnumerable<IMessageSupport>.GetEnumerator()
		{return readPorts.GetEnumerator();}
		public IEnumerable<IMessageSupportConfig> Configs{get{return ports;}}

		#endregion
	}
}
