using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using IXMETRA.IO;
using Lorlerix.API.Device;

namespace Lorlerix.API.Tools.Commands
{
     /// <summary>
    /// A script is a set of commands executed sequentially with progress being reported
    /// back to a user. A failed command in a script will normally result in the script
    /// termintated.
    /// </summary>
    public class CommandScript : IDeviceCommand, IEnumerable<IDeviceCommand>
    {

        /// <summary>
        /// Defines the state of the commands'progress through a script.
        /// </summary>
        public enum ProgressState
        {
            /// <summary>
            /// The previous command was successfully completed and the next command
            /// will now be executed
            /// </summary>
            Successful,
            /// <summary>
            /// The command completed with a failure. How the script reacts will depend on
            /// the command.
            /// </summary>
            Failed,
            /// <summary>
            /// The command failed badly and the script will be unrecoverably terminated.
            /// </summary>
            Fatal
        }

        /// <summary>
        /// Reports the progress through a script as each command is executed or fails
        /// </summary>
        /// <param name="script"></param>
        /// <param name="command"></param>
        /// <param name="status"></param>
        public delegate void CommandProgressHandler(CommandScript script, IDeviceCommand command,
                                                    ProgressState status);








        public event CommandProgressHandler ScriptProgress
        {
            add
            {
                progress += value;
            }
            remove
            {
                progress -= value;
            }
        }


        /// <summary>
        /// Commands run from the front of this list: index 0 is always the one currently sent, and
        /// it is removed when it finishes or expires.
        /// </summary>
        public List<IDeviceCommand> toExecute = new List<IDeviceCommand>();
        private CommandProgressHandler progress = null;
        private List<IDeviceCommand> fatalCommands = new List<IDeviceCommand>();
        private bool isCancelled = false;
        /// <summary>
        /// Persists and repeats both keep the script alive when the list empties; repeating scripts
        /// also re-queue each finished command.
        /// </summary>
        private bool persists = false;
        private bool repeats = false;


        /// <summary>
        /// Constructs an empty script.
        /// </summary>
        public CommandScript()
        { }

        /// <summary>
        /// Constructs a script out of the initial sequence of commands
        /// </summary>
        /// <param name="initialSequence"></param>
        public CommandScript(IEnumerable<IDeviceCommand> initialSequence)
        {
            toExecute.AddRange(initialSequence);
        }

        /// <summary>
        /// The description of the script given to the user when
        /// the progress event handler is called
        /// </summary>
        public string Description
        {
            get; set;
        }


 
        /// <summary>
        /// Gets or sets whether a script persists after all commands have been
        /// executed. A script execution is only completed when it does not persist
        /// and all commands have been executed. 
        /// <para>Defaults to false.</para>
        /// </summary>
        public bool Persists
        {
            // A repeating script always reports as persistent.
            get { return persists || repeats; }
            set { persists = value; }            
        }

        /// <summary>
        /// Gets or sets whether a script persists after all commands have been
        /// executed. An repeating script continually sends its commands and
        /// never stops. Call CancelScript to stop the script.
        /// <para>Defaults to false.</para>
        /// </summary>
        public bool Repeats
        {
            get { return repeats; }
            set { repeats = value; }
        }


        /// <summary>
        /// Adds a command to the end of the script.
        /// </summary>
        /// <param name="command"></param>
        public void AddCommand(IDeviceCommand command)
        {
            toExecute.Add(command);
        }
        /// <summary>
        /// Adds a command to the end of the script.
        /// </summary>
        /// <param name="command"></param>
        public void AddCommand(IDeviceCommand command, bool canKillScript)
        {
            // Commands marked this way end the whole script if they expire without a match.
            toExecute.Add(command);

            if (canKillScript)
                fatalCommands.Add(command);
        }

        /// <summary>
        /// Adds a script request to the end of the script.
        /// </summary>
        /// <param name="asciiCommand"></param>
        /// <param name="asciiResponse"></param>
        public void AddCommand(string asciiCommand, string asciiResponse)
        {
            AddCommand(new StdDeviceCommand(asciiCommand, asciiResponse));
        }

        /// <summary>
        /// Appends another script to the end of this script.
        /// </summary>
        /// <param name="toAppend"></param>
        public void AppendScript(CommandScript toAppend)
        {
            // Only the commands are copied; the other script's fatal markings, persistence and
            // listeners are not carried over.
            toExecute.AddRange(toAppend.toExecute);
        }

        public int Count
        {
            get { return toExecute.Count; }
        }


       

        /// <summary>
        /// Clears the script and removes all commands. Normally only used normally for
        /// persistent scripts and at pre or post acquisition stages- not in the middle
        /// of a command transaction
        /// </summary>
        public void FlushScript()
        {
            // The fatal list is not cleared, but entries for removed commands are no longer
            // reached.
            toExecute.Clear();
        }

