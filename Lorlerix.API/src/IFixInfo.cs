using IXMETRA;
using System;

namespace Lorlerix.API
{
    /// <summary>
    /// The standard <c>FixInfo</c> interface.
    /// </summary>
    public interface IFixInfo
    {
        /// <summary>
        /// Positiong mode to which the references <c>Position</c> belong.
        /// </summary>
		PositionMode   Mode   { get; }
		/// <summary>
		/// Service and Constellation together are what ServiceDirectory.GetDesc looks up.
		/// </summary>
		PositionService     Service { get; }
        PositionConstellation Constellation { get; }

        /// <summary>
        /// Returns true if satellite number has valid info.
        /// User should use NmrSV only if HasNmrSV returns true.
        /// </summary>
		bool HasNmrSV { get; }
		int  NmrSV    { get; }

        /// <summary>
        /// Returns true if UTC time has valid info.
        /// User should use UTCTime only if HasUTC returns true.
        /// </summary>
		bool     HasUTC   { get; }
		DateTime UTCTime { get; }

        /// <summary>
        /// Returns true if the position based on underliying IPosition is current.
        /// User should use IsCurrent only if HasIsCurrent returns true.
        /// </summary>
        bool HasIsCurrent { get; }
        bool IsCurrent    { get; }

        /// <summary>
        /// Each Has flag guards the value below it; read the value only when its flag is true.
        /// </summary>
        bool HasMask { get; }
        short Mask { get; }
 
        bool   HasDOP { get; }
	    double HDOP   { get; }
	    double PDOP   { get; }
        bool HasHeading { get; }
        Heading Hdg{get;}


    } // End of interface IFixInfo
} // End of namespace Lorlerix.API
