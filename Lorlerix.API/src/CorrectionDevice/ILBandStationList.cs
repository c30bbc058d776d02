namespace Lorlerix.API.CorrectionDevice
{
	//=========================================================================
	// INTERFACE: ILBandStationList
	//
	/// <summary>
	/// The variable list of stations.
	/// </summary>
	//=========================================================================
	public interface ILBandStationList : ILBandMessage
	{
		/// <summary>
		/// The number of stations; Ident(i) gives the ID of station i.
		/// </summary>
		int NmrStation { get; }
		int Ident(int i);
	}
}
