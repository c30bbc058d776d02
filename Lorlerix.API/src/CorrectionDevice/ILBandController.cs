using System;

namespace Lorlerix.API.CorrectionDevice{
	/// <summary>
	/// Defines methods and properties for the ILBandController class.  This interface currently is
	/// just the Tris implementation.
	/// </summary>
	/// <remarks>
	/// This is quite a complicated interface.  Stations and beams are a complicated issue, but here the
	/// LBand itself, ILBandController, holds the current beam and station, as it is the only place where messages
	/// need to be sent.  Note that many andd varied requests are available here, so poke around and check
	/// the documentation.
	/// 
	/// It is up to Application components, e.g. a display, to take advantage of them.</remarks>
	public interface ILBandController {

        /// <summary>
        /// Called when initialization is complete.  This will be fired synchronously if
        /// already initialized and you wire to this event after initialization.
        /// </summary>
		event EventHandler Initialised;

        /// <summary>
        /// True if the controller has been completely initialized.
        /// </summary>
        bool IsInitialised { get; }

        /// <summary>
        /// Requests the specified beam change to the new beam.
        /// </summary>
        /// <param name="beam">The beam to move to.</param>
        void RequestBeamChange(Beam beam);
        /// <summary>
        /// Requests the specified station change.
        /// </summary>
        /// <param name="stn"></param>
		void RequestStationChange(IStation stn);
		
        /// <summary>
        /// Requests the station list from the device controlled by this class.
        /// </summary>
		void RequestStationList();
		
        /// <summary>
        /// These requests ask the device for demodulator, status and access information.
        /// </summary>
        void RequestDemodInfo();
		void RequestStatusInfo();
		void RequestAccessInfo();
        /// <summary>
        /// Requests the current channel the device is on.
        /// </summary>
        void RequestCurrentChannel();
        /// <summary>
        /// Asserts that the current channel is as we think it is within the software.
        /// </summary>
        void AssertCurrentChannel();

        /// <summary>
        /// Requests the Tcxo Reset on the device.  Only relevant on Tris, where
        /// the GPioCommand is valid.
        /// </summary>
		void ResetTCXO();//Only used for Tris for the moment
        /// <summary>
        /// Call after scripting.
        /// </summary>
		void OnLBandDataChanged();

        /// <summary>
        /// The name of the device.  Used for logging and for other applications to know how to differentiate
        /// this device, and send us messages.
        /// </summary>
		string			Name {get;}		// for logging and message send.

        /// <summary>
        /// Current state held by the controller, because it is the only place where messages are
        /// sent.
        /// </summary>
        Beam CurrentBeam { get; }
        ILBandCurrentChannel CurrentChannel { get; }
        ILBandInputData LBandData { get; }

        /// <summary>
        /// The handler is a settable property rather than an event, so assigning a new handler
        /// replaces any existing one.
        /// </summary>
        ILBandInputDataHandler LBandDataChanged { get;set;}
		/// <summary>
		/// The complete beam and station lists, not only the current selection.
		/// </summary>
		BeamList AllBeams { get; }//Total beam list
		StationList AllStations { get; }//Total station list
	}//IBandController
} //Namespace
