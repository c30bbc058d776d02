//=============================================================================
using System.Diagnostics.CodeAnalysis;

namespace Lorlerix.API.CorrectionDevice{
    /// <summary>
    /// The access state within an L-Band access message.
	/// </summary>
	public enum LBandAccessState{
	    /// <summary>
        /// The Access status is disabled.
		/// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames")]
		Disabled = 'D',
        /// <summary>
        /// The Access status is enabled.
        /// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames")]
		Enabled = 'E',
        /// <summary>
        /// Not known yet since we have not got valid data from the LBand
        /// </summary>
		Invalid = 'I'
	}//AccessState
}
