/*
 * Exercises status monitors against their error levels. CommsMonitor connects to a local server
 * socket and is cycled with it by a timer registered for the test thread; the test records each
 * StatusChange while input streams in and then stops. The satellite-count monitor is rated
 * directly from assigned values. A ranged monitor and a boolean monitor are each checked to raise
 * exactly one change from Start.
 */
using System.Collections.Generic;
using System.Threading;
using IXMETRA.IO;
using Lorlerix.API;
using Lorlerix.API.Tools.StatusMonitor;
using Xunit;

namespace Lorlerix.Tests.ApiTests
{
    // IXMETRA.Timer.Register keeps a plain dictionary: tests that register a timer run one at a time.
    [Collection("IXMETRA.Timer")]
    public class StatusMonitorTests
    {
        [Fact]
        public void CommsMonitorGoesGoodThenWarningThenError()
        {
            var timer = new IXMETRA.Timer();
            // Registered here and removed in the finally, so no later test finds a stale timer for
            // this thread.
            IXMETRA.Timer.Register(Thread.CurrentThread, timer);
            int port = Link.FreePort();
            var source = new StandardDevice();
            source.SetServerSocket(port);
            timer.AddCycle(source.Cycle);
            try
            {
                // Checked once a second: warning after 0.5 s without input, error after 1.5 s.
                var monitor = new CommsMonitor { Thresholds = new Thresholds(0.5, 1.5, 5.0) };
                var levels = new List<ErrorLevelMode>();
                monitor.StatusChange += m => levels.Add(m.ErrorLevel);
                monitor.Start("127.0.0.1", port);
                timer.AddCycle((s, e) => monitor.Cycle());
                // Error straight after Start, before any byte has arrived; the exact list asserted
                // below shows that this level raised no StatusChange.
                Assert.Equal(ErrorLevelMode.Error, monitor.ErrorLevel);

                // The source streams sentences until the monitor sees them, then falls silent.
                bool streaming = true;
                var bytes = new Bytes();
                bytes.Add("$GPGGA,1\r\n");
                timer.AddCycle((s, e) => { if (streaming) source.SendBytes(bytes); });
                Assert.True(Link.Pump(timer, () => levels.Contains(ErrorLevelMode.Good)));
                streaming = false;
                // Each Pump waits up to 5 s, well past the 1.5 s error threshold.
                Assert.True(Link.Pump(timer, () => levels.Contains(ErrorLevelMode.Error)));
                // Exact sequence: the monitor must pass through Warning on the way to Error and
                // report each level once.
                Assert.Equal(new[] { ErrorLevelMode.Good, ErrorLevelMode.Warning, ErrorLevelMode.Error }, levels.ToArray());
                // Stopped inside the try, while the source socket is still open.
                monitor.Stop();
            }
            finally
            {
                source.Close();
                IXMETRA.Timer.Remove(Thread.CurrentThread);
            }
        }

        [Fact]
        public void GnssSatelliteCountRatesManySatellitesGood()
        {
            var monitor = new Lorlerix.API.GNSSDevice.GNSSStatusMonitor().SVCountMonitor;
            monitor.Start(0);
            Assert.Equal(ErrorLevelMode.Error, monitor.ErrorLevel);
            // Setting MonitoredValue re-rates the level at once, with no cycle needed: 10
            // satellites give Good and 4 give Warning.
            monitor.MonitoredValue = 10;
            Assert.Equal(ErrorLevelMode.Good, monitor.ErrorLevel);
            monitor.MonitoredValue = 4;
            Assert.Equal(ErrorLevelMode.Warning, monitor.ErrorLevel);
        }

        // A good value at Start turns the level from Error to Good, and the change is reported.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StartWithAGoodValueRaisesStatusChange(bool ranged)
        {
            var levels = new List<ErrorLevelMode>();
            if (ranged)
            {
                var monitor = new RangedValueMonitor();
                // Subscribed before Start, so the change that Start raises is caught.
                monitor.StatusChange += m => levels.Add(m.ErrorLevel);
                monitor.Start(10.0);
            }
            else
            {
                var monitor = new BooleanStatusMonitor { ErrorValue = true };
                monitor.StatusChange += m => levels.Add(m.ErrorLevel);
                monitor.Start(true);
            }
            // Assert.Single fails on zero or on several changes, so Start must raise exactly one.
            Assert.Equal(ErrorLevelMode.Good, Assert.Single(levels));
        }
    }
}
