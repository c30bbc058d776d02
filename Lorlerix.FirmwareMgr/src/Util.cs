/*
 * Starts external programs and wraps each start-up failure in ExternalAppException, which keeps
 * the executable path and the Process next to the message or the caught exception. A
 * ProcessStarter holds the path plus settable arguments, exit-code policy and time limit. Each run
 * method builds its start info through CreateProcessInfo and starts a new Process; the output and
 * incremental runs then check ExitCode when non-zero exits are not allowed. popen and fork are
 * one-call shortcuts that use the defaults.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Lorlerix.FirmwareMgr
{
	public class ExternalAppException : Exception
	{
		public ExternalAppException( string exe, Process process, string message ) : base(message)
		{
			Executable = exe;
			Process = process;
		}

		public ExternalAppException(string exe, Process process, Exception caught) : base("Exception when starting program", caught)
		{
			Executable = exe;
			Process = process;
		}

		public string Executable { get; private set; }
		public Process Process { get; private set; }
	}

	public class ProcessStarter
	{
		public delegate void StreamOutHandler( ProcessStarter starter, string text );

		private string exePath;

		/// <summary>
		/// Defaults are no arguments, any exit code accepted, and a zero TimeLimit, which OpenUI
		/// treats as no limit.
		/// </summary>
		public ProcessStarter( string exe )
		{
			this.exePath = exe;
			this.CommandLineArguments = "";
			this.AllowNonZeroExit = true;
			this.TimeLimit = TimeSpan.Zero;
		}

		public string CommandLineArguments { get; set; }
		public bool AllowNonZeroExit { get; set; }
		public TimeSpan TimeLimit { get; set; }

		public string ExecuteAndReadOutput()
		{
			string output = "";

			Process process = new Process();
			try 
			{
				process.StartInfo = this.CreateProcessInfo(false, true);
				process.StartInfo.RedirectStandardOutput = true;
				process.Start();
				// Reading all output before WaitForExit keeps the child from blocking on a full
				// output pipe while this thread waits for it to exit.
				output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
			}
			catch ( Exception ex )
			{
				throw new ExternalAppException( this.exePath, process, ex );
			}

			if ( !this.AllowNonZeroExit && process.ExitCode != 0 )
			{
				// The captured output becomes the message, trimmed and with NUL characters
				// removed.
				throw new ExternalAppException(this.exePath, process, "Non-zero exit code: " + output.Trim().Replace("\0", "") );
			}

			return output;
		}

		public void ExecuteAndReadIncremental( StreamOutHandler stdoutHandler )
		{
			Process process = new Process();
			try 
			{
				process.StartInfo = this.CreateProcessInfo( false, true );
				process.Start();
				process.WaitForExit();
			}
			catch ( Exception ex ) 
			{
				throw new ExternalAppException(this.exePath, process, ex);
			}

			if ( !this.AllowNonZeroExit && process.ExitCode != 0 )
			{
				throw new ExternalAppException( this.exePath, process, "Non-zero exit code" );
			}
		}

		public Process OpenUI()
		{
			Process process = new Process();
			try
			{
				process.StartInfo = this.CreateProcessInfo( false, false );
				process.Start();
				// Polls every 100 ms until the process has a main window; Refresh is needed
				// because Process caches MainWindowHandle. A timeout or an early exit throws here,
				// and the catch below rewraps it as ExternalAppException.
				bool waitForDialog = this.TimeLimit.Ticks > 0;
				DateTime start = DateTime.Now;
				IntPtr handle = process.MainWindowHandle;
				while ( handle == IntPtr.Zero )
				{
					Thread.Sleep(100);
					if ( waitForDialog && (DateTime.Now - start) > this.TimeLimit ) 
						throw new TimeoutException( "Executable did not start in the allowed time" );
					if ( process.HasExited ) 
						throw new ArgumentException( "Given executable did not start" );

					process.Refresh();
					handle = process.MainWindowHandle;
				}
			}
			catch ( Exception ex ) 
			{
				throw new ExternalAppException(this.exePath, process, ex);
			}

			return process;
		}

		public static string popen( string exe, string arguments )
		{
			ProcessStarter starter = new ProcessStarter(exe);
			starter.CommandLineArguments = arguments;
			return starter.ExecuteAndReadOutput();
		}

		public static Process fork( string exe ) 
		{
			ProcessStarter starter = new ProcessStarter(exe);
			return starter.OpenUI();
		}

		private ProcessStartInfo CreateProcessInfo( bool useShell, bool redirectOutput )
		{
			ProcessStartInfo startInfo = new ProcessStartInfo( this.exePath, this.CommandLineArguments );
			// Shell execution stays off, which .NET requires before standard output can be
			// redirected.
			startInfo.UseShellExecute = useShell;
			Trace.WriteLine( string.Format("Starting '{0} with args '{1}'", this.exePath, this.CommandLineArguments) );
			return startInfo;
		}
	}
}
