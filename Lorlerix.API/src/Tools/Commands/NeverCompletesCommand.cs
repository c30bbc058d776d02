using System;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
	/// <summary>
	/// This command does not match response commands or indicate that they are completed, and as such
	/// they will never be deleted automatically, although they can be cancelled.
	/// </summary>
	public class NeverCompletesCommand: StdDeviceCommand
	{
		/// <summary>
		/// This command will be sent continuously - even though it is a never completing continuous
		/// command (it has no expiry period) - and so is a never ending command, for listeners 
		/// and trackers.
		/// </summary>
		/// <param name="command"></param>
		public NeverCompletesCommand(string command)
			: base(command, new DeviceCommandCompletion(NeverCompletes))
		{
			// Zero turns off expiry, so HasExpired always returns false.
			ExpiryAge = TimeSpan.Zero;
		}


		private static bool NeverCompletes()
		{
			return false;
		}

	}
}
