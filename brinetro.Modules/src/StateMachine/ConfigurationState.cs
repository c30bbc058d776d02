/*
 * Three singleton states of the launcher's machine. Each keeps one shared instance, and Machine
 * calls that instance's run on its timer ticks. Configuration and firmware update both move to
 * ResetState when the registry asks for a reset, and otherwise move to RunningState. The reset
 * state flips the registry reset flag and restarts the device.
 */
namespace brinetro.Modules.StateMachine
{
   /// <summary>
   /// Configuration state
   /// </summary>
   class ConfigurationState : NullState
   {
      private static State instance = new ConfigurationState("ConfigurationState");

      private ConfigurationState(string name)
         : base(name)
      {
      }

      public static State Instance
      {
         get { return instance; }
      }

      public override void run(Machine stateMachine)
      {
         // run raises the event through the machine, which passes it back to the current state.
         // The override below then makes the switch.
         if (stateMachine.ResetRequired())
         {
            stateMachine.ResetEvent();
         }
         else
         {
            stateMachine.StateCompleteEvent();
         }
      }

      public override void ResetEvent(Machine stateMachine)
      {
         changeState(stateMachine, ResetState.Instance);
      }

      public override void StateCompleteEvent(Machine stateMachine)
      {
         changeState(stateMachine, RunningState.Instance);
      }


   }




   /// <summary>
   /// Firmware update state
   /// </summary>
   class FirmwareUpdateState : NullState
   {
      private static State instance = new FirmwareUpdateState("FirmwareUpdateState");

      private FirmwareUpdateState(string name)
         : base(name)
      {
      }

      public static State Instance
      {
         get { return instance; }
      }
      public override void run(Machine stateMachine)
      {
         // When the update succeeds it ends with its own soft reset. If deleting its marker file
         // fails, it returns at once and the check below still runs.
         stateMachine.performFirmwareUpdate();

         if (stateMachine.ResetRequired())
         {
            stateMachine.ResetEvent();
         }
         else
         {
            stateMachine.StateCompleteEvent();
         }
      }

      public override void ResetEvent(Machine stateMachine)
      {
         changeState(stateMachine, ResetState.Instance);
      }

      public override void StateCompleteEvent(Machine stateMachine)
      {
         changeState(stateMachine, RunningState.Instance);
      }
   }

   /// <summary>
   /// Reset State
   /// </summary>
   class ResetState : NullState
   {
      private static State instance = new ResetState("ResetState");

      private ResetState(string name)
         : base(name)
      {
      }

      public static State Instance
      {
         get { return instance; }
      }      
      public override void run(Machine stateMachine)
      {
        // The flag is flipped before the restart, so a reset value of 1 becomes 0. That way the
        // next StartState run does not ask for another reset.
        stateMachine.ToggleRegistryKeyValue("reset");
        stateMachine.SoftReset();
      }
   }
}
