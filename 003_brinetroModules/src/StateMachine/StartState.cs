using System.Windows.Forms;

namespace brinetro.Modules.StateMachine
{
    /// <summary>
    /// Start state is the first state. It prevents ResetEvents being called
    /// </summary>
    class StartState : NullState
    {
        private static State instance = new StartState("StartState");

        private StartState(string name)
            : base(name)
        {
        }

        public static State Instance
        {
            get { return instance; }
        }

        public override void ResetEvent(Machine stateMachine)
        {
            // This event must not be processed, otherwise it will never get to the start of the
            // state machine
        }
    }
}
