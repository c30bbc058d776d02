using System;
using System.IO;
using IXMETRA.IO;
using Xunit;

namespace Lorlerix.Tests
{
    public class NBFWriterTests
    {
        // A handler from writeStream appends just the given bytes to a file in the writer's folder,
        // made again when it is gone.
        [Fact]
        public void WriteStreamHandlerWritesIntoThePath()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var writer = new NBFWriter(new DiskSpace(0), TimeSpan.FromSeconds(1), new IXMETRA.Timer());
            writer.Path = folder;
            Directory.Delete(folder);
            try
            {
                BytesHandler handler = writer.writeStream();
                handler(new Bytes(new byte[] { 1, 2, 3, 4 }));
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, File.ReadAllBytes(Path.Combine(folder, "test.gps")));
                handler(new Bytes(new byte[] { 5, 6, 7 }));     // held in a buffer of 4
                Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7 }, File.ReadAllBytes(Path.Combine(folder, "test.gps")));
            }
            finally
            {
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
