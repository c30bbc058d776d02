using System;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.Tools.Commands
{
	/// <summary>
	/// A command that is sent a given number of times before it will not be sent anymore.
	/// </summary>
	public class CountedCommand: CommandWrapper
	{
		private int remainingSends;

        /// <summary>
        /// This command will be sent a given number of times. To send forever, use plain
        /// command object.
        /// </summary>
        /// <param name="command">The base command to be sent.</param>
        /// <param name="count">The number of times that the command is allowed to be sent.</param>
		public CountedCommand(IDeviceCommand command, int count)
			: base(command)
		{
			// The parameter name reported in the exception is "remainingSends", not "count".
			if (count < 1)
			{
				throw new ArgumentOutOfRangeException("remainingSends", count.ToString() + " given, must be >= 1");
			}
			this.remainingSends = count;
		}

        /// <summary>
        /// Send the command, if it can be sent.
        /// </summary>
        /// <param name="receiver">Device sender to invoke.</param>
        public override void Send(DeviceCommandSender receiver)
		{
			// Once the count runs out, further sends do nothing. Example: a count of 3 sends three
			// times, and the fourth call is ignored.
			if (this.remainingSends == 0)
			{
				return;
			}

			command.Send(receiver);
			this.remainingSends--;
		}

        /// <summary>
        /// Whether we should allow the controller to delete this (wrapped) command if it hasn't
		/// been sent or found, and it satisfied by a response.
        /// </summary>
		public override bool CanDeleteWhenMatched
		{
			get
			{
				// Spent sends count as matched, so the controller can drop the command even if no
				// response ever came.
				return (this.remainingSends == 0) || base.CanDeleteWhenMatched;
			}
		}
        
        /// <summary>
        /// Whether we should allow the controller to delete this (wrapped) command if it hasn't
		/// been sent, and has passed its allowed age.
        /// </summary>
		public override bool HasExpired
		{
			get
			{
				return base.HasExpired;
			}
		}
		
        /// <summary>
		/// Whether the (wrapped) command has been sent or matched.
		/// </summary>
		public override bool CompletionCriteriaMet
		{
			get
			{
				// Spent sends also count as completion. This does not depend on any response.
				return (this.remainingSends == 0) || base.CompletionCriteriaMet;;
			}
		}
		
	}
}
