namespace Lorlerix.API.GNSSDevice{
	/// <summary>
	/// Control Message Type
	/// </summary>
	public enum ControlMessageType{
		// control
		InitRequest =0, 			// To express interest
		/// <summary>
		/// The numbers are message type IDs; add new values at the end rather than renumbering.
		/// </summary>
		StayAlive	=1,				// mandatory heartbeat request/reply
		InitData	= 2,			// To provide data from the GPS
        DOPMaskChange = 3,			// To change DOP mask
        PvtElevMaskChange = 4,		// To change PVT elevation mask
        TrackingElevMaskChange = 5,	// To change tracking elevation mask
        PSRElevMaskChange = 6,		// To change PSR elevation mask
        PPPElevMaskChange = 7,		// To change PPP Elevation Mask
        SNRMaskChange = 8,			// To change SNR mask
        AccessCodeChange = 9,		// To change the access code
        NMEAPrecisionChange = 10,	// To change NMEA precision
        PPPDQIChange = 11,			// To change PPP Dynamic Qi
        PPPTypeChange = 12,			// To change PPP Type
        PVTModeChange = 13,			// To change PVT Mode
        SBASModeChange = 14,		// To change SBAS Mode
        NMEAMsgChange = 15,			// To change NMEA Message
        HeadingOffsetChange = 16,	// To change Heading Offset
        ConstellationChannelChange = 17,	// To change the constellation channel
        InitResponse = InitData,	// The name the stub sends InitData under
	}
}
