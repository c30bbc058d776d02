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

        /// <summary>
        /// Reads the startup list, then leaves for the first job that is asked for: a reset, a
        /// software update, a firmware update, a configuration, else it launches the applications
        /// and runs them.
        /// </summary>
        public override void run(Machine stateMachine)
        {
            stateMachine.readApplications();

            if (stateMachine.ResetRequired())
            {
                // a reset asked for in the registry; the ResetEvent itself is not taken here
                changeState(stateMachine, ResetState.Instance);
            }
            else if (stateMachine.checkForInstallFile() || stateMachine.SWUpdateRequired())
            {
                stateMachine.SoftwareUpdateEvent();
            }
            else if (stateMachine.FWUpdateRequired())
            {
                stateMachine.FirmwareUpdateEvent();
            }
            else if (stateMachine.ConfigurationRequired())
            {
                stateMachine.ConfigurationRequiredEvent();
            }
            else
            {
                stateMachine.launchApplications();
                stateMachine.StateCompleteEvent();
            }
        }

        public override void SoftwareUpdateEvent(Machine stateMachine)
        {
            changeState(stateMachine, SoftwareUpdateState.Instance);
        }

        public override void FirmwareUpdateEvent(Machine stateMachine)
        {
            changeState(stateMachine, FirmwareUpdateState.Instance);
        }

        public override void ConfigurationRequiredEvent(Machine stateMachine)
        {
            changeState(stateMachine, ConfigurationState.Instance);
        }

        public override void StateCompleteEvent(Machine stateMachine)
        {
            changeState(stateMachine, RunningState.Instance);
        }
    }
}
