using System;

namespace Router.Control
{
	/// <summary>
	/// Carries the new settings of a com port.
	/// </summary>
	public class ComConfigEventArgs : EventArgs
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="param">New com port settings</param>
		public ComConfigEventArgs (StandardParam param)
		{
			Param = param;
		}

		/// <summary>
		/// New com port settings.
		/// </summary>
		public StandardParam Param { get; private set; }
	}
}
