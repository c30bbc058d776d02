namespace brinetro.Modules.StateMachine
{
   /// <summary>
   /// A state of the launcher's state machine. Machine runs the current state on every timer tick
   /// and hands its events to it; an event a state does not override is ignored.
   /// </summary>
   abstract class State
   {
      private string name;

      protected State(string name)
      {
         this.name = name;
      }

      public string Name
      {
         get { return name; }
      }

      public virtual void run(Machine stateMachine)
      {
      }

      public virtual void ResetEvent(Machine stateMachine)
      {
      }

      public virtual void SoftwareUpdateEvent(Machine stateMachine)
      {
      }

      public virtual void DeployUnzipEvent(Machine stateMachine)
      {
      }

      public virtual void FirmwareUpdateEvent(Machine stateMachine)
      {
      }

      public virtual void ConfigurationRequiredEvent(Machine stateMachine)
      {
      }

      public virtual void ApplicationFailureEvent(Machine stateMachine)
      {
      }

      public virtual void StateCompleteEvent(Machine stateMachine)
      {
      }

      protected void changeState(Machine stateMachine, State state)
      {
         stateMachine.changeState(state);
      }
   }

   /// <summary>
   /// A state that does nothing on its run and on every event; the other states start from it.
   /// </summary>
   class NullState : State
   {
      public NullState(string name)
         : base(name)
      {
      }
   }
}
