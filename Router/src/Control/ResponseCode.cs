using System;

namespace Router.Control
{
	/// <summary>
	/// TTP reply codes; the name, split at capitals, is the reply's description.
	/// </summary>
	public enum ResponseCode
	{
		Success = 0,
		UnrecognisedCommand = 1,
		InvalidParameters = 2,
		UnknownPort = 3
	}
}
