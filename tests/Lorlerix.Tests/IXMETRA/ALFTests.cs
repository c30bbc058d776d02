/*
 * Writes ALF files into a temporary directory and reads them back through ALFReader, ALFHeader and
 * ALFDevice. WriteFile writes two streams: a static "ephemeris" record on stream 2, then the given
 * records alternating between streams 1 and 2. It closes each file with the name of the next one
 * in a chain, or null to end the chain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using IXMETRA.IO;
using Xunit;

namespace Lorlerix.Tests
{
    /// <summary>
    /// ALF log files: what ALFWriter writes, ALFHeader, ALFReader and ALFDevice read back.
    /// </summary>
    public class ALFTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own GUID-named
        /// directory; Dispose removes it with everything written into it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "alf-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The fixed UTC start lets StartTime, EndTime and record times be compared exactly.
        /// </summary>
        private readonly DateTime start = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        public ALFTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static ALFStreamSet Streams()
        {
            ALFStreamSet streams = new ALFStreamSet();
            streams.Add(new ALFStream(1, ALFStream.IODataType, ALFStream.IODeviceType));
            streams.Add(new ALFStream(2, ALFStream.GPSNavDataType, ALFStream.GPSNavDeviceType));
            return streams;
        }

        private string WriteFile(string name, string next, params string[] records)
        {
            string path = Path.Combine(dir, name);
            ALFWriter writer = new ALFWriter(path, start, Streams());
            writer.WriteStatic(2, new Bytes("ephemeris"));
            for (int i = 0; i < records.Length; i++)
                writer.Write(1 + i % 2, start.AddMilliseconds(100 * (i + 1)), new Bytes(records[i]));
            writer.Close(next);
            return path;
        }

        [Fact]
        public void ReaderReplaysAChainOfFiles()
        {
            string first = WriteFile("a.alf", "b.alf", "io-1", "nav-1", "io-2");
            WriteFile("b.alf", null, "io-3");

            ALFReader reader = new ALFReader();
            List<string> io = new List<string>();
            List<string> nav = new List<string>();
            reader.ByteData[1] = delegate(Bytes b) { io.Add(b.DirectString()); };
            reader.ByteData[2] = delegate(Bytes b) { nav.Add(b.DirectString()); };
            reader.Init(first, false);

            // NmrRecord, Streams and EndTime describe the first file: three records, the last at
            // start + 300 ms.
            Assert.Equal(start, reader.StartTime);
            Assert.Equal(3, reader.NmrRecord);
            Assert.Equal(2, reader.Streams.Count);
            Assert.Equal(ALFStream.GPSNavDataType.Ident, reader.Streams[1].DataType.Ident);
            Assert.Equal(start.AddMilliseconds(300), reader.EndTime);

            while (reader.IsReplaying) reader.Step();

            Assert.Equal(new[] { "io-1", "io-2", "io-3" }, io);
            // the static record of each file's header comes first
            Assert.Equal(new[] { "ephemeris", "nav-1", "ephemeris" }, nav);
            Assert.Equal("b.alf", reader.ThisFile);
        }

        [Fact]
        public void HeaderGivesStreamsAndStaticData()
        {
            string path = WriteFile("h.alf", null, "io-1");

            ALFHeader header = new ALFHeader();
            Assert.True(header.Read(path));

            Assert.Equal(2, header.Streams.Count);
            Assert.Equal("ephemeris", header.GetStaticData(2).DirectString());
            // A stream with no static record gives empty data rather than null.
            Assert.Equal(0, header.GetStaticData(1).Length);
        }

        [Fact]
        public void DeviceReplaysOneStream()
        {
            string path = WriteFile("d.alf", null, "io-1", "nav-1", "io-2");
            ALFDevice device = new ALFDevice(path, 1, 128);
            List<string> got = new List<string>();
            device.OnBytes += delegate(Bytes b) { got.Add(b.DirectString()); };

            Assert.True(device.IsOpen);
            // Cycle is polled with 10 ms sleeps for about a second at most, stopping once the
            // device closes. The pieces in got are joined so the check does not depend on how the
            // stream 1 bytes are split between callbacks.
            for (int i = 0; i < 100 && device.IsOpen; i++)
            {
                Thread.Sleep(10);
                device.Cycle();
            }

            Assert.Equal("io-1io-2", string.Concat(got));
            Assert.False(device.IsOpen);
        }
    }
}
