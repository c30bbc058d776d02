using System;

namespace Lorlerix.Mmi.BaseClasses
{
    /// <summary>
    /// A setting change sent to a device and watched until the device reports it. Start sends it
    /// (OnStart) and leaves it Waiting; a subclass sets Success or Fail and calls OnComplete,
    /// which raises Completed. A command still Waiting when the time-out runs out fails.
    /// </summary>
    public class Command
    {
        public enum CommandState
        {
            Waiting,
            Success,
            Fail
        }

        /// <summary>
        /// How long a started command may wait for the device before it fails.
        /// </summary>
        public static readonly TimeSpan TimeOut = TimeSpan.FromSeconds(15);

        protected IXMETRA.Timer timer;

        private int id;
        private string name;
        private CommandState state;

        public event EventHandler Completed;

        public Command(int id)
            : this(id, IXMETRA.Timer.UI)
        {
        }

        public Command(int id, IXMETRA.Timer timer)
        {
            this.id = id;
            this.timer = timer;
            this.name = GetType().Name;
            this.state = CommandState.Waiting;
        }

        public int ID
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public CommandState State
        {
            get { return state; }
        }

        /// <summary>
        /// Sends the command. The time-out is armed first, so a command that completes inside
        /// OnStart has it removed again by OnComplete.
        /// </summary>
        public void Start()
        {
            state = CommandState.Waiting;
            if (timer != null)
            {
                timer.SetToFireAfter(HandleTimeOut, TimeOut);
            }
            OnStart();
        }

        protected void SetState(CommandState newState)
        {
            state = newState;
        }

        protected virtual void OnStart()
        {
        }

        /// <summary>
        /// Compares what the device reports with what was sent; subclasses set Success there.
        /// </summary>
        protected virtual void CheckState()
        {
        }

        protected virtual void OnComplete()
        {
            if (timer != null)
            {
                timer.Remove(HandleTimeOut);
            }

            EventHandler handler = Completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void HandleTimeOut(object sender, EventArgs args)
        {
            if (state == CommandState.Waiting)
            {
                SetState(CommandState.Fail);
                OnComplete();
            }
        }
    }
}
