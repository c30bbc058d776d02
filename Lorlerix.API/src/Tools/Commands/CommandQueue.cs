using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using IXMETRA.IO;
using Lorlerix.API.Device;
using Lorlerix.API.GNSSDevice;

using IXMETRA.GNSS;
using IXMETRA.Coord;
using Lorlerix.API.Logging;


namespace Lorlerix.API.Tools.Commands {
  /// <summary>
  /// A queue of commands that can be periodically resent until they reply or expire..
  /// </summary>
	public class CommandQueue {
		public delegate void CommandQueueHandler(
			CommandQueue sender,
			IDeviceCommand command
		);
		public event CommandQueueHandler OnCommandCompleted;
		public event CommandQueueHandler OnCommandExpired;
		public event CommandQueueHandler OnCommandCancelled;

    /// <summary>
    /// SendCommand reads this field. When it is null, commands are skipped without error but still
    /// stay queued.
    /// </summary>
    DeviceCommandSender commandRecipient;
    /// <summary>
    /// Holds every added command until it is completed, expired, cancelled or flushed. Commands in
    /// the immediate queue are also held here.
    /// </summary>
    List<IDeviceCommand> resendQueue = new List<IDeviceCommand>();
    /// <summary>
    /// Holds only commands that have not had their first send yet. It is cleared after each
    /// immediate send.
    /// </summary>
    List<IDeviceCommand> immediateQueue = new List<IDeviceCommand>();
    /// <summary>
    /// The handlers are kept as fields so that Stop removes the same delegate instances that Start
    /// registered.
    /// </summary>
    EventHandler checkingHandler;
    EventHandler resendHandler;

    /// <summary>
    /// Creates a command queue.
    /// </summary>
    public CommandQueue()
      : this(null)
    { }

    /// <summary>
    /// Creates a command queue and sets it destination device to the provided value.
    /// </summary>
    /// <param name="commandRecipient">destination of commands</param>
    public CommandQueue(DeviceCommandSender commandRecipient)
      : this(commandRecipient, TimeSpan.FromSeconds(1))
    { }

    /// <summary>
    /// Creates a command queue and sets it destination device to the provided value, plus
    /// updates it Timer interval.
    /// </summary>
    /// <param name="commandRecipient">destination of commands</param>
    /// <param name="timerInterval">Time between invocations</param>
    public CommandQueue(DeviceCommandSender commandRecipient, TimeSpan timerInterval) {
      // set defaults
      this.commandRecipient = commandRecipient;
      checkingHandler = new EventHandler(CheckCommands);
      CheckingTimer = IXMETRA.Timer.Current;
      CheckingInterval = timerInterval;

      resendHandler = new EventHandler(ResendCommands);
      ResendTimer = IXMETRA.Timer.Current;
      ResendInterval = timerInterval;
      // Resending is on by default. It only gates the timer path, not ResendNow.
      ResendEnabled = true;

      Description = "CQ";
    }

    /// <summary>
    /// The description of the CQ for diagnostic purposes.
    /// </summary>
    public string Description { get; set; }

    /// <summary>
    /// Destination of commands.
    /// </summary>
    public DeviceCommandSender CommandRecipient { get { return commandRecipient; } set { commandRecipient = value; } }

    /// <summary>
    /// Times between times we check command queue.
    /// </summary>
    public TimeSpan CheckingInterval { get; set; }
    /// <summary>
    /// Times between times we resend commands in the queue.
    /// </summary>
    public TimeSpan ResendInterval { get; set; }
    /// <summary>
    /// Timer that manages our checking of commands in the queue.
    /// </summary>
    public IXMETRA.Timer CheckingTimer { get; set; }
    /// <summary>
    /// Timer that manages our resending of commands in the queue.
    /// </summary>
    public IXMETRA.Timer ResendTimer { get; set; }
    /// <summary>
    /// Is resending enabled?
    /// We want to be able to turn off resending commands while still
    /// receiving responses.
    /// </summary>
    public bool ResendEnabled { get; set; }

