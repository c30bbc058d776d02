using System;
using System.IO.Ports;

namespace Router
{
    /// <summary>
    /// Standard RoutingParam used for many
    /// devices. This should be derrived from
    /// for specialisation
    /// </summary>
    public class StandardParam : MarshalByRefObject
    {
        #region Members

        /// <summary>
        /// Standard and known baud rates
        /// </summary>
        public enum BaudRates
        {
            /// <summary>
            /// Each member's value equals its rate, so the (int) cast in ToString prints the real
            /// baud number.
            /// </summary>
            b9600 = 9600,
            b4800 = 4800,
            b19200 = 19200,
            b38400 = 38400,
            b57600 = 57600,
            b115200 = 115200,
            b230400 = 230400
        }

        #endregion Members

        #region Constructors

        /// <summary>
        /// Default Constructor
        /// </summary>
        public StandardParam()
        {
            // Every field starts from a known value, so a new param is usable before anything is
            // copied in.
            SetToDefault();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="param">Param to copy</param>
        public StandardParam(StandardParam param)
        {
            // This constructor skips SetToDefault and takes every field from the source, so the
            // source must not be null.
            Copy(param);
        }

        #endregion Constructors

        #region Operators

        /// <summary>
        /// ToString operator
        /// </summary>
        /// <returns>String representation</returns>
        public override string ToString()
        {
            // Example: "COM9:9001 115200 8N1". Any parity other than None or Even, including Mark
            // and Space, prints as "O".
            return string.Format("COM{0}:{1} {2} {3}{4}{5}",
                ComPort, Port, (int)BaudRate, DataBits,
                ((Parity == Parity.None) ? "N" : ((Parity == Parity.Even) ? "E" : "O")),
                (int)StopBits);
        }

        #endregion Operators

        #region Methods

        /// <summary>
        /// Creates a copy of this object
        /// </summary>
        /// <returns>A copy</returns>
        public StandardParam Clone()
        {
            return new StandardParam(this);
        }

        /// <summary>
        /// Copies parameters from another
        /// </summary>
        /// <param name="param">Paramters to copy</param>
        public void Copy(StandardParam param)
        {
            Host = param.Host;
            Port = param.Port;
            ComPort = param.ComPort;
            BaudRate = param.BaudRate;
            DataBits = param.DataBits;
            Parity = param.Parity;
            StopBits = param.StopBits;
            IsProtected = param.IsProtected;
        }

        /// <summary>
        /// Sets parameters to defaults
        /// </summary>
        public void SetToDefault()
        {
            Host = "localhost";
            // A value of -1 means no TCP port or COM port has been assigned.
            Port = -1;
            ComPort = -1;
            BaudRate = BaudRates.b9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            IsProtected = false;
        }

        /// <summary>
        /// Sets serial port parameters
        /// </summary>
        /// <param name="baud">Baud rate</param>
        /// <param name="dataBits">Data bits</param>
        /// <param name="stopBits">Stop bits</param>
        /// <param name="parity">Parity</param>
        public void SetParams(int baud, int dataBits, int stopBits, int parity)
        {
            // These casts do no range check. A baud value outside the BaudRates members is stored
            // as it is.
            BaudRate = (BaudRates)baud;
            DataBits = dataBits;
            StopBits = (StopBits)stopBits;
            Parity = (Parity)parity;
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Socket host address
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Socket port
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// COM port number
        /// </summary>
        public int ComPort { get; set; }

        /// <summary>
        /// Standard and known baud rates
        /// </summary>
        public BaudRates BaudRate { get; set; }

        /// <summary>
        /// Data bits
        /// </summary>
        public int DataBits { get; set; }

        /// <summary>
        /// Parity flag
        /// </summary>
        public Parity Parity { get; set; }

        /// <summary>
        /// Stop bits
        /// </summary>
        public StopBits StopBits { get; set; }

        /// <summary>
        /// When true, writing to COM port is protected
        /// by scrambling a dummy NMEA message on the port
        /// </summary>
        public bool IsProtected { get; set; }

        #endregion Properties
    }

}
