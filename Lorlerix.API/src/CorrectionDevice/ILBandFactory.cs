namespace Lorlerix.API.CorrectionDevice
{
	//=========================================================================
	// INTERFACE : ILBandFactory
	//
	/// <summary>
	/// Creates L-Band controllers; reports through CreationComplete when creation completes.
	/// </summary>
	//=========================================================================
	public interface ILBandFactory
	{
		/// <summary>
		/// Raised when the asynchronous Create finishes, whether it succeeded or not.
		/// </summary>
		event FactoryCompletionHandler CreationComplete;
		/// <summary>
		/// The factory's name.
		/// </summary>
		string Name { get; }
		// asynch
		void Create();
	}
}