    /// <summary>
    /// Sets up the timers managing automatic checking and resending of commands..
    /// </summary>
    public void Start() {
      // A zero interval means that timer is never registered. With a zero checking interval,
      // commands leave only through CheckResponse or a flush.
      if (ResendInterval != TimeSpan.Zero) {
        ResendTimer.FireEvery(ResendInterval, resendHandler);
      }
      if (CheckingInterval != TimeSpan.Zero) {
        CheckingTimer.FireEvery(CheckingInterval, checkingHandler);
      }
    }

    /// <summary>
    /// Stops the CQ processing, as happens when the serial port is disconnected.
    /// </summary>
    public void Stop() {
      // The timers are removed before flushing so that no tick runs against half-cleared queues.
      ResendTimer.Remove(resendHandler);
      CheckingTimer.Remove(checkingHandler);

      // Locks are taken immediate first, then resend, matching the order in AddCommand.
      lock(immediateQueue) {
        FlushQueue(immediateQueue);
      }
      lock(resendQueue) {
        FlushQueue(resendQueue);
      }
    }

    /// <summary>
    /// Adds a command to the queue that is immediately sent at the next CQ processing.
    /// However, the regular resending still applies.
    /// </summary>
    /// <param name="command">the command to act on</param>
    public void AddCommand(IDeviceCommand command) {
      lock(immediateQueue) {
        immediateQueue.Add(command);
        // A new handler is scheduled on every add, so several adds before the tick send the whole
        // immediate queue each time it fires.
        ResendTimer.FireASAP(new EventHandler(SendImmediateCommands));
      }
      lock (resendQueue) {
        // The command stays here after its first send, so it is resent every interval until it is
        // removed.
        resendQueue.Add(command);
      }
    }

    /// <summary>
    /// Flushes out all commands from the CQ, cancelling all of them.
    /// </summary>
    public void FlushQueue() {
      // Only the resend queue is flushed. Commands still waiting in the immediate queue are sent
      // once at the next immediate send.
      lock (resendQueue) {
        FlushQueue(resendQueue);
      }
    }

    /// <summary>
    /// Resend All Commands immediately. The main goal here is to resend
    /// commands immediately on startup rather than after a possibly
    /// long timeout.
    /// </summary>
    public void ResendNow() {
      // This runs ResendCommands directly, so it sends even when ResendEnabled is false.
      ResendTimer.FireASAP(IXMETRA.Action.CreateHandler(new IXMETRA.ActionDelegate(ResendCommands)));
    }
 
    /// <summary>
    /// Checks a response against the commands in the queue, triggering events
    /// and removing the corresponding command from the queue if one is found.
    /// </summary>
    /// <param name="response">response to check</param>
    /// <returns></returns>
    public IDeviceCommand CheckResponse(Bytes response) {
      IDeviceCommand matchedCommand = null;
      lock (resendQueue) {
        IDeviceCommand removeCommand=null;
        // The first command whose Matches returns non-null wins. The returned command may differ
        // from the queued one.
        foreach (IDeviceCommand command in resendQueue) {
          matchedCommand = command.Matches(response);
          if (matchedCommand != null) {
            removeCommand = command;
            break;
          }
        }
        // A command with CanDeleteWhenMatched false is returned but stays queued and keeps being
        // resent. OnCommandCompleted fires while the lock is still held.
        if ((removeCommand != null) && (removeCommand.CanDeleteWhenMatched)) {
          FireEvent(OnCommandCompleted, removeCommand);
          resendQueue.Remove(removeCommand);
        }
      }
      // This is null when no queued command matched.
      return matchedCommand;
    }

    /// <summary>
    /// Checks a response against the commands in the queue, triggering events
    /// and removing the corresponding command from the queue if one is found.
    /// </summary>
    /// <param name="response">response to check</param>
    /// <returns></returns>
    public IDeviceCommand CheckResponse(string response) {
      Bytes bytes = new Bytes();
      bytes.Add(response);
      return CheckResponse(bytes);
    }

    /// <summary>
    /// Checks a response against the commands in the queue, triggering events
    /// and removing the corresponding command from the queue if one is found.
    /// </summary>
    /// <param name="response">response to check</param>
    /// <returns></returns>
    public IDeviceCommand CheckResponse(IMessage response) {
      return CheckResponse(response.Content);
    }

