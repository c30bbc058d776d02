#region Namespaces
//=============================================================================
//=============================================================================
#endregion
namespace Lorlerix.API.CorrectionDevice
{
	/// <summary>
	/// Called when a factory has completed creation.
	/// </summary>
	public delegate void FactoryCompletionHandler(
		ILBandFactory		factory,
		LBandFactoryResult	result
		);
}
