using System.Threading;

namespace brinetro.Modules.StateMachine
{
   /// <summary>
   /// Launcher.exe: runs the boot state machine; its timer does the work, so the process only waits.
   /// </summary>
   class Program
   {
      static void Main(string[] args)
      {
         Machine machine = new Machine();
         machine.run();

         Thread.Sleep(Timeout.Infinite);
      }
   }
}
