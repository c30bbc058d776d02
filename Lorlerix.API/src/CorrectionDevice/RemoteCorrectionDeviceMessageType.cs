namespace Lorlerix.API.CorrectionDevice
{
    /// <summary>
    /// The type of a generic L-Band device message.
    /// </summary>
    public enum RemoteCorrectionDeviceMessageType{
        /// <summary>
        /// Values are fixed numbers and may be sent between processes; keep existing numbers
        /// unchanged.
        /// </summary>
        InitRequest =0, 	// To express interest
        InitData	= 1,		// To provide data from the GPS



        /// <summary>
        /// Change notifications and channel monitor controls; the values follow on from InitData
        /// without gaps.
        /// </summary>
        StatusValueChanged = 2,
        ActiveChannelChanged = 3,
        ChannelChanged = 4,
        AccessCodeUpdate = 5,
        OperatingModeChanged = 6,
        ChannelDeleted = 7,

		StartChannelMonitor = 8,
		StartChannelMonitorWithChannel = 9,
        StopChannelMonitors = 10,
        
		StationUpdate = 11,
		StationUpdateWithStream = 12,
		ChannelUpdate =13,
		OperationModeUpdate = 14,

        // The names the proxy sends under; each is the message the stub reads.
        SinglePointStationUpdate = StationUpdate,
        SinglePointStationUpdateForStream = StationUpdateWithStream,
        OperatingModeUpdate = OperationModeUpdate,
        SetActiveChannel = ActiveChannelChanged
    }
}
