namespace Lorlerix.API.CorrectionDevice{
    /// <summary>
    /// Explicit numbers used as message type IDs; do not renumber them.
    /// </summary>
    public enum RemoteDemodulatorMessageType{
        // control
        InitRequest =0,             // To express interest
		InitData	= 1,			// To provide data from the GPS

	    // demodulator
        LBandMessageReceived = 2,	// From a received L-Band Message
		StatusValueChanged = 3,
		RequestDemodInfo = 4,
		RequestAccessInfo = 5,
		RequestStatusInfo = 6,
		ActiveChannelChanged = 7,
        ChannelUpdated = 8,
		StationUpdate = 9,
		StationUpdateWithStream = 10,
        ChannelDeleted = 11,

		StartStatusMonitor = 12,
        StopStatusMonitor = 13,
		StartChannelMonitorWithIndex = 14,
		StartChannelMonitorWithChannel = 15,
		StopChannelMonitors = 16,

        // The names the stub and the proxy send under; each is the message the other end reads.
        InitResponse = InitData,
        StatusUpdate = StatusValueChanged,
        LBandMessage = LBandMessageReceived,
        StartChannelMonitor = StartChannelMonitorWithIndex,
        SendStationUpdate = StationUpdate,
        SendStationUpdateWithStream = StationUpdateWithStream,
        SendActiveChannel = ActiveChannelChanged,
        SendChannelUpdate = ChannelUpdated,
    }
}
