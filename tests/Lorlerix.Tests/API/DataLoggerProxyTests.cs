/*
 * Starts the Python data-logging service on a free port and checks, through DataLoggerProxy, that
 * the maximum log age is read from the first rollover report and that an age set through the proxy
 * comes back in a later one.
 */
using System;
using System.Diagnostics;
using System.IO;
using Lorlerix.PE;
using Xunit;

namespace Lorlerix.Tests.ApiTests
{
    public class DataLoggerProxyTests
    {
        // The data-logging service stand-in (stubs/datalogger), found from this assembly's folder up.
        static string ServiceScript()
        {
            // Walks up from the test output folder until a stubs/datalogger folder holds the
            // script, and throws once the root is passed.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string path = Path.Combine(dir.FullName, "stubs", "datalogger", "datalogger_service.py");
                if (File.Exists(path)) return path;
            }
            throw new FileNotFoundException("stubs/datalogger/datalogger_service.py");
        }

        [Fact]
        public void MaxAgeDaysRoundTripsThroughService()
        {
            // 4320 minutes is 3 × 24 × 60, the 3 days getMaxAgeDays must return.
            int port = Link.FreePort();
            // The service starts with a check every 60 minutes and a maximum age of 3 days.
            var service = Process.Start(new ProcessStartInfo("python3", ServiceScript() + " " + port + " 60 4320")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the service writes its first line, before the proxy connects.
            service.StandardOutput.ReadLine();
            var proxy = new DataLoggerProxy(port);
            int received = 0;
            proxy.rolloverReceived += (s, e) => received++;
            try
            {
                proxy.startProxy();
                Assert.True(Wait(() => received == 1));
                Assert.Equal(3, proxy.getMaxAgeDays());

                proxy.setMaxAgeDays(7);
                // Asks for a fresh report, whose arrival as the second rollover event is awaited
                // before the new age of 7 is read.
                proxy.getCurrentRollover();
                Assert.True(Wait(() => received == 2));
                Assert.Equal(7, proxy.getMaxAgeDays());
            }
            finally
            {
                proxy.stopProxy();
                service.Kill();
                service.WaitForExit();
            }
        }

        /// <summary>
        /// Polls every 10 ms for up to 5 seconds, then returns the condition once more, so a
        /// condition met at the deadline still passes.
        /// </summary>
        static bool Wait(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000) System.Threading.Thread.Sleep(10);
            return done();
        }
    }
}
