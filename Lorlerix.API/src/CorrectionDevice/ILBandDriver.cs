//=============================================================================
using System.Collections.Generic;
//=============================================================================
namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Driver for an L-Band device: sends requests to the device and reports its state.
	/// </summary>
	public interface ILBandDriver
	{
		//Properties
		string Description { get; }
        /// <summary>
        /// When false, the source is not counted as active, for example when it has been turned
        /// off.
        /// </summary>
        bool IsActive { get; } // determines if source should be counted as active, such as being turned off
        /// <summary>
        /// IDs for the streams this source carries when it carries more than one.
        /// </summary>
        ICollection<string> StreamIDs { get; } // ids for what this source contains, if more than one
        ICollection<string> UserConfigurableBeams { get; } // beams that can be modified

		// comm
		void CycleComponent				(				);

		// tris commands
		void RequestBeams				(				);
		/// <summary>
		/// Beams are identified by string IDs; RequestStationChange selects or deselects one
		/// station within a stream.
		/// </summary>
		void RequestBeamChange					( string	beamID		);
		void RequestStationChange				( string streamID
                                                , int      stationID
                                                , bool     selected);
		void RequestStationList			(				);
		void RequestStationAccess		(				);
        void RequestDemodInfo(				);
		void RequestStatusInfo			(				);
		void RequestAccessInfo			(				);
		void RequestCurrentChannel		(				);
		void ResetTCXO					(				);
		/// <summary>
		/// Adds or edits a beam's name, region, frequency and data rate; DeleteBeam removes a beam
		/// by its ID.
		/// </summary>
		void UpdateBeam					( string    beamID,  string name, 
                                          string    region,  double freq,  int dataRate );
		void DeleteBeam					( string	beamID		);
		// other apis
		bool IsInitialized				{get;}
	}
}
