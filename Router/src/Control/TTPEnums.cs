using System;

namespace Router.Control
{
	/// <summary>
	/// The external com ports by their connector name; COM1 to COM3 are the router's com ports 3 to 5.
	/// </summary>
	public enum ComPort
	{
		COM1,
		COM2,
		COM3
	}

	/// <summary>
	/// Line type of an external com port.
	/// </summary>
	public enum ComPortMode
	{
		RS232,
		RS422,
		RS485
	}

	/// <summary>
	/// Com port number in TTP text; each value is the port's number.
	/// </summary>
	public enum TTPPortNum
	{
		COM1 = 1,
		COM2 = 2,
		COM3 = 3,
		COM4 = 4,
		COM5 = 5,
		COM6 = 6,
		COM7 = 7,
		COM8 = 8,
		COM9 = 9,
		COM10 = 10,
		COM11 = 11,
		COM12 = 12,
		COM13 = 13,
		COM14 = 14
	}

	/// <summary>
	/// Baud rate in TTP text; each value is the rate, as in StandardParam.BaudRates.
	/// </summary>
	public enum TTPBaud
	{
		baud4800 = 4800,
		baud9600 = 9600,
		baud19200 = 19200,
		baud38400 = 38400,
		baud57600 = 57600,
		baud115200 = 115200,
		baud230400 = 230400
	}

	/// <summary>
	/// Data bits in TTP text; each value is the number of bits.
	/// </summary>
	public enum TTPDataBits
	{
		bits5 = 5,
		bits6 = 6,
		bits7 = 7,
		bits8 = 8
	}

	/// <summary>
	/// Stop bits in TTP text.
	/// </summary>
	public enum TTPStopBits
	{
		stop1,
		stop2
	}

	/// <summary>
	/// Parity in TTP text.
	/// </summary>
	public enum TTPParity
	{
		none,
		even,
		odd
	}

	/// <summary>
	/// The built-in receiver cards, as in RouterConfig.
	/// </summary>
	public enum BuiltInModule
	{
		LBAND,
		GNSS,
		IALA
	}

	/// <summary>
	/// The role of a stream's com port: a channel of a built-in card, or an external port.
	/// </summary>
	public enum DataStreamPortRole
	{
		DATA1,
		DATA2,
		CONFIG,
		EXTCOM
	}
}
