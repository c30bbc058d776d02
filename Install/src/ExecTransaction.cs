/*
 * Runs the program named by "exe" with the "cmdline" arguments, and on unwind runs it again with
 * the "unwind" arguments if any were given. ExecuteApp points Utils.CurrentDirectory at "dir" (by
 * default the input folder) for the run, restores it afterwards and sends the process output to
 * LogOutput.
 */
using System.Collections.Generic;

namespace Install
{
    public class ExecTransaction : Transaction
    {
        public static Transaction Constructor(string name, IDictionary<string, string> parameters)
        {
            AssertParameters(parameters, "exe");
            return new ExecTransaction(name, parameters);
        }

        public ExecTransaction(string name, IDictionary<string, string> parameters)
            : base(name, parameters)
        {
        }

        protected override void DoExecute()
        {
            ExecuteApp(GetParameter("cmdline", ""));
        }

        protected override void DoUnwind()
        {
            string cmdline = GetParameter("unwind", "");
            // An empty or absent "unwind" value means the step has no undo action.
            if (cmdline != "")
            {
                ExecuteApp(cmdline);
            }
        }

        private void ExecuteApp(string cmdLine)
        {
            string pathToExe = Parameters["exe"];
            string inputFolder = GetParameter("dir", Context.InputFolder);
            string originalFolder = Utils.CurrentDirectory;
            // The finally block restores the previous folder even when the process fails, so later
            // steps see the old value.
            try
            {
                Utils.CurrentDirectory = inputFolder;
                Utils.Execute(pathToExe, new ProcessStarter.StreamOutHandler(LogOutput), cmdLine);
            }
            finally
            {
                Utils.CurrentDirectory = originalFolder;
            }
        }

    }
}