        /// <summary>
        /// Sends the script to the receiver for the first command
        /// </summary>
        /// <param name="receiver"></param>
        public void Send(DeviceCommandSender receiver)
        {
            // An empty script sends nothing.
            if (toExecute.Count > 0)
                toExecute[0].Send(receiver);
        }


        public void Restart()
        {
            if (toExecute.Count > 0)
                toExecute[0].Restart();
        }

        /// <summary>
        /// Gets the command message of the script. Returns the command message of the first
        /// command to be executed.
        /// <para>Provides implementation for the IDeviceCommand interface</para>
        /// </summary>
        public IMessage CommandMessage
        {
            get
            {
                int count = toExecute.Count;

                if (count > 0)
                    return toExecute[0].CommandMessage;

                return null;
            }
        }

        /// <summary>
        /// Gets the time since the currently selected command has been sent
        /// </summary>
        public TimeSpan CurrentAge
        {
            get
            {
                if (toExecute.Count > 0)
                    return toExecute[0].CurrentAge;

                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Attempts to match the response to the currently executing command
        /// in the script.
        /// </summary>
        /// <param name="responseMessage"></param>
        /// <returns></returns>
        public IDeviceCommand Matches(Bytes responseMessage)
        {
            // Only the current first command is offered the response; later commands never match
            // out of order.
            IDeviceCommand matchedCommand = null;

            if (toExecute.Count > 0)
                matchedCommand = toExecute[0].Matches(responseMessage);

            // A match advances the script only when the command says it can be removed on match;
            // otherwise it stays current for further responses.
            if (matchedCommand != null && toExecute[0].CanDeleteWhenMatched)
                MoveToNextCommand(true /* match successful */);

            return matchedCommand;
        }


        /// <summary>
        /// Returns true if the script has received all required parts of
        /// the response sequence from hardware.
        /// </summary>
        public bool CompletionCriteriaMet
        {
            // Reading this property has a side effect: a completed current command is removed and
            // progress is reported.
            get
            {
                if (toExecute.Count > 0)
                    if (toExecute[0].CompletionCriteriaMet)
                        MoveToNextCommand(true /* match successful */);

                return CanDeleteWhenMatched;
            }
        }


        public virtual bool CanDeleteWhenMatched
        {
            // Uses the stored persistent flag, not the Persists property, so a repeating but
            // non-persistent script whose list empties can still be deleted.
            get { return !persists && toExecute.Count == 0; }
        }


        /// <summary>
        /// Returns true if the script has been sent for too  long 
        /// without a match or completion
        /// </summary>
        public bool HasExpired
        {
            // Reading this property also has a side effect: an expired current command is dropped
            // as a failure and progress is reported.
            get
            {
                if (toExecute.Count > 0)
                    if (toExecute[0].HasExpired)
                        MoveToNextCommand(false /* match unsuccessful */);

                return CanDeleteWhenMatched;
            }

        }

        /// <summary>
        /// Gets whether the script has been cancelled and will terminate
        /// </summary>
        public bool IsCancelled
        {
            get { return isCancelled; }
        }

        /// <summary>
        /// Marks the script as cancelled.
        /// </summary>
        public void CancelScript()
        {
            // Only sets the flag; the commands remain queued until the owner acts on IsCancelled.
            isCancelled = true;
        }
        public override string ToString()
        {
            if (toExecute.Count == 0)
            {
                if (persists)
                    return "Script " + Description + ": persistent script placeholder";
                else
                    return "Script " + Description + ": no commands in script";
            }

            StringBuilder desc = new StringBuilder("Script " + Description + ": commands to execute:\n");

            for (int i = 0; i < toExecute.Count; i++)
                desc.AppendFormat("\t{0}: '{1}'\n", i, toExecute[i]);


            return desc.ToString();
        }

        // Removes the first command from the script, clears the script if the command
        // was fatal, otherwise re-queues it for repeating scripts and restarts the next
        // command, then informs any progress listeners that the command has been actioned.
        private void MoveToNextCommand(bool successful)
        {
            // The caller must ensure the list is not empty.
            IDeviceCommand currentCommand = toExecute[0];
            toExecute.RemoveAt(0);


            ProgressState state = ProgressState.Successful;

            if (!successful)
                state = fatalCommands.Contains(currentCommand) ? ProgressState.Fatal : ProgressState.Failed;

            // A fatal failure empties the script so no later command runs.
            if (state == ProgressState.Fatal)
                toExecute.Clear();

            else
            {
                // A repeating script moves the finished command to the back, e.g. A,B,C becomes
                // B,C,A.
                if (repeats && state != ProgressState.Fatal)
                    toExecute.Add(currentCommand);

                // The next command is restarted so its age and matching begin fresh from now.
                if (toExecute.Count > 0)
                    toExecute[0].Restart();
            }

            //inform the progress listener that the current command has been finished
            if (progress != null)
                progress(this, currentCommand, state);
        }

        #region IEnumerable<IDeviceCommand> Members

        public IEnumerator<IDeviceCommand> GetEnumerator()
        {
            return toExecute.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

}
