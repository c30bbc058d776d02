using System;

namespace Router.Config
{
    /// <summary>
    /// A route from one TCP port to another: data reaching the input goes out of the
    /// output, and back too unless it is uni-directional
    /// </summary>
    public class TCPBridgeConfig
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public TCPBridgeConfig()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="inputPort">Input TCP port</param>
        /// <param name="outputPort">Output TCP port</param>
        /// <param name="uniDirectional">True if data flows input to output only</param>
        public TCPBridgeConfig(int inputPort, int outputPort, bool uniDirectional)
        {
            InputPort = inputPort;
            OutputPort = outputPort;
            UniDirectional = uniDirectional;
        }

        /// <summary>
        /// Input TCP port
        /// </summary>
        public int InputPort { get; set; }

        /// <summary>
        /// Output TCP port
        /// </summary>
        public int OutputPort { get; set; }

        /// <summary>
        /// True if data flows input to output only
        /// </summary>
        public bool UniDirectional { get; set; }
    }
}
