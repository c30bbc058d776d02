using IXMETRA.IO;
using Lorlerix.API.Logging;
using Xunit;

namespace Lorlerix.Tests.ApiTests
{
    public class LoggerSetLinkTests
    {
        [Fact]
        public void LoggersAndLiveBytesCrossTheLink()
        {
            var timer = new IXMETRA.Timer();
            var ends = Link.Pair(timer);

            // The GNSS logger set served as the GNSS application serves it.
            var loggers = new GNSSLogger(timer);
            var stub = new LoggerSetStub(timer) { TelegramDevice = new TelegramDevice { Device = ends[0] } };
            stub.LoggerSet = loggers;
            var proxy = new LoggerSetProxy(timer) { TelegramDevice = new TelegramDevice { Device = ends[1] } };
            try
            {
                Assert.True(Link.Pump(timer, () => proxy.IsDefined));
                Assert.Equal(loggers.Count, proxy.Count);
                for (int i = 0; i < loggers.Count; i++)
                    Assert.True(loggers[i].DataType.IsTheSameAs(proxy[i].DataType));

                // Live bytes logged on the device side reach the matching remote logger.
                int io = loggers.Count - 1;
                var got = new Bytes();
                proxy[io].LiveStream += bytes => got.Add(bytes);
                var sent = new Bytes();
                sent.Add("$GPGGA,1\r\n");
                ((IOLogger)loggers[io]).LiveBytesInput(sent);
                Assert.True(Link.Pump(timer, () => got.Length == sent.Length));
                Assert.Equal(sent.Data, got.Data);
            }
            finally
            {
                foreach (var end in ends) end.Close();
            }
        }
    }
}
