namespace Lorlerix.API.Device{
    /// <summary>
    /// The type of ports messages.
    /// </summary>
    public enum RemoteDeviceDirectMessageType{
        /// <summary>
        /// Received data, from the remote device connected to port i.
        /// </summary>
        Received = 0,

        /// <summary>
        /// Transmit, data to the remote device connected to port i.
        /// </summary>
        Sent = 1,

        /// <summary>
        /// Send a message to the remote device connected to port i.
        /// </summary>
        SendMessage = 2,

        /// <summary>
        /// The current connection state of port i, connected/disconnected.
        /// </summary>
        State = 3,
    }
}
