namespace Lorlerix.API.CorrectionDevice{
    /// <summary>
    /// The type of an L-Band message received from a remote device.
    /// </summary>
    public enum RemoteLBandMessageType{
        /// <summary>
        /// One value per L-Band message interface; the numbers identify the message type, so keep
        /// them unchanged.
        /// </summary>
        StatusInfo = 0,
        DemodInfo = 1,
        CurrentChannel = 2,
        BeamInfo = 3,
        BeamTable = 4,
        StationList = 5,
        StationAccess = 6,
        Access = 7,
    }
}
