using System;
using System.Diagnostics;

namespace Install
{
    public class ExternalAppException : Exception
    {
        public ExternalAppException(String exe, Process process, String message)
            :base (message)
        {
            this.Executable = exe;
            this.Process = process;
        }

        public ExternalAppException(String exe, Process process, Exception caught)
            : base ("Exception when starting program", caught)
        {
            this.Executable = exe;
            this.Process = process;
        }

        public String Executable { get; private set; }

        public Process Process { get; private set; }
    }

    public class ProcessStarter
    {
        private String exePath;

        /// <summary>
        /// Create a new process starter to launch a specified executable
        /// </summary>
        /// <param name="exe">Executable program to load</param>
        public ProcessStarter(String exe)
        {
            this.exePath = exe;
            // Use default initialisation for other properties
            CommandLineArguments = "";
            // Non-zero exit codes are tolerated unless a caller turns this off.
            AllowNonZeroExit = true;
            TimeLimit = TimeSpan.Zero;
        }

        /// <summary>
        /// Command-line arguments to pass into executable
        /// </summary>
        public String CommandLineArguments { get; set; }

        /// <summary>
        /// Indicate whether a program that finished with an error exit code should signal failure
        /// </summary>
        public Boolean AllowNonZeroExit { get; set; }

        /// <summary>
        /// Set a time limit (relative to the point at which the program starts) in which we expect it to
        /// at least display a UI
        /// </summary>
        public TimeSpan TimeLimit { get; set; }

        public delegate void StreamOutHandler(ProcessStarter starter, String text);

        public String ExecuteAndReadOutput()
        {
            String outputData = "";
            
            Process subProcess = new Process();

            try
            {
                subProcess.StartInfo = CreateProcessInfo(false, true);

                subProcess.Start();

                // Blocks until the process exits, with no time limit; TimeLimit applies only to
                // OpenUI.
                subProcess.WaitForExit();
            }
            catch (Exception e)
            {
                throw new ExternalAppException(exePath, subProcess, e);
            }

            // With the defaults, AllowNonZeroExit is true, so a non-zero exit does not throw.
            // outputData stays empty, so the message holds no program output.
            if (!AllowNonZeroExit && (subProcess.ExitCode != 0))
                throw new ExternalAppException(exePath,subProcess, "Non-zero exit code: " + outputData.Trim().Replace("\0", ""));

            return outputData;
        }

        public void ExecuteAndReadIncremental(StreamOutHandler stdoutHandler)
        {
            Process subProcess = new Process();

            try
            {
                subProcess.StartInfo = CreateProcessInfo(false, true);

                subProcess.Start();

                subProcess.WaitForExit();
            }
            catch (Exception e)
            {
                throw new ExternalAppException(exePath, subProcess, e);
            }

            if (!AllowNonZeroExit && (subProcess.ExitCode != 0))
                throw new ExternalAppException(exePath, subProcess, "Non-zero exit code");
        }

        public Process OpenUI()
        {
            Process subProcess = new Process();
            try
            {
                subProcess.StartInfo =
                    CreateProcessInfo(false, false);

                subProcess.Start();

                // A zero or negative TimeLimit means wait without limit until a window appears or
                // the process exits.
                Boolean isLimited = TimeLimit.Ticks > 0;
                DateTime startTime = DateTime.Now;

                IntPtr wHandle = subProcess.MainWindowHandle;
                // MainWindowHandle stays zero until the process shows a window, and the value is
                // cached, so Refresh is needed before each read.
                while (wHandle == IntPtr.Zero)
                {
                    System.Threading.Thread.Sleep(100);

                    // The check uses DateTime.Now, so a change to the system clock can shorten or
                    // lengthen the wait.
                    if (isLimited && DateTime.Now - startTime > TimeLimit)
                        throw new TimeoutException("Executable did not start in the allowed time");
                    if (subProcess.HasExited)
                        throw new ArgumentException("Given executable did not start");

                    subProcess.Refresh();
                    wHandle = subProcess.MainWindowHandle;
                }
            }
            catch (Exception e)
            {
                // The timeout and early-exit errors are wrapped here as well, so callers only see
                // ExternalAppException. The process keeps running after a timeout.
                throw new ExternalAppException(exePath, subProcess, e);
            }

            return subProcess;
        }

        /// <summary>
        /// Emulate the POSIX "popen" command for launching a process and waiting for it to finish
        /// </summary>
        /// <param name="exe">Executable file to invoke</param>
        /// <param name="arguments">Arguments to pass to executable</param>
        /// <returns>The output text gathered from the process; empty as output is not captured</returns>
        public static String popen(String exe, String arguments)
        {
            ProcessStarter starter = new ProcessStarter(exe);
            starter.CommandLineArguments = arguments;

            return starter.ExecuteAndReadOutput();
        }

        /// <summary>
        /// Emulate the POSIX "fork" command for asynchronous execution
        /// </summary>
        /// <param name="exe">Program to invoke</param>
        /// <returns>The started process, once it shows a main window</returns>
        public static Process fork(String exe)
        {
            ProcessStarter starter = new ProcessStarter(exe);
            return starter.OpenUI();
        }

        /// <summary>
        /// The redirectOutput argument is not applied to the start info, so output is never
        /// captured.
        /// </summary>
        private ProcessStartInfo CreateProcessInfo(Boolean useShell, Boolean redirectOutput)
        {
            ProcessStartInfo procStartInfo = new System.Diagnostics.ProcessStartInfo(exePath, CommandLineArguments);
            procStartInfo.UseShellExecute = useShell;

            Trace.WriteLine(String.Format("Starting '{0} with args '{1}'", exePath, CommandLineArguments));

            return procStartInfo;
        }

   }
}
