using System;
using System.Collections.Generic;

namespace Router.Config
{
    /// <summary>
    /// The routes between TCP ports set up at start
    /// </summary>
    public class TCPBridgeSetConfig
    {
        #region Members

        private List<TCPBridgeConfig> bridges;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public TCPBridgeSetConfig()
        {
            bridges = new List<TCPBridgeConfig>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Removes all bridges
        /// </summary>
        public void SetToDefault()
        {
            bridges.Clear();
        }

        /// <summary>
        /// Replaces the bridges with copies of another set's
        /// </summary>
        /// <param name="toCopy">Set to copy from</param>
        public void Copy(TCPBridgeSetConfig toCopy)
        {
            bridges.Clear();
            foreach (TCPBridgeConfig bridge in toCopy.bridges)
            {
                bridges.Add(new TCPBridgeConfig(bridge.InputPort, bridge.OutputPort, bridge.UniDirectional));
            }
        }

        #endregion Methods

        #region Properties

        /// <summary>
        /// Bridges
        /// </summary>
        public List<TCPBridgeConfig> Bridges
        {
            get { return bridges; }
            set { bridges = value; }
        }

        #endregion Properties
    }
}
