using System;
using System.Text.RegularExpressions;
using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.Tools.Commands
{
	/// <summary>
	/// An object that encapsulates command bytes can sit in a queue awaiting their chance.
	/// When it has command bytes assigned, it can send them, and test incoming bytes for completion.
	/// </summary>
	public class StdDeviceCommand : IDeviceCommand
	{
		/// <summary>
		/// A single message object for the command's whole life. Send always passes this same
		/// instance.
		/// </summary>
		private StdMessage command = new StdMessage("Command message");
		private DateTime birth;
		private Regex response;
        private DeviceCommandCompletion completion;
		private bool completed = false;
		private bool cancelled = false;
		/// <summary>
		/// 30 s by default. Zero means the command never expires.
		/// </summary>
		private TimeSpan expiryAge = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Constructs a command that has the expected behaviours (completes when receives a response with the correct prompt string, 
		/// and can be resent.)  In practice, the can be extended by simply passing command bytes to a command object and populating
		/// the expected prompt.
		/// </summary>
		/// <param name="command"></param>
		public StdDeviceCommand(string command)
		{
			// Text commands are always terminated with CRLF. The byte[] constructor adds nothing.
			if (!command.EndsWith("\r\n"))
			{
				command += "\r\n";
			}
			Bytes bytes = new Bytes();
			bytes.Add(command);
			this.command.Add(bytes);
			// The expiry clock starts at construction, so time spent waiting in the queue counts
			// toward expiry.
			this.Restart();
		}

		/// <summary>
		/// Constructs a command using the default behaviour of the base class.
		/// </summary>
		/// <param name="command">Command message bytes.</param>
		/// <param name="response">Expected response of the device.  This will override the sub-class's '
		/// expected response setting.</param>
		public StdDeviceCommand(string command, string response)
			: this(command)
		{
			// This match ignores case, but a pattern set through the Response property is
			// case-sensitive.
			this.response = new Regex(response, RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Constructs a command that has the expected behaviours (completes when receives a response with the correct prompt string, 
		/// and can be resent.)  In practice, the can be extended by simply passing command bytes to a command object and populating
		/// the expected prompt.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="completion"></param>
		public StdDeviceCommand(string command, DeviceCommandCompletion completion)
			: this(command)
		{
			this.completion = completion;
		}

		/// <summary>
		/// Constructs a command that has the expected behaviours (completes when receives a response with the correct prompt string, 
		/// and can be resent.)  In practice, the can be extended by simply passing command bytes to a command object and populating
		/// the expected prompt.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="expiry"></param>
		public StdDeviceCommand(string command, TimeSpan expiry)
			: this(command)
		{
			this.expiryAge = expiry;
		}

		/// <summary>
		/// Constructs a command using the default behaviour of the base class.
		/// </summary>
		/// <param name="command">Command message bytes.</param>
		/// <param name="response">Expected response of the device.  This will override the sub-class's '
		/// expected response setting.</param>
		/// <param name="expiry"></param>
		public StdDeviceCommand(string command, string response, TimeSpan expiry)
			: this(command, response)
		{
			this.expiryAge = expiry;
		}

		/// <summary>
		/// Constructs a command that has the expected behaviours (completes when receives a response with the correct prompt string, 
		/// and can be resent.)  In practice, the can be extended by simply passing command bytes to a command object and populating
		/// the expected prompt.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="completion"></param>
		/// <param name="expiry"></param>
		public StdDeviceCommand(string command, DeviceCommandCompletion completion, TimeSpan expiry)
			: this(command, completion)
		{
			this.expiryAge = expiry;
		}

		/// <summary>
		/// Constructs a command using the default behaviour of the base class. Use this
		/// when you don't know the command string for a device, not sending an ascii message.
		/// </summary>
		/// <param name="commandBytes">Command bytes to give to the device.</param>
		public StdDeviceCommand(byte[] commandBytes)
		{
			this.command.AddBytes(commandBytes);
			this.Restart();
		}

		#region IDeviceCommand Support

		/// <summary>
		/// Kills the command. Implementing class marks the command for deletion, and
		/// it is removed on the next cycle.
		/// </summary>
		public void CancelCommand()
		{
			cancelled = true;
		}

		/// <summary>
		/// Send the command. Test whether the sender is open first.
		/// </summary>
		/// <param name="receiver">Device sender to invoke.</param>
		public virtual void Send(DeviceCommandSender receiver)
		{
			receiver.Invoke(command);
		}

		/// <summary>
		/// Command has been sent, restart the expiry clock
		/// </summary>
		public void Restart()
		{
			birth = IXMETRA.Timer.Now;
		}

		/// <summary>
		/// Accessor for the outbound command message
		/// </summary>
		public IMessage CommandMessage
		{
			get { return this.command; }
		}

		/// <summary>
		/// Expected response regex string. Set to null to have completion flow from send status
		/// </summary>
		public string Response
		{
			get
			{
				return this.response == null ? null : this.response.ToString();
			}
			set
			{
				if (value == null) 
				{
					this.response = null;
					return;
				}
				// A new pattern does not reset the completed state: once true, it stays true.
				this.response = new Regex(value);
			}
		}

        /// <summary>
        /// Custom completion callback.
        /// </summary>
        public DeviceCommandCompletion Completion
        {
            get
            {
                return this.completion;
            }
            set
            {
                this.completion = value;
            }
        }

		/// <summary>
		/// Controller's timeout age. Set to zero for no timeout
		/// </summary>
		public TimeSpan ExpiryAge
		{
			get
			{
				return this.expiryAge;
			}
			set
			{
				this.expiryAge = value;
			}
		}

		/// <summary>
		/// Age of the command being pumped
		/// </summary>
		public TimeSpan CurrentAge
		{
			get
			{
				return IXMETRA.Timer.Now - this.birth;
			}
		}

		/// <summary>
		/// Test that the bytes from the device satisfy this command. Command can check its own prompt
		/// string. If this virtual method fails, the controller will compare to its prompts.
		/// </summary>
		/// <param name="responseMessage">The bytes that have come from the device, to satisfy this command.</param>
		/// <returns>Whether the bytes matched this command</returns>
		public IDeviceCommand Matches(Bytes responseMessage)
		{
			if (response != null)
			{
				string s = responseMessage.DirectString();
				// ORed in, so a later non-matching response cannot undo a completion.
				completed |= response.Match(s).Success;
			}

			if (!this.completed)
			{
				return null;
			}
			return this;
		}
       
		/// <summary>
		/// Whether the command has been sent or matched
		/// </summary>
		public bool CompletionCriteriaMet
		{
			get
			{
                if (completion != null)
                {
                    // The callback runs on every read of this property. Once it returns true, the
                    // result is latched.
                    completed |= completion.Invoke();
                }
				return completed;
			}
		}

		/// <summary>
		/// Leave completed commands for re-sending if they wish. Does not apply to expired commands
		/// </summary>
		public virtual bool CanDeleteWhenMatched
		{
			get
			{
				return completed;
			}
		}

		/// <summary>
		/// Whether the controller can drop this command if it hasn't been sent or served
		/// </summary>
		public bool HasExpired
		{
			get
			{
				if (this.expiryAge == TimeSpan.Zero)
				{
					return false;
				}

				// Expiry is recorded as completion. After a timeout, CompletionCriteriaMet and
				// CanDeleteWhenMatched also report true.
				this.completed |= (this.CurrentAge > this.expiryAge);
				return this.completed;
			}
		}

		/// <summary>
		/// Whether the command has been cancelled by the user.
		/// </summary>
		public virtual bool IsCancelled
		{
			get { return this.cancelled; }
		}

		#endregion

		/// <summary>
		/// Nice Description of this object
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if (command.Content == null)
			{
				return "(inactive/null)";
			}
			return command.Content.DirectString().Trim();
		}

		/// <summary>
		/// Longer description of this object and its completion criteria
		/// </summary>
		/// <returns></returns>
		public string Details()
		{
			string s = "Command: " + (command.Content != null ? command.Content.DirectString().Trim() : "(inactive/null)");
			if (response != null)
			{
				s += ". Terminates on " + response;
			}
			if (completion != null)
			{
				s += ". Completion callback defined";
			}
			if (expiryAge == TimeSpan.Zero)
			{
				s += ". Does not expire.";
			}
			else
			{
				// Seconds gives the seconds part only: 90 s remaining shows as 30, and an overdue
				// command shows a negative value.
				s += string.Format(". Expires in {0}s", (expiryAge - CurrentAge).Seconds);
			}
			return s;
		}
	}
}
