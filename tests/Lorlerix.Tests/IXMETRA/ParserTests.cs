using System.Collections.Generic;
using IXMETRA.IO;
using Xunit;

namespace Lorlerix.Tests
{
    /// <summary>
    /// The Parser base as TextParser/CSVParser use it: decoded lines go to MessageOut, and every
    /// byte goes to BlockOut in runs of one kind.
    /// </summary>
    public class ParserTests
    {
        [Fact]
        public void TextLinesBecomeMessagesAndBlocks()
        {
            CSVParser parser = new CSVParser();
            List<object> messages = new List<object>();
            List<ParserBlock> blocks = new List<ParserBlock>();
            parser.MessageOut += messages.Add;
            parser.BlockOut += blocks.Add;

            // a control byte inside a line makes it bad and starts the search again
            parser.Parse(new Bytes("\n\nab\u0001cd\r\na,,b\r"));
            parser.Parse(new Bytes("\n"));

            Assert.Equal(2, messages.Count);
            Assert.Equal("cd", ((CSVParser.Data)messages[0])[0]);
            CSVParser.Data data = (CSVParser.Data)messages[1];
            Assert.Equal(3, data.Count);
            Assert.Equal("b", data[2]);

            int total = 0;
            foreach (ParserBlock block in blocks)
                if (block.TheMode != Parser.Mode.Text) total += block.TheBytes.Length;
            Assert.Equal(15, total);
            Assert.Equal(Parser.Mode.Searching, blocks[0].TheMode);
            Assert.Equal(Parser.Mode.Bad, blocks[2].TheMode);
            ParserBlock last = blocks[blocks.Count - 1];
            Assert.Equal(Parser.Mode.Text, last.TheMode);
            Assert.Equal("CSV Text", last.TheBytes.DirectString());
        }

        // A block encoded (as the parser stub sends it) decodes to the same mode and bytes, and
        // encoding leaves the block itself unchanged; the length prefix is 16 bits.
        [Theory]
        [InlineData(3)]
        [InlineData(40000)]
        public void EncodedBlockDecodesAsItWas(int length)
        {
            Bytes bytes = new Bytes();
            for (int i = 0; i < length; i++) bytes.Add((byte)(i * 7));
            ParserBlock block = new ParserBlock(Parser.Mode.Good, bytes.Clone());

            Bytes encoded = block.Encode();
            Assert.Equal(1 + 2 + length, encoded.Length);
            Assert.True(block.TheBytes.IsTheSameAs(bytes));

            ParserBlock got = new ParserBlock("");
            Assert.True(got.Decode(encoded));
            Assert.Equal(Parser.Mode.Good, got.TheMode);
            Assert.True(got.TheBytes.IsTheSameAs(bytes));
        }
    }
}
