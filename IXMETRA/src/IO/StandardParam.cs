/*
 * Describes one I/O endpoint: a serial port, a client, server or datagram socket, a file reader or
 * writer, an ALF reader, external, or none. It can also flatten that endpoint to bytes. The Set
 * methods switch the type and fill only the fields that type uses, leaving the others at earlier
 * or default values. Equality, hashing and ShortDesc look only at the fields relevant to the
 * current type, and Copy raises Updated only when that comparison differs. Property setters raise
 * per-field change events, and WriteTo/ReadFrom store a short type code followed by that type's
 * fields in PC byte order.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using System.IO;
using System.IO.Ports;

namespace IXMETRA.IO
{
	public class StandardParam : MarshalByRefObject, IFlattenable
	{
		public enum IOType
		{
			None,
			SerialPort,
			ClientSocket,
			ServerSocket,
			DatagramSocket,
			FileReader,
			FileWriter,
			ALFReader,
			External,
			/// <summary>
			/// These aliases share ClientSocket's value, so they compare and serialize exactly as
			/// ClientSocket.
			/// </summary>
			Tcp = ClientSocket,
			TCPClient = ClientSocket
		}

		public enum BaudRates
		{
			/// <summary>
			/// Member values are the baud rates themselves, so (int)Baud yields the rate that is
			/// written to the stream and shown in ShortDesc.
			/// </summary>
			b9600  = 9600,
			b4800  = 4800,
			b19200 = 19200,
			b38400 = 38400,
			b57600 = 57600,
			b115200 = 115200,
			b230400 = 230400
		}

		public enum DataBits
		{
			d5 = 5,
			d6 = 6,
			d7 = 7,
			d8 = 8
		}

		public StandardParam()
		{
			Init();
			SetNone();
		}

		public StandardParam(int port, BaudRates baud, DataBits dataBits, Parity parity, StopBits stopBits)
		{
			Init();
			SetSerialPort(port, baud, dataBits, parity, stopBits);
		}

		public StandardParam(string port, BaudRates baud, DataBits dataBits, Parity parity, StopBits stopBits)
		{
			Init();
			SetSerialPort(port, baud, dataBits, parity, stopBits);
		}

		/// <summary>
		/// Only ServerSocket, ClientSocket and DatagramSocket are handled; any other type leaves
		/// the parameter at None from Init. ServerSocket ignores the host.
		/// </summary>
		public StandardParam(IOType type, string host, int port)
		{
			Init();
			switch (type)
			{
				case IOType.ServerSocket:
					SetServerSocket(port); break;
				case IOType.ClientSocket:
					SetClientSocket(host, port); break;
				case IOType.DatagramSocket:
					SetDatagramSocket(host, port); break;
			}
		}

		public StandardParam(StandardParam param)
		{
			Init();
			Copy(param);
		}

		public StandardParam Clone()
		{
			return new StandardParam(this);
		}

		public static StandardParam ClientSocket(string host, int port)
		{
			return new StandardParam(IOType.ClientSocket, host, port);
		}

		public static StandardParam DatagramSocket(string host, int port)
		{
			return new StandardParam(IOType.DatagramSocket, host, port);
		}

		/// <summary>
		/// SetServerSocket ignores the empty host, so Host keeps its Init default.
		/// </summary>
		public static StandardParam ServerSocket(int port)
		{
			return new StandardParam(IOType.ServerSocket, String.Empty, port);
		}

		public void Copy(StandardParam param)
		{
			// Compared before copying, since afterwards the two would compare equal. Only fields
			// relevant to the type count, so copying a different FilePath into a ClientSocket
			// parameter raises no Updated. Each property setter still fires its own change event.
			bool fire = !IsTheSame(param);
			IoType   = param.IoType;
			// The port is copied by name, not by number.
			ComPort  = param.ComPort;
			Baud     = param.Baud;
			Host     = param.Host;
			Port     = param.Port;
			FilePath = param.FilePath;
			ALFHandle = param.ALFHandle;
			TheDataBits = param.TheDataBits;
			Parity = param.Parity;
			StopBits = param.StopBits;
			if (fire) OnUpdate();
		}

		public static bool operator == (StandardParam one, StandardParam two)
		{
			// Two nulls are equal and null never equals an instance; otherwise the result comes
			// from IsTheSame.
			if (ReferenceEquals(one,null)) return ReferenceEquals(two,null);
			return one.IsTheSame(two);
		}

		public static bool operator != (StandardParam one, StandardParam two)
		{
			if (ReferenceEquals(one,null)) return !ReferenceEquals(two,null);
			return !one.IsTheSame(two);
		}

		public bool IsTheSame(StandardParam param)
		{
			// Each type compares only the fields it uses: a ServerSocket on port 8000 equals
			// another on 8000 whatever their hosts.
			if (ReferenceEquals(this,param))  return true;
			if (ReferenceEquals(this,null))   return false;
			if (ReferenceEquals(param,null))  return false;

			if (IoType != param.IoType) return false;
			switch (IoType)
			{
				case IOType.None: { return true; }
				case IOType.SerialPort: { return ComPort==param.ComPort && Baud==param.Baud && TheDataBits==param.TheDataBits && Parity==param.Parity && StopBits==param.StopBits; }
				case IOType.ClientSocket: { return Host==param.Host && Port==param.Port; }
				case IOType.DatagramSocket: { return Host==param.Host && Port==param.Port; }
				case IOType.ServerSocket: { return Port==param.Port; }
				case IOType.FileReader: { return FilePath==param.FilePath; }
				case IOType.FileWriter: { return FilePath==param.FilePath; }
				case IOType.ALFReader: { return FilePath==param.FilePath && ALFHandle==param.ALFHandle; }
			}
			return false;
		}

		public override int GetHashCode()
		{
			// XORs the type's hash with hashes of the fields IsTheSame compares for that type, so
			// equal parameters hash equal. For a serial port, the data bits, parity and stop bits
			// enter through their text form.
			int r = ioType.GetHashCode();
			switch (ioType)
			{
				case IOType.SerialPort:
					r ^= comPort.Name.GetHashCode();
					r ^= (int)Baud;
					r ^= GetDataFormatDesc().GetHashCode();
					break;
				case IOType.ClientSocket:
				case IOType.DatagramSocket:
					r ^= Port;
					r ^= Host.GetHashCode();
					break;
				case IOType.ServerSocket:
					r ^= Port;
					break;
				case IOType.FileReader:
				case IOType.FileWriter:
				case IOType.ALFReader:
					r ^= FilePath.GetHashCode();
					break;
			}
			return r;
		}

		public override bool Equals(object obj)
		{
			// Any exception raised during the comparison is reported as not equal.
			try
			{
				StandardParam param = obj as StandardParam;
				if (param==null) return false;
				return IsTheSame(param);
			}
			catch (Exception) { return false; }
		}

		public override string ToString()
		{
			 return ShortDesc;
		}

		[XmlIgnore]
		public string ShortDesc
		{
			get
			{
				// Types without a case of their own, such as None, FileReader, FileWriter and
				// External, show their type name passed through Utility.RemoveCamelCase.
				string descrip = Utility.RemoveCamelCase(IoType.ToString());
				switch (ioType)
				{
					case IOType.SerialPort:
						// For example, the selector's port name followed by 9600 8-N-1 for 9600
						// baud, eight data bits, no parity and one stop bit.
						descrip = String.Format("{0} {1} {2}", comPort.Name, (int)Baud, GetDataFormatDesc());
						break;
					case IOType.ClientSocket:
						descrip = String.Format("Client {0} {1}", Port, Host);
						break;
					case IOType.ServerSocket:
						descrip = String.Format("Server {0}", Port);
						break;
					case IOType.DatagramSocket:
						descrip = String.Format("Datagram {0} {1}", Port, Host);
						break;
					case IOType.ALFReader:
						descrip = String.Format("ALF Reader ({0})", ALFHandle);
						break;
				}
				return descrip;
			}
		}

		//// Accessors ////

		private IOType    ioType;
		private Selection comPort;
		private BaudRates baud;
		private Parity    parity;
		private DataBits  databits;
		private StopBits  stopbits;

		private void Init()
		{
			IoType    = IOType.None;
			// The selector is built over ComPort.Ports and starts at its first entry. It must
			// exist before any Set method or ComPort property touches it, which is why every
			// constructor calls Init first.
			comPort   = new Selection(IXMETRA.IO.ComPort.Ports);
			comPort.SetToFirst();
			Baud      = BaudRates.b9600;
			Host      = "localhost";
			Port      = 8000;
			FilePath  = "C:\\file.txt";
			ALFHandle = 1;
			TheDataBits = DataBits.d8;
			Parity = Parity.None;
			StopBits = StopBits.One;
		}

		public void SetNone()
		{
			IoType = IOType.None;
		}

		/// <summary>
		/// Writes the selector's Ident directly rather than through ComPortNumber, so
		/// ComPortChanged is not raised here; the other fields go through their change-raising
		/// setters.
		/// </summary>
		public void SetSerialPort(int port, BaudRates baud, DataBits dataBits, Parity parity, StopBits stopBits)
		{
			IoType = IOType.SerialPort;
			comPort.Ident = port;
			Baud = baud;
			TheDataBits = dataBits;
			Parity = parity;
			StopBits = stopBits;
		}

		public void SetSerialPort(string port, BaudRates baud, DataBits dataBits, Parity parity, StopBits stopBits)
		{
			IoType = IOType.SerialPort;
			comPort.Name = port;
			Baud = baud;
			TheDataBits = dataBits;
			Parity = parity;
			StopBits = stopBits;
		}

		/// <summary>
		/// Set methods change only the fields their type needs and do not raise Updated. Other
		/// fields keep their earlier values: Copy still carries them, but WriteTo skips them.
		/// </summary>
		public void SetClientSocket(string host, int port)
		{
			IoType = IOType.ClientSocket;
			Host = host;
			Port = port;
		}

		public void SetDatagramSocket(string host, int port)
		{
			IoType = IOType.DatagramSocket;
			Host = host;
			Port = port;
		}

		public void SetServerSocket(int port)
		{
			IoType = IOType.ServerSocket;
			Port = port;
		}

		public void SetFileReader(string path)
		{
			IoType = IOType.FileReader;
			FilePath = path;
		}

		public void SetFileWriter(string path)
		{
			IoType = IOType.FileWriter;
			FilePath = path;
		}

		public void SetALFReader(string path, int handle)
		{
			IoType = IOType.ALFReader;
			FilePath = path;
			ALFHandle = handle;
		}

		public void SetExternal()
		{
			IoType = IOType.External;
		}

		public IOType IoType
		{
			get { return ioType; }
			set
			{
				// Events fire only on a real change, so assigning the current value is silent; the
				// port, baud, data bits, parity and stop bits setters follow the same rule.
				if (ioType==value) return;
				ioType = value;
				if (IoTypeChanged!=null) IoTypeChanged(this, EventArgs.Empty);
			}
		}
		public event EventHandler IoTypeChanged;

		[XmlIgnore]
		public int ComPortNumber
		{
			get { return comPort.Ident; }
			set
			{
				if (comPort.Ident==value) return;
				comPort.Ident = value;
				if (ComPortChanged!=null) ComPortChanged(this, EventArgs.Empty);
			}
		}

		public string ComPort
		{
			get { return comPort.Name; }
			set
			{
				if (comPort.Name==value) return;
				comPort.Name = value;
				if (ComPortChanged!=null) ComPortChanged(this, EventArgs.Empty);
			}
		}
		
		[XmlIgnore]
		public Selection ComPortSelector
		{
			get { return comPort; }
		}

		public event EventHandler ComPortChanged;


		public BaudRates Baud
		{
			get { return baud; }
			set
			{
				if (baud==value) return;
				baud = value;
				OnBaudChanged();
			}
		}

		public virtual void OnBaudChanged()
		{
			if (BaudChanged!=null) BaudChanged(this, EventArgs.Empty);
		}

		public event EventHandler BaudChanged;

		/// <summary>
		/// Host, Port, FilePath and ALFHandle raise no change events.
		/// </summary>
		public string Host
		{
			get;
			set;
		}

		public int Port
		{
			get;
			set;
		}

		public string FilePath;
		public int ALFHandle;

		public DataBits TheDataBits
		{
			get { return databits; }
			set
			{
				if (databits==value) return;
				databits = value;
				OnDataBitsChanged();
			}
		}

		public virtual void OnDataBitsChanged()
		{
			if (TheDataBitsChanged!=null) TheDataBitsChanged(this, EventArgs.Empty);
		}

		public event EventHandler TheDataBitsChanged;

		public Parity Parity
		{
			get { return parity; }
			set
			{
				if (parity == value) return;
				parity = value;
				OnParityChanged();
			}
		}

		public virtual void OnParityChanged()
		{
			if (ParityChanged != null) ParityChanged(this, EventArgs.Empty);
		}

		public event EventHandler ParityChanged;

		public StopBits StopBits
		{
			get { return stopbits; }
			set
			{
				if (stopbits == value) return;
				stopbits = value;
				OnStopBitsChanged();
			}
		}

		public virtual void OnStopBitsChanged()
		{
			if (StopBitsChanged != null) StopBitsChanged(this, EventArgs.Empty);
		}

		public event EventHandler StopBitsChanged;

		public event EventHandler Updated;

		public virtual void OnUpdate()
		{
			if (Updated!=null) Updated(this, EventArgs.Empty);
		}

		/// <summary>
		/// Joins data bits, the parity initial and stop bits with dashes; for example, 7,
		/// Parity.Even and StopBits.OnePointFive give 7-E-1.5.
		/// </summary>
		private string GetDataFormatDesc()
		{
			StringBuilder descrip = new StringBuilder();
			descrip.AppendFormat("{0}", (int)TheDataBits);
			descrip.AppendFormat("-{0}", Parity.ToString().ToUpper()[0]);
			descrip.Append("-");
			switch (StopBits)
			{
				case StopBits.None: descrip.Append("0"); break;
				case StopBits.One:  descrip.Append("1"); break;
				case StopBits.Two:  descrip.Append("2"); break;
				case StopBits.OnePointFive: descrip.Append("1.5"); break;
			}
			return descrip.ToString();
		}

		//
		//	Flattenable interface
		//

		#region Flattenable interface

		public int BytesRequired
		{
			get
			{
				// Encode uses this to presize the buffer. Strings are counted as four bytes plus
				// their character count.
				int bytes = 1*2; // type (short)
				switch (ioType)
				{
					case IOType.SerialPort:
						// Port, data bits, parity and stop bits take one byte each and baud takes
						// four: eight bytes, plus the two-byte type.
						bytes += 1*4;         // port, databits, parity, stopbits
						bytes += 1*4;            // baud
						break;
					case IOType.ClientSocket:
						bytes += 1*4 + Host.Length;
						bytes += 1*2;            // port
						break;
					case IOType.ServerSocket:
						bytes += 1*2;            // port
						break;
					case IOType.DatagramSocket:
						bytes += 1*4 + Host.Length;
						bytes += 1*2;            // port
						break;
					case IOType.FileReader:
						bytes += 1*4 + FilePath.Length;
						break;
					case IOType.FileWriter:
						bytes += 1*4 + FilePath.Length;
						break;
					case IOType.ALFReader:
						bytes += 1*4 + FilePath.Length;  // length prefixed string
						bytes += 1*4;  // handle
						break;
				}
				return bytes;
			}
		}

		public bool Decode(Bytes bytes)
		{
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// The type code is two bytes, matching the short that WriteTo writes first.
				IOType type = (IOType)reader.ReadInt16();
				switch (type)
				{
					case IOType.SerialPort:
						// Each case reads all its fields before calling its Set method, so an
						// exception from a short stream returns false with the current settings
						// untouched.
						int port = reader.ReadByte();
						// Baud is four bytes, so 115200 and 230400 come back whole.
						BaudRates baud = (BaudRates)reader.ReadInt32();
						DataBits databits = (DataBits)reader.ReadByte();
						Parity parity = (Parity)reader.ReadByte();
						StopBits stopbits = (StopBits)reader.ReadByte();
						// The port arrives as a selector Ident, the number WriteTo stored from
						// ComPortNumber.
						SetSerialPort(port, baud, databits, parity, stopbits);
						break;
					case IOType.ClientSocket:
						string host = reader.ReadString();
						int port3 = reader.ReadUInt16();
						SetClientSocket(host, port3);
						break;
					case IOType.ServerSocket:
						int port1 = reader.ReadUInt16();
						SetServerSocket(port1);
						break;
					case IOType.DatagramSocket:
						string host2 = reader.ReadString();
						int port2 = reader.ReadUInt16();
						SetDatagramSocket(host2, port2);
						break;
					case IOType.FileReader:
						string path = reader.ReadString();
						SetFileReader(path);
						break;
					case IOType.FileWriter:
						string path2 = reader.ReadString();
						SetFileWriter(path2);
						break;
					case IOType.ALFReader:
						string path3 = reader.ReadString();
						int handle = reader.ReadInt32();
						SetALFReader(path3, handle);
						break;
					case IOType.None:
						SetNone();
						break;
					case IOType.External:
						SetExternal();
						break;
					// Unknown codes read nothing more and leave the current settings unchanged,
					// yet still report success.
					default:
						break;
				}
			}
			catch(Exception) { return false; }
			return true;
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write((short)ioType);
			switch (ioType)
			{
				// None, External and unlisted types write only the type code.
				default: break;
				case IOType.SerialPort:
					// Only the low byte of the port number is stored, so only numbers 0 to 255
					// come back unchanged. Socket ports are likewise cut to 16 bits; for example,
					// 70000 is written as 4464.
					writer.Write((byte)ComPortNumber);
					writer.Write((int)Baud);
					writer.Write((byte)(int)TheDataBits);
					writer.Write((byte)Parity);
					writer.Write((byte)StopBits);
					break;
				case IOType.ClientSocket:
					// BinaryWriter.Write(string) adds a length prefix, which ReadString consumes
					// on the read side.
					writer.Write(Host);
					writer.Write((ushort)Port);
					break;
				case IOType.ServerSocket:
					writer.Write((ushort)Port);
					break;
				case IOType.DatagramSocket:
					writer.Write(Host);
					writer.Write((ushort)Port);
					break;
				case IOType.FileReader:
					writer.Write(FilePath);
					break;
				case IOType.FileWriter:
					writer.Write(FilePath);
					break;
				case IOType.ALFReader:
					writer.Write(FilePath);
					// The handle is a four-byte int, read back with ReadInt32.
					writer.Write(ALFHandle);
					break;
			}
		}

		#endregion

	} // class
} // namespace
