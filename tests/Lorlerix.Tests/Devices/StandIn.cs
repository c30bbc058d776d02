using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Lorlerix.Tests.ApiTests;

namespace Lorlerix.Tests.Devices
{
    /// <summary>
    /// Runs one of the receiver stand-ins (stubs/*/ *.py) on a free local port for a test and
    /// stops it afterwards; also pumps the driver's timer on the test thread.
    /// </summary>
    sealed class StandIn : IDisposable
    {
        readonly Process process;
        public readonly int Port;

        public StandIn(string script, params string[] args)
        {
            Port = Link.FreePort();
            var info = new ProcessStartInfo("python3",
                "\"" + Find(script) + "\" --port " + Port + " " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true
            };
            process = Process.Start(info);
            // The stand-in says it is ready once it listens.
            process.StandardOutput.ReadLine();
        }

        static string Find(string script, [CallerFilePath] string source = "")
        {
            foreach (string start in new[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetDirectoryName(source) })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(Path.Combine(dir.FullName, "stubs"), script);
                    if (File.Exists(path)) return path;
                }
            throw new FileNotFoundException(script);
        }

        /// <summary>Cycles the timer until the condition holds or the time is up.</summary>
        public static bool Pump(IXMETRA.Timer timer, Func<bool> done, int ms = 8000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
            {
                timer.Cycle();
                if (done()) return true;
                Thread.Sleep(10);
            }
            return false;
        }

        public void Dispose()
        {
            // waited for, so that a fixed port it held is free for the next one
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
