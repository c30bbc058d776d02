namespace Lorlerix.API.Device{
    /// <summary>
    /// The type of module messages.
    /// </summary>
    public enum ModuleMessageType{
        /// <summary>
        /// Type codes for module messages.
        /// </summary>
        Request = 0,
        Data = 1,
        StayAlive = 2,
    }
}
