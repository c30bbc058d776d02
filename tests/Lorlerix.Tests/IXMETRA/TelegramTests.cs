/*
 * Round-trips Telegram frames through Encode and CreateFromBytes, and checks that one flipped bit
 * in the header or a body chunk makes CreateFromBytes return null. It also feeds TelegramDecoder a
 * stream of noise followed by two frames, and checks that StandardParam connection settings
 * written into a telegram body read back unchanged. Make builds every test telegram with the same
 * three header arguments and a body whose byte i is i * 31. Because the bytes differ from one
 * position to the next, a misplaced or dropped byte changes the result.
 */
using System.IO.Ports;
using IXMETRA.IO;
using Xunit;

namespace Lorlerix.Tests
{
    /// <summary>
    /// Telegram framing: Encode frames header and body with their CRCs; TelegramDecoder unframes.
    /// </summary>
    public class TelegramTests
    {
        private static Telegram Make(int bodyLength)
        {
            Telegram telegram = new Telegram(3, 7, 9);
            // The cast keeps the low 8 bits: for i = 9 the product 279 is stored as 23.
            for (int i = 0; i < bodyLength; i++) telegram.Add((byte)(i * 31));
            return telegram;
        }

        [Theory]
        [InlineData(0)]
        [InlineData(5)]
        [InlineData(250)]   // three body chunks, each with its own CRC
        public void FrameAndUnframe(int bodyLength)
        {
            Telegram sent = Make(bodyLength);
            Bytes frame = sent.Encode();

            Assert.Equal(Telegram.First, frame[0]);
            Assert.Equal(Telegram.Second, frame[1]);
            // EncodedLength must give the exact size of the frame that Encode produces, including
            // the header and every CRC.
            Assert.Equal(sent.EncodedLength, frame.Length);

            Telegram got = Telegram.CreateFromBytes(frame);
            Assert.NotNull(got);
            Assert.True(got.Head.IsTheSameAs(sent.Head));
            // An empty body may come back as null, so null counts as length 0.
            Assert.Equal(bodyLength, got.Body == null ? 0 : got.Body.Length);
            if (bodyLength > 0) Assert.True(got.Body.IsTheSameAs(sent.Body));
        }

        [Theory]
        [InlineData(4)]     // header byte
        [InlineData(20)]    // first body chunk
        [InlineData(230)]   // last body chunk
        public void CorruptedByteIsRejected(int index)
        {
            Bytes frame = Make(250).Encode();
            byte[] data = new byte[frame.Length];
            // The frame's bytes are copied, so the flipped bit lands in a fresh array and not in
            // the frame's own data.
            System.Array.Copy(frame.GetData(), data, frame.Length);
            // XOR with 0x10 flips a single bit, which must be enough for a CRC check to reject the
            // frame.
            data[index] ^= 0x10;

            Assert.Null(Telegram.CreateFromBytes(new Bytes(data)));
        }

        [Fact]
        public void DecoderFindsTelegramsInAStream()
        {
            int received = 0;
            TelegramDecoder decoder = new TelegramDecoder();
            // Only telegrams with a 30-byte body are counted, so only the two frames built here
            // can raise the count.
            decoder.TelegramReceived += delegate(Telegram t) { if (t.Body.Length == 30) received++; };

            Bytes stream = new Bytes("noise");
            stream.Add(Make(30).Encode());
            stream.Add(Make(30).Encode());
            // All the bytes go in with one call, so the decoder itself must skip the five noise
            // bytes and split the two frames.
            decoder.AddBytes(stream);

            // The count is read right after AddBytes, so both events must have been raised during
            // that call.
            Assert.Equal(2, received);
        }

        // Connection settings flattened into a telegram body come back as they were written,
        // whatever the settings of the object they are read into.
        [Theory]
        [InlineData(StandardParam.IOType.SerialPort, StandardParam.BaudRates.b115200)]
        [InlineData(StandardParam.IOType.SerialPort, StandardParam.BaudRates.b230400)]
        [InlineData(StandardParam.IOType.None, StandardParam.BaudRates.b9600)]
        [InlineData(StandardParam.IOType.External, StandardParam.BaudRates.b9600)]
        public void SettingsInABodyReadBackAsWritten(StandardParam.IOType type, StandardParam.BaudRates baud)
        {
            StandardParam sent = new StandardParam();
            if (type == StandardParam.IOType.SerialPort)
                sent.SetSerialPort(2, baud, StandardParam.DataBits.d8, Parity.None, StopBits.One);
            if (type == StandardParam.IOType.External) sent.SetExternal();
            Telegram telegram = new Telegram(3, 7, 9);
            telegram.SetBody(sent);

            // got starts out as a client-socket setting on port 9001, so a read that kept any of
            // its own fields would show a different IoType or ShortDesc.
            StandardParam got = StandardParam.ClientSocket("localhost", 9001);
            // ReadFrom must report success when it reads the settings from the body's reader.
            Assert.True(got.ReadFrom(telegram.GetReader()));
            Assert.Equal(type, got.IoType);
            Assert.Equal(sent.ShortDesc, got.ShortDesc);
        }
    }
}
