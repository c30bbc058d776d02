/*
 * Boot state machine states, each a single shared instance whose run(machine) is called with the
 * machine on each tick. A state moves the machine on by raising an event on it, and the state's
 * own override of that event calls changeState with the next state's Instance. RunningState
 * watches the applications and hands maintenance events on. ApplicationFailureState stays until
 * recovery reports done. SoftwareUpdateState and DeployUnzipState each end in ResetState or back
 * in RunningState. Events a state does not override are left to NullState.
 */
namespace brinetro.Modules.StateMachine
{
   /// <summary>
   /// Running state: watches the launched applications on every tick
   /// </summary>
   class RunningState : NullState
   {
      /// <summary>
      /// The private constructor leaves this field as the only RunningState, and the class keeps no
      /// other fields, so the machine is always passed in as an argument.
      /// </summary>
      private static State instance = new RunningState("RunningState");

      private RunningState(string name)
         : base(name)
      {
      }

      public static State Instance
      {
         get { return instance; }
      }

      public override void run(Machine stateMachine)
      {
         // The query is sent before the check on each tick. A failed check raises
         // ApplicationFailureEvent on the machine, which this state's override below answers by
         // moving to ApplicationFailureState.
         stateMachine.queryApplicationResponse();

         if (!stateMachine.checkApplicationsOK())
         {
            stateMachine.ApplicationFailureEvent();
         }
      }

      /// <summary>
      /// Reset, software update, deploy/unzip, firmware update and configuration-required events
      /// are handed on only from this state, each by moving straight to that state's Instance.
      /// </summary>
      public override void ResetEvent(Machine stateMachine)
      {
         changeState(stateMachine, ResetState.Instance);
      }

      public override void SoftwareUpdateEvent(Machine stateMachine)
      {
         changeState(stateMachine, SoftwareUpdateState.Instance);
      }

      public override void DeployUnzipEvent(Machine stateMachine)
      {
         changeState(stateMachine, DeployUnzipState.Instance);
      }

      public override void FirmwareUpdateEvent(Machine stateMachine)
      {
         changeState(stateMachine, FirmwareUpdateState.Instance);
      }

      public override void ConfigurationRequiredEvent(Machine stateMachine)
      {
         changeState(stateMachine, ConfigurationState.Instance);
      }

      public override void ApplicationFailureEvent(Machine stateMachine)
      {
         changeState(stateMachine, ApplicationFailureState.Instance);
      }
   }

   /// <summary>
   /// Application failure state: kills the applications that do not respond and relaunches the
   /// stopped ones, until all of them run again
   /// </summary>
   class ApplicationFailureState : NullState
   {
      private static State instance = new ApplicationFailureState("ApplicationFailureState");

      private ApplicationFailureState(string name)
         : base(name)
      {
      }

      public static State Instance
      {
         get { return instance; }
      }

      public override void run(Machine stateMachine)
      {
         // processApplicationFailure is called again on each tick while in this state. Only a true
         // result raises StateCompleteEvent and returns to RunningState, so a recovery that takes
         // several ticks stays here.
         if (stateMachine.processApplicationFailure())
         {
            stateMachine.StateCompleteEvent();
         }
      }

      public override void StateCompleteEvent(Machine stateMachine)
      {
         changeState(stateMachine, RunningState.Instance);
      }
   }

   /// <summary>
   /// Software update state
   /// </summary>
   class SoftwareUpdateState : NullState
   {
      private static State instance = new SoftwareUpdateState("SoftwareUpdateState");

      private SoftwareUpdateState(string name)
         : base(name)
      {
      }

      public static State Instance
      {
         get { return instance; }
      }

      public override void run(Machine stateMachine)
      {
         // The update is done within this single run, after which ResetRequired chooses between
         // ResetState and a return to RunningState.
         stateMachine.performSoftwareUpdate();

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
   /// Deploy/unzip state
   /// </summary>
   class DeployUnzipState : NullState
   {
      private static State instance = new DeployUnzipState("DeployUnzipState");

      private DeployUnzipState(string name)
         : base(name)
      {
      }

      public static State Instance
      {
         get { return instance; }
      }

      public override void run(Machine stateMachine)
      {
         // Unlike SoftwareUpdateState, no work is done here before the ResetRequired choice
         // between ResetEvent and StateCompleteEvent.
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
}
