using System.Drawing;

namespace IXMETRA
{

	/// <summary>
	/// Simple class to hold a list of pens
	/// </summary>
	public interface IPenList
	{
	    /// <summary>
	    /// The index is the pen thickness.
	    /// </summary>
	    Pen this[int thickness]{ get; }
	}

}
