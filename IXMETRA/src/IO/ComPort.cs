/*
 * Identifies a serial port by number and display name, consulting a shared table of the ports the
 * system reports. The static Ports table is filled when the type is initialised and again on each
 * Refresh. It keeps only names of the form COMn, sorted by n, and lets a caller give a port a
 * Proxy display name or hide it from Names. Construction and Parse both resolve through this
 * table, falling back to a plain COMn name when the port is not listed.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace IXMETRA.IO
{
	public class ComPort
	{
		public ComPort()
		{
			portNo = 0;
			SetPort(1);
		}
		
		public ComPort(int _portNo)
		{
			portNo = 0;
			SetPort(_portNo);
		}
		
		private void SetPort(int _portNo)
		{
			portNo = _portNo;
			// A listed port takes its Proxy as its name. Otherwise the name is built, so port 3,
			// when not present, becomes COM3.
			int port = Ports.FindPort(portNo);
			if (port < 0) {
				name = "COM"+portNo.ToString();
				return;
			}
			name = Ports[port].Proxy;
		}
		
		public string Name
		{
			get { return name; }
		}
		
		public int PortNo
		{
			get { return portNo; }
		}
		
		public override string ToString()
		{
			return name;
		}
		
		public static ComPort Parse(string text)
		{
			// Matches listed ports by Proxy first, then by system name, before trying to read a
			// COM number from the text.
			int i = Ports.FindPort(text);
			ComPort x = new ComPort();
			if (i >= 0) {
				x.portNo = Ports[i].PortNo;
				x.name = Ports[i].Proxy;
				return x;
			}
			
			int _portNo = ParseCom(text);
			if (_portNo < 0) {
				return null;
			}
			
			x = new ComPort();
			x.portNo = _portNo;
			// An unlisted but well-formed name such as COM12 keeps the caller's text as its name.
			x.name = text;
			return x;
		}
	
		/// <summary>
		/// Finds the first digit, requires the three characters before it to be COM in any case,
		/// and parses the rest. XCOM3 gives 3, while COM and COM1a each give -1.
		/// </summary>
		private static int ParseCom(string text)
		{
			char[] checkFor = new char[] { '1','2','3','4','5','6','7','8','9','0' };
			int i = text.IndexOfAny(checkFor);
			if (i < 0) {
				return -1;
			}
			
			if (i < 3 || string.Compare(text.Substring(i-3,3),"COM",true) != 0) {
				return -1;
			}
			
			int portNo = -1;
			try
			{
				portNo = int.Parse(text.Substring(i));
			}
			catch (Exception) {
				return -1;
			}
			
			return portNo;
		}
		
		public static PortInfo Ports = new PortInfo();
		
		public class PortInfo :
		Selection.ISource
		{
			public PortInfo()
			{
				ports = new List<Port>();
				Refresh();
			}
			
			public void Refresh()
			{
				// names first holds the raw system list; UpdateNames then replaces it with the
				// visible ports' Proxy names.
				names = SerialPort.GetPortNames();
				ports.Clear();
				int n = names.Length;
				for (int i = 0; i < n; ++i) {
					OrderedAdd(names[i]);
				}
				UpdateNames();
			}
			
			public int Count
			{
				get { return ports.Count; }
			}
			
			public Port this[int i]
			{
				get { return ports[i]; }
			}
			
			public int FindPort(int portNo)
			{
				int n = ports.Count;
				for (int i = 0; i < n; ++i) {
					if (ports[i].PortNo == portNo)
						return i;
				}
				return -1;
			}
			
			public int FindPort(string text)
			{
				int n = ports.Count;
				for (int i = 0; i < n; ++i) {
					if (ports[i].Proxy == text)
						return i;
				}
				
				for (int i = 0; i < n; ++i) {
					if (ports[i].Name == text)
						return i;
				}
				
				return -1;
			}
			
			public int FindPortNumber(string text)
			{
				int index = FindPort(text);
				if (index < 0)
					return -1;
				
				return ports[index].PortNo;
			}
			
			public int NmrItem
			{
				get { return ports.Count; }
			}
			
			public virtual int GetIdent(int index)
			{
				return ports[index].PortNo;
			}
			
			public virtual string GetName(int index)
			{
				return ports[index].UseName;
			}
			
			public string[] Names
			{
				get { return names; }
			}
			
			private void UpdateNames()
			{
				// The visible ports are counted first so the array is sized exactly before it is
				// filled in list order.
				int n = NmrAvailable();
				names = new string[n];
				int ind = 0;
				int np = ports.Count;
				for (int i = 0; i < np; ++i) {
					Port port = ports[i];
					if (!port.IsHidden) {
						names[ind++] = port.Proxy;
					}
				}
			}
			
			private int NmrAvailable()
			{
				int n = 0;
				foreach (Port port in ports) {
					if (!port.IsHidden)
						n++;
				}
				return n;
			}
			
			/// <summary>
			/// Inserts before the first port with a higher number, keeping the list ascending.
			/// Names that are not COMn are skipped, and equal numbers keep their arrival order.
			/// </summary>
			private void OrderedAdd(string name)
			{
				int number = ParseCom(name);
				if (number < 0)
					return;
				int n = ports.Count;
				for (int i = 0; i < n; ++i) {
					if (number < ports[i].PortNo) {
						ports.Insert(i,new Port(name));
						return;
					}
				}
				ports.Add(new Port(name));
			}
			
			public class Port
			{
				public string Proxy;
				public bool IsHidden = false;

				public Port(string _name)
				{
					name = _name;
					portNo = ParseCom(name);
					IsHidden = false;
					Proxy = name;
				}

				public string Name
				{
					get { return name; }
				}
				
				public int PortNo
				{
					get { return portNo; }
				}
				
				private string name;
				private int portNo;
				
				public string UseName
				{
					get
					{
						if (!string.IsNullOrEmpty(Proxy)) {
							return Proxy;
						}
						return Name;
					}
				}
			}
			
			private List<Port> ports;
			private string[] names;
		}
		
		private int portNo;
		private string name;
	}
}
