using System;
using System.Text;

using Lorlerix.LD5.Common;

namespace Router.Control
{
	/// <summary>
	/// TTPComParams contains the parameter set used to configure a SerialInt stream obtained from a GetOutputStreamInfo command.
	/// Fields are used according to the type of the stream.
	/// </summary>
	public class TTPComParams
	{
		private TTPPortNum portNum;
		private BuiltInModule module;
		private DataStreamPortRole portRole;
		private bool isComPort;
		private TTPBaud baud;
		private TTPDataBits dataBits;
		private TTPStopBits stopBits;
		private TTPParity parity;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TTPComParams()
		{
			module = BuiltInModule.LBAND;
			portRole = DataStreamPortRole.DATA1;
			isComPort = true;
			baud = TTPBaud.baud9600;
			dataBits = TTPDataBits.bits8;
			stopBits = TTPStopBits.stop1;
			parity = TTPParity.even;
		}

		/// <summary>
		/// The default constructor does not run here, so a data bit, stop bit or parity value with
		/// no matching case leaves that field at its zero enum value rather than the usual
		/// defaults.
		/// </summary>
		public TTPComParams( StandardParam param )
		{
			IsComPort = true;
			// The port number and baud rate are cast directly, so the StandardParam values must
			// match the numeric values of the TTP enums.
			portNum = (TTPPortNum)param.ComPort;

			Baud =(TTPBaud)param.BaudRate;

			// DataBits
			switch( param.DataBits )
			{
			case 5:
				DataBits = TTPDataBits.bits5;
				break;
			case 6:
				DataBits = TTPDataBits.bits6;
				break;
			case 7:
				DataBits = TTPDataBits.bits7;
				break;
			case 8:
				DataBits = TTPDataBits.bits8;
				break;
			default:
				break;
			}

			// StopBits
			switch( param.StopBits )
			{
			case System.IO.Ports.StopBits.One:
				StopBits = TTPStopBits.stop1;
				break;
			case System.IO.Ports.StopBits.Two:
				StopBits = TTPStopBits.stop2;
				break;
			default:
				break;
			}

			// Parity
			switch( param.Parity )
			{
			case System.IO.Ports.Parity.None:
				Parity = TTPParity.none;
				break;
			case System.IO.Ports.Parity.Even:
				Parity = TTPParity.even;
				break;
			case System.IO.Ports.Parity.Odd:
				Parity = TTPParity.odd;
				break;
			default:
				break;
			}

			// Setting the role to EXTCOM makes IsExternal true, so Encode writes the SerialExt
			// form.
			PortRole = DataStreamPortRole.EXTCOM;
		}

		/// <summary>
		/// Encodes the parameters to text in the GetOutputStreamInfo and SetOutputStreamInfo format.
		/// </summary>
		/// <returns></returns>
		public string Encode ()
		{
			StringBuilder builder = new StringBuilder();
			// The form is chosen by port role alone; module and IsComPort are ignored for external
			// streams.
			if (IsExternal)
			{
				builder.Append ("SerialExt, ");
				builder.Append (
					string.Format (
					"{0}, {1}, {2}, {3}, {4}",
					portNum,
					baud,
					dataBits,
					stopBits,
					parity
					));
				return builder.ToString ();
			}
			else
			{
				// internal stream

				builder.Append ("SerialInt, ");

				if (isComPort)
				{
					builder.Append (
						string.Format (
						"{0}, {1}, {2}, {3}, {4}, {5}, {6}",
						module,
						portRole,
						portNum,
						baud,
						dataBits,
						stopBits,
						parity
						));
				}
				else
					// no COM port
				{
					// Without a COM port only the module and role are written, and Decode can
					// never read this form back because it has fewer than seven fields.
					builder.Append (
						string.Format ("{0}, {1}, [NOT a COM port]",
						this.module,
						this.portRole));
				}

				return builder.ToString ();
			}
		}

