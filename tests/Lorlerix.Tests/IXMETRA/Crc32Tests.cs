using System;
using System.Text;
using IXMETRA;
using Xunit;

namespace Lorlerix.Tests
{
    /// <summary>
    /// Crc32 in the two forms its callers use: the standard CRC-32 (data-logging telegrams) and the
    /// raw reflected form whose result over data plus its CRC is zero (GNSS card frames).
    /// </summary>
    public class Crc32Tests
    {
        [Fact]
        public void StandardCheckValue()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789xx");
            Assert.Equal(0xCBF43926u, Crc32.Compute(data, 9));
        }

        [Fact]
        public void FrameWithItsCrcChecksToZero()
        {
            byte[] frame = { 0xAA, 0x44, 0x12, 0x1C, 1, 2, 3, 0, 0, 0, 0 };
            uint crc = Crc32.Compute(0xEDB88320, 0, frame, 7);
            Array.Copy(BitConverter.GetBytes(crc), 0, frame, 7, 4);

            Assert.Equal(0u, Crc32.Compute(0xEDB88320, 0, frame));
            frame[5] ^= 1;
            Assert.NotEqual(0u, Crc32.Compute(0xEDB88320, 0, frame));
        }
    }
}