    /// <summary>
    /// Sends a single command
    /// </summary>
    /// <param name="command"></param>
    void SendCommand(IDeviceCommand command) {
      // The field is copied to a local so the null check and the send use the same reference.
      DeviceCommandSender tempCommandRecipient = commandRecipient;
      if (tempCommandRecipient != null) {
        command.Send(tempCommandRecipient);
      }
    }

    /// <summary>
    /// Triggers the specified event.
    /// </summary>
    /// <param name="eventHandler"></param>
    /// <param name="command"></param>
    void FireEvent(CommandQueueHandler eventHandler, IDeviceCommand command) {
      CommandQueueHandler handler = eventHandler;
      if (handler != null) {
        handler(this, command);
      }
    }

    /// <summary>
    /// Triggers OnCommandCancelled for all commands on the queue and removes
    /// the commands from the queue.
    /// </summary>
    /// <param name="queue">Queue to flush</param>
    private void FlushQueue(List<IDeviceCommand> queue) {
      // Cancel handlers run under the caller's lock on this queue.
      foreach (IDeviceCommand command in queue) {
        FireEvent(OnCommandCancelled, command);
      }
      queue.Clear();
    }

    /// <summary>
    /// Sends each command on the queue that isn't "Empty"
    /// </summary>
    /// <param name="queue">Command Queue</param>
    private void SendCommandsOnQueue(List<IDeviceCommand> queue) {
      foreach (IDeviceCommand command in queue) {
        // A failure on one command does not stop the rest of the queue from being sent.
        try {
          if (command.CommandMessage != null) {
            SendCommand(command);
          }
        } catch (Exception e) {
          String.Concat(Description,
            String.Format(": Exception caught while processing '{0}': {1}", command, e));
        }

      }

    }

    /// <summary>
    /// Called by the checking time. Examines each command to see if it has succeeded, failed or
    /// expired, and triggers the appropriate event.
    /// Removes the command from the queue if it expired or was cancelled.
    /// </summary>
    /// <param name="sender">The timer</param>
    /// <param name="args">timer args</param>
    void CheckCommands(object sender, EventArgs args) {
      List<IDeviceCommand> removals;
      lock (resendQueue) {
        removals = new List<IDeviceCommand>();
        foreach (IDeviceCommand command in resendQueue) {
          try {
            // A command with a null CommandMessage is never completed, expired or cancelled here.
            // It stays until a response matches it or the queue is flushed.
            if (command.CommandMessage == null) continue;
            // Completion takes priority over expiry, and expiry over cancellation. Each command
            // gets at most one event per check.
            if (command.CompletionCriteriaMet) {
              FireEvent(OnCommandCompleted, command);
              removals.Add(command);
            } else if (command.HasExpired) {
              FireEvent(OnCommandExpired, command);
              removals.Add(command);
            } else if (command.IsCancelled) {
              FireEvent(OnCommandCancelled, command);
              removals.Add(command);
            }
          } catch (Exception e) {
            String.Concat("Q", Description,
              String.Format(": Exception caught while processing '{0}': {1}", command, e));
          }
        }
        // Removals happen after the loop because a List cannot be changed while it is being
        // enumerated.
        foreach (IDeviceCommand command in removals) {
          resendQueue.Remove(command);
        }
        removals.Clear();
      }
    }

    /// <summary>
    /// See explanation of ResendCommands
    /// </summary>
    /// <param name="sender">The resend timer</param>
    /// <param name="args">timer args</param>
    void ResendCommands(object sender, EventArgs args) {
      if (ResendEnabled) ResendCommands();
    }

    /// <summary>
    /// Resend all commands recently added.
    /// </summary>
    void SendImmediateCommands(object sender, EventArgs args) {
      lock (immediateQueue) {
        // Sending and clearing happen under one lock, so an AddCommand arriving during the send
        // waits and is not lost by the Clear.
        SendCommandsOnQueue(immediateQueue);
        immediateQueue.Clear();
      }
    }

    /// <summary>
    /// Resend all commands on the queue.
    /// </summary>
    void ResendCommands() {
      lock (resendQueue) {
        SendCommandsOnQueue(resendQueue);
      }
    }
	}
}