		/// <summary>
		/// Decodes the text to parameter values.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public bool Decode (string str)
		{
			// Split params on comma

			string [] paramStrArr = str.Split (new char[]{','});

			int nParams = paramStrArr.Length;
			string [] paramArr = new string[nParams];

			// Strip off whitespace

			for (int i = 0 ; i < nParams ; i++)
			{
				paramArr[i] = paramStrArr[i].Trim();
			}

			// Six fields is the shortest valid form, as in SerialExt with port, baud, data bits,
			// stop bits and parity.
			if (paramArr.Length < 6)
			{
				return false; // can't ever be correct
			}

			// At this point, we know we have some fields, but we don't know what they mean.

			TTPPortNum portNumArg;
			TTPBaud baudArg;
			TTPDataBits dataBitsArg;
			TTPStopBits stopBitsArg;
			TTPParity parityArg;

			// External stream

			if (string.Compare (paramArr[0], "SerialExt") == 0)
			{
				// Parse individual args.

				try
				{
					// Enum.Parse is case-sensitive here, so field text must match the enum names
					// exactly as Encode writes them.
					portNumArg = (TTPPortNum)Enum.Parse (typeof (TTPPortNum), paramArr[1], false);
					baudArg = (TTPBaud)Enum.Parse (typeof (TTPBaud), paramArr[2], false);
					dataBitsArg = (TTPDataBits)Enum.Parse (typeof (TTPDataBits), paramArr[3], false);
					stopBitsArg = (TTPStopBits)Enum.Parse (typeof (TTPStopBits), paramArr[4], false);
					parityArg = (TTPParity)Enum.Parse (typeof (TTPParity), paramArr[5], false);
				}
				catch (Exception)
				{
					return false;
				}

				// Set values.

				portNum = portNumArg;
				baud = baudArg;
				dataBits = dataBitsArg;
				stopBits = stopBitsArg;
				parity = parityArg;
				portRole = DataStreamPortRole.EXTCOM;
				return true;
			}

			// internal stream

			if (paramArr.Length != 7)
			{
				return false; // wrong number of params for internal stream
			}

			if (string.Compare (paramArr[0], "SerialInt") != 0)
			{
				return false; // weird param!
			}

			BuiltInModule moduleArg;
			DataStreamPortRole portRoleArg;

			try
			{
				// The internal form has no port number field, so portNum and isComPort keep their
				// earlier values.
				moduleArg = (BuiltInModule)Enum.Parse (typeof (BuiltInModule), paramArr[1], false);
				portRoleArg = (DataStreamPortRole)Enum.Parse (typeof (DataStreamPortRole), paramArr[2], false);
				baudArg = (TTPBaud)Enum.Parse (typeof (TTPBaud), paramArr[3], false);
				dataBitsArg = (TTPDataBits)Enum.Parse (typeof (TTPDataBits), paramArr[4], false);
				stopBitsArg = (TTPStopBits)Enum.Parse (typeof (TTPStopBits), paramArr[5], false);
				parityArg = (TTPParity)Enum.Parse (typeof (TTPParity), paramArr[6], false);

			}
			catch (Exception)
			{
				return false;
			}

			// Set values

			module = moduleArg;
			portRole = portRoleArg;
			baud = baudArg;
			dataBits = dataBitsArg;
			stopBits = stopBitsArg;
			parity = parityArg;

			return true;

		}

		#region Properties

		/// <summary>
		/// The target module.
		/// </summary>
		public BuiltInModule Module
		{
			get { return module; }
			set { module = value; }
		}

		/// <summary>
		/// The port role.
		/// </summary>
		public DataStreamPortRole PortRole
		{
			get { return portRole; }
			set { portRole = value; }
		}

		/// <summary>
		/// The port speed.
		/// </summary>
		public TTPBaud Baud
		{
			get { return baud; }
			set { baud = value; }
		}

		/// <summary>
		/// The number of data bits.
		/// </summary>
		public TTPDataBits DataBits
		{
			get { return dataBits; }
			set { dataBits = value; }
		}

		/// <summary>
		/// The number of stop bits.
		/// </summary>
		public TTPStopBits StopBits
		{
			get { return stopBits; }
			set { stopBits = value; }
		}

		/// <summary>
		/// The parity setting.
		/// </summary>
		public TTPParity Parity
		{
			get { return parity; }
			set { parity = value; }
		}

		/// <summary>
		/// True of the port is actually a com port.
		/// </summary>
		public bool IsComPort
		{
			get { return isComPort; }
			set { isComPort = value; }
		}

		/// <summary>
		/// True if the object refers to an external serial port.
		/// </summary>
		public bool IsExternal
		{
			get { return portRole == DataStreamPortRole.EXTCOM; }
		}

		/// <summary>
		/// The com port number.
		/// </summary>
		public TTPPortNum ComPortNum
		{
			get { return portNum; }
			set { portNum = value; }
		}
		#endregion
	}
}
