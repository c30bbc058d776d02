/*
 * Holds a fixed number of port slots, tracks which one is current, and converts the set to and
 * from a byte block. Slots start empty and are filled by SetPort, while enumeration, Find and
 * encoding walk every slot. Encode sizes the buffer from BytesRequired and writes through WriteTo.
 * Decode hands ReadFrom the same layout: current index, port count, then for each port a message
 * count followed by that many message records. Current resolves the stored index and is set by
 * ident, raising CurrentChanged only when the index moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using IXMETRA;
using IXMETRA.IO;
using Lorlerix.API.GNSSDevice;

namespace Lorlerix.Device.VeltaVel {
	public class Oem6Ports:IPortsConfig
	{
		private EventHandler currentChanged;
		int nPort;
		/// <summary>
		/// -1 means no current port, and Current also returns null for any index past the end of
		/// the list.
		/// </summary>
		int currentIndex=-1;
		
		List<IPortConfig> ports;
		List<IPort> readPorts;

		public Oem6Ports(int _nPort)
		{
			nPort=_nPort;
			ports=new List<IPortConfig>(nPort);
			readPorts=new List<IPort>(nPort);
			Oem6Port p=null;
			// Each slot starts as a null placeholder, and SetPort must fill it before
			// BytesRequired, WriteTo or Find is used, since they dereference every slot.
			for (int i=0;i<nPort;i++)
			{
				ports.Add (p);
				readPorts.Add (p);
			}
		}
		/// <summary>
		/// Worked example: two ports of 15 messages, each message needing 10 bytes, gives 8 + 2 ×
		/// (4 + 150) = 316 bytes.
		/// </summary>
		public int BytesRequired{get{
			// currentindex (int)  line count (int)
			int n=8;
			foreach (IPortConfig p in ports)
			{
				// messagecount (int)
				n+=4;
				foreach (IMessageSupportConfig m in (IEnumerable<IMessageSupportConfig>)p)
				{
					n+=m.BytesRequired;
				}
			}
			return n;
		}}
		public bool Decode(Bytes bytes)
		{
			System.IO.Stream s=new BytesReader (bytes);
			OrderedBinaryReader reader= new OrderedBinaryReader (s,ByteOrder.PC);
			return ReadFrom (reader);
		}
		public Bytes Encode()
		{
			Bytes bytes=new Bytes ();
			// Capacity comes from BytesRequired, whose tally must match what WriteTo emits field
			// for field.
			bytes.Capacity=BytesRequired;
			System.IO.Stream s=new BytesWriter (bytes);
			OrderedBinaryWriter writer=new OrderedBinaryWriter (s, ByteOrder.PC);
			WriteTo (writer);
			return bytes;
		}
		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// Fields are read in the order WriteTo writes them, and any exception such as
				// running out of bytes returns false. currentIndex is assigned before the later
				// reads, so a failure part way through leaves it changed.
				currentIndex=reader.ReadInt32();
				int n=reader.ReadInt32();
				Oem6Ports oem=new Oem6Ports(n);
				for (int i=0;i<n;i++)
				{
					Oem6Port op=new Oem6Port(""); 

					int m=reader.ReadInt32();
					for (int c=0;c<m;c++)
					{
						MessageSupport m0=new MessageSupport("");
						m0.ReadFrom (reader);
					}
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write(currentIndex);
			writer.Write (ports.Count);
			foreach (IPortConfig p in ports)
			{
				// The message count comes before the records so a reader knows how many to
				// consume.
				writer.Write (p.Count);
				foreach (IMessageSupportConfig m in (IEnumerable<IMessageSupportConfig>)p)
				{
					m.WriteTo (writer);
				}
			}
		}
		public void SetPort(int index, IPortConfig port)
		{
			ports[index]=port;
			// Both lists are updated together so the config and read-only views hold the same port
			// at each index.
			readPorts[index]=(IPort)port;
		}
		// IPorts
		public int Length{get{return nPort;}}
		int IPorts.Length{get{return nPort;}}
		public IPortConfig this[int index]{get{return ports[index];}}
		IPort IPorts.this[int index]{get{return ports[index];}}

		
		public IEnumerator<IPortConfig> GetEnumerator()	{return ports.GetEnumerator ();	}
		IEnumerator IEnumerable.GetEnumerator()	{return ports.GetEnumerator ();	}
		IEnumerator<IPort> IEnumerable<IPort>.GetEnumerator()	{return readPorts.GetEnumerator ();	}

		public IPortConfig Find (string name)
		{
			foreach (IPortConfig ip in ports)
			{
				// string.Compare with no options is case-sensitive and culture-sensitive, and the
				// first matching ident wins.
				if (string.Compare(ip.Ident,name)==0) return ip;
			}
			return null;
		}
		IPort IPorts.Find(string name)
		{
			foreach (IPort ip in readPorts)
			{
				if (string.Compare (ip.Ident,name)==0) return ip;
			}
			return null;
		}

		public IPort Current{
			get
			{
				if (currentIndex<0) return null;
				if (currentIndex>=ports.Count) return null;
				return ports[currentIndex];
			}
			// Selection goes through the ident, so when two slots share an ident the earlier slot
			// becomes current regardless of which object was assigned.
			set{SetCurrent (value.Ident);}
		}
		private void SetCurrent(string ident)
		{
			int oldCurrent=this.currentIndex;
			IPortConfig ip=Find (ident);
			if (ip==null)
			{
				// An unknown ident clears the selection, and the event fires only if something had
				// been selected before.
				this.currentIndex=-1;
				if (oldCurrent!=currentIndex)OnCurrentChanged();
				return;
			}
			currentIndex=ports.IndexOf(ip);
			if (oldCurrent!=currentIndex) OnCurrentChanged();
		}
		/// <summary>
		/// Synchronized add and remove lock on this instance, so concurrent subscribe and
		/// unsubscribe calls don't lose handlers.
		/// </summary>
		public event EventHandler CurrentChanged{[MethodImpl(MethodImplOptions.Synchronized)]add{currentChanged+=value;}[MethodImpl(MethodImplOptions.Synchronized)]remove{currentChanged-=value;}}
		protected void OnCurrentChanged()
		{
			// Copying to a local prevents a handler removed on another thread between the null
			// check and the call from causing a null invocation.
			EventHandler temp=currentChanged;
			if (temp!=null)temp(this,EventArgs.Empty);
		}
		#region IPortsConfig
		public IEnumerable<IPortConfig> Configs{get{return ports;}}

		#endregion
	}
}
