namespace Lorlerix.API.GNSSDevice{
    /// <summary>
    /// The type of remote parser messages.
    /// </summary>
    public enum RemoteParserMessageType{
        /// <summary>
        /// Type codes for remote parser messages: parser state or a data block.
        /// </summary>
        State = 0,
        DataBlock = 1,
    }
}
