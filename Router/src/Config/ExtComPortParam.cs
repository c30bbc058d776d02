using System;
using Router.Control;

namespace Router.Config
{
    /// <summary>
    /// An external com port: its routing parameters and its line type
    /// </summary>
    public class ExtComPortParam : StandardParam
    {
        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public ExtComPortParam()
        {
            PortType = ComPortMode.RS232;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tcpPort">TCP port</param>
        /// <param name="portType">Line type</param>
        /// <param name="comPort">Com port number</param>
        /// <param name="baudRate">Baud rate</param>
        public ExtComPortParam(int tcpPort, ComPortMode portType, int comPort, BaudRates baudRate)
        {
            Port = tcpPort;
            PortType = portType;
            ComPort = comPort;
            BaudRate = baudRate;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="param">Param to copy</param>
        public ExtComPortParam(ExtComPortParam param)
            : base(param)
        {
            PortType = param.PortType;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Line type (RS232, RS422, RS485)
        /// </summary>
        public ComPortMode PortType { get; set; }

        #endregion Properties
    }
}
