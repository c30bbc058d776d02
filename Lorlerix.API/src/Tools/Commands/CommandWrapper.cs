using System;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.Tools.Commands
{
	/// <summary>
	/// This class is a wrapper over a command object, allowing derived classes to alter the way
	/// that commands behave, similar to the decorator pattern.
	/// </summary>
	public class CommandWrapper : IDeviceCommand
	{
		/// <summary>
		/// The command that is being wrapped.
		/// </summary>
		protected IDeviceCommand command;

		/// <summary>
		/// Create a command that wraps another command.
		/// </summary>
		/// <param name="command">The command to wrap.</param>
		public CommandWrapper(IDeviceCommand command)
		{
			if (command == null)
			{
				throw new ArgumentNullException("command");
			}
			this.command = command;
		}

		/// <summary>
		/// Accessor for the outbound command message.
		/// </summary>
		public virtual Device.IMessage CommandMessage
		{
			get { return this.command.CommandMessage; }
		}

		/// <summary>
		/// Send the (wrapped) command.
		/// </summary>
		/// <param name="receiver">Device sender to invoke.</param>
		public virtual void Send(DeviceCommandSender receiver)
		{
			this.command.Send(receiver);
		}

		/// <summary>
		/// Restart the command's sending clock, for timeout purposes.
		/// </summary>
		public virtual void Restart()
		{
			this.command.Restart();
		}

		/// <summary>
		/// Age of the command being pumped.
		/// </summary>
		public virtual TimeSpan CurrentAge
		{
			get
			{
				return this.command.CurrentAge;
			}
		}

		/// <summary>
		/// Test whether the bytes from the device completes the (wrapped) command.
		/// </summary>
		/// <param name="responseMessage">The bytes that have come from the device, to satisfy this command.</param>
		/// <returns>Whether the bytes matched this command</returns>
		public virtual IDeviceCommand Matches(Bytes responseMessage)
		{
			// This object is returned instead of the inner command, so the caller keeps the
			// wrapper and its changed behaviour.
			IDeviceCommand response = this.command.Matches(responseMessage);

			if (response == null)
			{
				return null;
			}
			return this;
		}

		/// <summary>
		/// Whether the (wrapped) command has been sent or matched.
		/// </summary>
		public virtual bool CompletionCriteriaMet
		{
			get
			{
				return this.command.CompletionCriteriaMet;
			}
		}

		/// <summary>
		/// Whether we should allow the controller to delete this (wrapped) command if it hasn't been sent or found.
		/// </summary>
		public virtual bool CanDeleteWhenMatched
		{
			get
			{
				return this.command.CanDeleteWhenMatched;
			}
		}

		/// <summary>
		/// Delegation of the ExpiryAge.
		/// </summary>
		public virtual bool HasExpired
		{
			get
			{
				return this.command.HasExpired;
			}
		}

		/// <summary>
		/// Whether the command has been cancelled by the user.
		/// </summary>
		public virtual bool IsCancelled
		{
			get { return this.command.IsCancelled; }
		}

		/// <summary>
		/// Text representation of object.
		/// </summary>
		/// <returns>Text representation of the object.</returns>
		public override string ToString()
		{
			return "Command wrapper around: " + command.ToString();
		}
	}
}
