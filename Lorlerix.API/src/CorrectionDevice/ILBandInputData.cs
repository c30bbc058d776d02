#region Namespaces
//=============================================================================
using System;
//=============================================================================
#endregion
namespace Lorlerix.API.CorrectionDevice
{
	//=========================================================================
	// INTERFACE: ILBandInputData
	//
	/// <summary>
	/// interface of the ILBand data snapshot
	/// </summary>
	//=========================================================================
	public interface ILBandInputData
	{
		/// <summary>
        /// The number of infos required to be updated.
		/// </summary>
		int LBandInfoCount { get; }
        /// <summary>
        /// True if the LBand information is present (i.e. we're not just connected to status).
        /// </summary>
		bool HasLBand { get; }

        /// <summary>
        /// True if the device has status information.
        /// </summary>
		bool HasStatus { get; }
        /// <summary>
        /// Last message from the device.
        /// </summary>
        ILBandMessage LBandMessage { get; }

        /// <summary>
        /// The error level from the time of the last L-Band input.
        /// </summary>
        IErrorLevel LBandArriveErrorLevel { get; }

        /// <summary>
        /// The error level from the status message.
        /// </summary>
        IErrorLevel StatusErrorLevel { get; }

        /// <summary>
        /// How long it has been since the last L-Band data.
        /// </summary>
        TimeSpan LBandAge{get;}

        /// <summary>
        /// Updates the input data to contain the given message.
        /// </summary>
        /// <param name="message">The message that has been received from the device.</param>
        /// <returns>True if the message was used by this data item.</returns>
        bool Update(ILBandMessage message);
        
        /// <summary>
        /// Resets the data to 'no information' state: the state from immediately after construction.
        /// </summary>
		void Reset();

        /// <summary>
        /// Cycle with the time: check the error conditions for stales.
        /// </summary>
        void Cycle();

    }//ILBandInputData

    /// <summary>
    /// Called when the L-Band input data changes.
    /// </summary>
    public delegate void ILBandInputDataHandler(ILBandInputData inputData);
}
