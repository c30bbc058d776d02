/*
 * Runs a command script against a device and reports its progress. StartScript raises
 * CommissioningStarting, routes device messages into a CommandQueue, queues the whole script as
 * one command and arms a kill timer. The queue ending that command in any way, the kill timer
 * firing, or a Fatal progress report each lead to StopScript. StopScript undoes the subscriptions,
 * drops the queue and raises CommissioningComplete. Progress reports are counted, logged when a
 * Logger is set, and forwarded to ScriptProgress subscribers.
 */
using System;
using System.Collections.Generic;

namespace Lorlerix.API.Tools {

	using Lorlerix.API.Device;
	using Lorlerix.API.Tools.Commands;
    using Lorlerix.API.Logging;

    /// <summary>
    /// A monitor that watches the progress of a script being sent to a receiver
    /// </summary>
    public class Commissioner : ICommissioningMonitor
    {

		#region Private Functions

		IDeviceDirect device;
		CommandScript script;
        int originalCommandCount;
        int executedCommandCount;

		/// <summary>
		/// Fires from the timer armed in StartScript once KillThreshold has passed, and ends the
		/// run through the same StopScript.
		/// </summary>
		private void KillScript(object sender, EventArgs args)
		{
            Log("Killing script", "Kill threshold exceeded (" + this.KillThreshold.TotalSeconds + "s)", EventType.Major);
			StopScript();
		}
		/// <summary>
		/// The whole script is queued as one command, so its completion, expiry or cancellation
		/// ends the run.
		/// </summary>
		private void ScriptComplete(CommandQueue sender, IDeviceCommand command)
		{
			StopScript();
		}
		/// <summary>
		/// The queue is null once StopScript has run, and the check then drops responses.
		/// </summary>
		private void device_MessageReceived(IMessage message)
		{
			if (CommandQueue != null) CommandQueue.CheckResponse(message);
		}

        private string description = "Commissioner";

		#endregion

		#region Construction
		
		public Commissioner(IDeviceDirect device, string description)
		{
            if (device == null)
                throw new ArgumentNullException("device", "No device defined");
			this.device = device;
            this.description = description;
            // The default kill time is 300 seconds, and logging stays off until a Logger is set.
            KillThreshold = TimeSpan.FromSeconds(300.0);
            Logger = null;
			CommandQueue = new CommandQueue(new DeviceCommandSender(device.SendMessage));
            CommandQueue.Description = description;
		}
        public TimeSpan KillThreshold { get; set; }
        public IEventLog Logger { get; set; }
		public CommandQueue CommandQueue { get; private set; }
        public int OriginalCommandCount { get { return originalCommandCount; } }
        public int ExecutedCommandCount { get { return executedCommandCount; } }

