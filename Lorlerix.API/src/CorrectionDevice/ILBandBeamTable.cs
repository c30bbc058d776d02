#region Namespaces
//=============================================================================
using System.Collections.Generic;
//=============================================================================
#endregion
namespace Lorlerix.API.CorrectionDevice
{
	//=========================================================================
	// INTERFACE : ILBandBeamTable
	//
	/// <summary>
	/// Interface for both How Many Beams and Beam Info reply messages.
	/// </summary>
	//=========================================================================
	public interface ILBandBeamTable : ILBandMessage{

        /// <summary>
        /// A list of the available beams.
        /// </summary>
        List<BeamTableEntry> BeamTable { get; }

        /// <summary>
        /// Whether a beam with the specified index exists.
        /// </summary>
        /// <param name="channlelId">The channelId to search for.</param>
        /// <returns>True if the index exists on the device.</returns>
        bool BeamExists(string channlelId);
    }

}
