namespace Lorlerix.API.GNSSDevice{
    /// <summary>
    /// The type of ports messages.
    /// </summary>
    public enum PortsMessageType{
        /// <summary>
        /// A stay-alive message.
        /// </summary>
        StayAlive = 0,
        
        /// <summary>
        /// A request for the Ports information.
        /// </summary>
        Request = 1,
        
        /// <summary>
        /// Initialisation data.
        /// </summary>
        InitData = 2,
        
        /// <summary>
        /// A message that the set of ports have updated.
        /// </summary>
        PortUpdate = 3,
        
        /// <summary>
        /// A message sent when the current port changes.
        /// </summary>
        CurrentPort = 4,
    }
}
