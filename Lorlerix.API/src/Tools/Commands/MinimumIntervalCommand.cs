using System;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.Tools.Commands
{
	/// <summary>
	/// A command that can only be sent when a given time period after it was last sent. Other sends
	/// are silently discarded. This is useful for status queries, etc. Defaults to
	/// a period of zero, i.e. can always be sent.
	/// </summary>
	public class MinimumIntervalCommand: CommandWrapper
	{
		private TimeSpan minimumInterval = TimeSpan.Zero;
		/// <summary>
		/// MinValue makes the first send always pass the interval check.
		/// </summary>
		private DateTime lastSent = DateTime.MinValue;

		/// <summary>
		/// This command will be silently discarded if it has been sent after a given interval.
		/// </summary>
		/// <param name="interval">TimeSpan to represent the minimum send interval; the command will
		/// not be sent more frequently than this time span.</param>
		/// <param name="command">The command to wrap.</param>
		public MinimumIntervalCommand(TimeSpan interval, IDeviceCommand command)
			: base(command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			if (interval.Ticks < 0)
			{
				throw new ArgumentOutOfRangeException("interval");
			}
			this.minimumInterval = interval;
			// Repeats the assignment the base constructor already made. The null check above can
			// never trigger, because the base throws first.
			this.command = command;
		}

        /// <summary>
        /// Accessor for the outbound command message.
        /// </summary>
		public override IMessage CommandMessage
		{
			get { return this.command.CommandMessage; }
		}

        /// <summary>
        /// Send the command,  only if it can be sent.
        /// </summary>
        /// <param name="receiver">Device sender to invoke.</param>
        public override void Send(DeviceCommandSender receiver)
		{
			if (HasMinimumIntervalElapsed())
			{
				this.command.Send(receiver);
				this.lastSent = IXMETRA.Timer.Now;
			}
		}

		/// <summary>
		/// Checks that the interval since this command was last sent has elapsed.
		/// </summary>
		/// <returns>Whether the elapsed time since last send is greater than the given interval.</returns>
		private bool HasMinimumIntervalElapsed()
		{
			System.TimeSpan interval = IXMETRA.Timer.Now - this.lastSent;
			// Strictly greater, so with a zero interval two sends at the same timer tick still
			// pass. Sends that are refused are dropped, not queued.
			return interval > this.minimumInterval;
		}

		public override string ToString()
		{
			// Prints the TimeSpan's own format, even though the text labels it "ms".
			return "Min interval command (" + minimumInterval.ToString() + "ms): " + command.ToString();
		}
	}
}
