namespace Lorlerix.API.CorrectionDevice
{
	//=========================================================================
	// INTERFACE: ILBandStationAccess
	//
	/// <summary>
	/// Interface encapsulating Station Access message.
	/// </summary>
	//=========================================================================
	public interface ILBandStationAccess : ILBandMessage
	{
		/// <summary>
		/// Whether all stations or no stations are selected in the stream.
		/// </summary>
		bool	AllStationsSelected	{ get; }
		bool	NoStationsSelected	{ get; }
		string	StreamID			{ get; }
		/// <summary>
		/// The station count; valid indexes for Ident and Selected run from 0 to NmrStation - 1.
		/// </summary>
		int		NmrStation			{ get; }
		// Communicate to the API
		int Ident(int i);
		bool Selected(int i);
	}
}