		EventHandler commissioningStarting;
		public event EventHandler CommissioningStarting
		{
			add
			{
				commissioningStarting += value;
			}
			remove
			{
				commissioningStarting -= value;
			}
		}
		EventHandler commissioningComplete;
		public event EventHandler CommissioningComplete
		{
			add
			{
				commissioningComplete += value;
			}
			remove
			{
				commissioningComplete -= value;
			}
		}
		CommissioningProgressHandler scriptProgress;
		public event CommissioningProgressHandler ScriptProgress
		{
			add
			{
				scriptProgress += value;
			}
			remove
			{
				scriptProgress -= value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Start a script
		/// </summary>
		/// <param name="script">The script.</param>
		public void StartScript(CommandScript script)
		{
            // A null script still raises CommissioningComplete before throwing, with no matching
            // CommissioningStarting.
            if (script == null)
            {
                FireEvent(commissioningComplete);
                throw new ArgumentNullException("script");
            }
			FireEvent(commissioningStarting);
			// The queue is rebuilt here because StopScript sets it to null.
			if (CommandQueue == null)
			{
				CommandQueue = new CommandQueue(new DeviceCommandSender(device.SendMessage));
				CommandQueue.Description = description;
			}
			this.script = script;
            Log("Script started", script.Count + " commands", EventType.Minor);
            executedCommandCount = 0;
            originalCommandCount = script.Count;
			device.MessageReceived += new MessageHandler(device_MessageReceived);
			CommandQueue.OnCommandCompleted += new CommandQueue.CommandQueueHandler(ScriptComplete);
			CommandQueue.OnCommandExpired += new CommandQueue.CommandQueueHandler(ScriptComplete);
			CommandQueue.OnCommandCancelled += new CommandQueue.CommandQueueHandler(ScriptComplete);
			script.ScriptProgress += new CommandScript.CommandProgressHandler(script_OnScriptProgress);
			// The queue is started before the script is added, and the kill timer is armed last,
			// so KillThreshold counts from this point.
			CommandQueue.Start();
			CommandQueue.AddCommand(script);
			IXMETRA.Timer.Current.SetToFireAfter(KillScript, KillThreshold);
		}

		/// <summary>
		/// Stop a script
		/// </summary>
		public void StopScript()
		{
			// StopScript returns at once when no script is running.
			if (script == null) return;
			// Teardown undoes StartScript. The kill timer is cancelled first so it cannot fire
			// after a stop. The script is then flushed, unhooked and cleared, so a later call
			// returns at the guard.
			IXMETRA.Timer.Current.Remove(KillScript);
			script.FlushScript();
			script.ScriptProgress -= new CommandScript.CommandProgressHandler(script_OnScriptProgress);
			script = null;
			CommandQueue.OnCommandCompleted -= new CommandQueue.CommandQueueHandler(ScriptComplete);
			CommandQueue.OnCommandExpired -= new CommandQueue.CommandQueueHandler(ScriptComplete);
			CommandQueue.OnCommandCancelled -= new CommandQueue.CommandQueueHandler(ScriptComplete);
			CommandQueue.Stop();
			// After a stop the queue is null; a later StartScript creates a new queue.
			CommandQueue = null;
			device.MessageReceived -= new MessageHandler(device_MessageReceived);
            Log("Script stopped", "", EventType.Minor);
            FireEvent(commissioningComplete);
		}

		#endregion

		/// <summary>
		/// Counts every progress report, whatever its status, so ExecutedCommandCount includes
		/// failures. For example, two successes and then a failure in a five-command script log "1
		/// of 5" and "2 of 5" and leave a count of 3.
		/// </summary>
		private void script_OnScriptProgress(CommandScript script, IDeviceCommand command, CommandScript.ProgressState status)
		{
            executedCommandCount++;
            // record the event
            switch (status)
            {
                case CommandScript.ProgressState.Successful:
                    Log("Script progress", string.Format("{0} of {1}", executedCommandCount, originalCommandCount), EventType.Minor);
                    break;
                case CommandScript.ProgressState.Failed:
                    Log("Command expired", command.ToString(), EventType.Error);
                    break;
                case CommandScript.ProgressState.Fatal:
                    Log("Command expired and stopped script", command.ToString(), EventType.Major);
                    break;
            }
            // Subscribers get true only for Successful; Failed and Fatal both report false.
            if (scriptProgress != null) scriptProgress(this, command.CommandMessage, status == CommandScript.ProgressState.Successful);
            // tidy up
			if (status == CommandScript.ProgressState.Fatal) StopScript();
		}
        #region Utility

        protected void FireEvent(EventHandler handlerToFire)
        {
            if (handlerToFire != null) handlerToFire(this, EventArgs.Empty);
        }
        /// <summary>
        /// Nothing is logged while Logger is null, and each report carries the description given at
        /// construction.
        /// </summary>
        protected void Log(string message, string details, EventType eventType)
        {
            if (Logger == null) return;
            Logger.Add(new EventReport(message, eventType, description, details));
        }
        #endregion
    }
}
