using System.Diagnostics;
using System.IO;
using Lorlerix.API.Logging;
using Lorlerix.API.Tools;
using Xunit;

namespace Lorlerix.Tests.ApiTests
{
    public class EventLoggerTests
    {
        [Fact]
        public void ReportedEventReachesListenersAndTraceFile()
        {
            string path = Path.GetTempFileName();
            var listener = new LogFilePublisher(path);
            Trace.Listeners.Add(listener);
            IEventReport got = null;
            EventReportHandler handler = report => got = report;
            EventLogger.TheEventLog.NewEvent += handler;
            try
            {
                EventLogger.TheEventLog.ReportEvent("SBX4", "Set antenna voltage failed", "timeout", EventType.Error);

                Assert.Equal("SBX4", got.Source);
                Assert.Equal("Set antenna voltage failed", got.Desc);
                Assert.Equal("timeout", got.Param);
                Assert.Equal(EventType.Error, got.Type);
                Assert.Contains("EventLogger - SBX4\tError\tSet antenna voltage failed\ttimeout", File.ReadAllText(path));
            }
            finally
            {
                EventLogger.TheEventLog.NewEvent -= handler;
                Trace.Listeners.Remove(listener);
                File.Delete(path);
            }
        }

        [Fact]
        public void EventHistoryKeepsItsOrderThroughEncodeAndDecode()
        {
            var history = new EventHistory();
            history.Add(new EventReport("first", EventType.Minor));
            history.Add(new EventReport("second", EventType.Minor));
            history.Add(new EventReport("third", EventType.Minor));

            var decoded = new EventHistory();
            Assert.True(decoded.Decode(history.Encode()));

            Assert.Equal(3, decoded.Count);
            Assert.Equal("third", decoded[0].Desc);
            Assert.Equal("second", decoded[1].Desc);
            Assert.Equal("first", decoded[2].Desc);
        }
    }
}
