namespace Lorlerix.API.CorrectionDevice
{
	//=========================================================================
	// INTERFACE : ILBandCurrentChannel
	//
	/// <summary>
	/// Interface for the current channel message.
	/// </summary>
	//=========================================================================
	public interface ILBandCurrentChannel : ILBandMessage{
        /// <summary>
        /// The channel the device reports as current.
        /// </summary>
        string Channel { get; }
    }
}
