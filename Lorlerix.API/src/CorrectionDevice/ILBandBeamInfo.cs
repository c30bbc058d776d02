namespace Lorlerix.API.CorrectionDevice
{
	//=========================================================================
	// INTERFACE : ILBandBeamInfo
	//
	/// <summary>
	/// Interface describing implementation of beam info within the ILBand.
	/// </summary>
	//=========================================================================
	public interface ILBandBeamInfo : ILBandMessage
	{
        /// <summary>
        /// The index on the channel.
        /// </summary>
        string Index { get; }
        /// <summary>
        /// The name of the channel.
        /// </summary>
		string Name { get; }
        /// <summary>
        /// The region ID.
        /// </summary>
		byte RegionID { get; }
        /// <summary>
        /// The frequency, in MHz.
        /// </summary>
		int Frequency { get; }
        /// <summary>
        /// The L-Band datarate.
        /// </summary>
		int DataRate { get; }
        /// <summary>
        /// Whether the beam is enabled.
        /// </summary>
		bool Enabled { get; }
    }
}
