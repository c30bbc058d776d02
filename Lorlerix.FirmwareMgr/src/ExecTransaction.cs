/*
 * Runs an external program as a transaction step. Execute passes the optional "cmdline" parameter
 * to it, and unwind runs the same program again with the "unwind" parameter, but only when that
 * parameter is non-empty.
 */
using System.Collections.Generic;

namespace Lorlerix.FirmwareMgr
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
		{ }

		protected override void DoExecute()
		{
			ExecuteApp(GetParameter("cmdline", ""));

		}

		protected override void DoUnwind()
		{
			string unwindParams = GetParameter("unwind", "");
			if (unwindParams != "")
			{
				ExecuteApp(unwindParams);
			}
		}

		private void ExecuteApp(string cmdLine)
		{
			string exe = Parameters["exe"];
			// The working directory defaults to the context's input folder when no "dir" parameter
			// is given. The finally block restores the previous directory even if execution
			// throws.
			string dir = GetParameter("dir", Context.InputFolder);

			string previousDirectory = Utils.CurrentDirectory;
			try
			{
				Utils.CurrentDirectory = dir;
				Utils.Execute(exe, LogOutput, cmdLine);
			}
			finally
			{
				Utils.CurrentDirectory = previousDirectory;
			}
		}
	}
}
