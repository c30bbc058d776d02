using System;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
    /// <summary>
    /// A command that has a custom delegate to call to decide if the command is complete.
    /// This is useful for commands that control the state of the device.
    /// </summary>
    public class CompletionCriteriaCommand: CommandWrapper
    {
        private DeviceCommandCompletion completion;

        /// <summary>
        /// A command that supplies a custom delegate to confirm completion criteria.
        /// </summary>
        /// <param name="completion"></param>
        public CompletionCriteriaCommand(IDeviceCommand command, DeviceCommandCompletion completion)
            : base(command)
        {
            if (completion == null)
            {
                throw new ArgumentNullException("completion");
            }
            this.completion = completion;
        }

        /// <summary>
        /// Whether the (wrapped) command has been sent or matched, as determined by
        /// calling the custom completion delegate. This gets around the problem for
        /// many device commands, where the command itself gets the same message 
        /// back, instead of a prompt. It also allows derived classes to set commands
        /// that are robust against queuing.
        /// </summary>
        public override bool CompletionCriteriaMet
        {
            // Only the delegate decides completion. The wrapped command's own completion state,
            // including expiry, is ignored here.
            get { return this.completion.Invoke(); }
        }

    }
}
