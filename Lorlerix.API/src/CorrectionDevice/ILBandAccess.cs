namespace Lorlerix.API.CorrectionDevice
{

	//=========================================================================
	// INTERFACE : ILBandAccess
	//
	/// <summary>
	/// Interface for the ILBand Data Access information.
	/// </summary>
	//=========================================================================
	public interface ILBandAccess : ILBandMessage
	{
		//Validity
		bool AccessEnabled { get; }
		
		/// <summary>
		/// Access codes reported by the device.
		/// </summary>
		string ServiceCode { get; }
		string NewFormatCode { get; }

        /// <summary>
        /// The RTCM message type numbers covered by this access.
        /// </summary>
        System.Collections.Generic.List<int> RTCMMessageTypes { get; }
	}
}
