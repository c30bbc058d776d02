/*
 * A parser-mode tag paired with a byte buffer. Its flat binary form is one mode byte followed by
 * the buffer's own encoding. Encode and Decode wrap WriteTo and ReadFrom around in-memory streams
 * in PC byte order.
 */
using System;
using System.IO;

namespace IXMETRA.IO
{
	public class ParserBlock : IFlattenable
	{
		private Parser.Mode mode;
		private Bytes       bytes;

		public ParserBlock(Parser.Mode _mode, Bytes _bytes)
		{
			mode  = _mode;
			bytes = _bytes;
		}

		public ParserBlock(Parser.Mode _mode, string text)
		{
			mode  = _mode;
			bytes = new Bytes();
			bytes.Add(text);
		}

		public ParserBlock(string text)
		{
			mode  = Parser.Mode.Text;
			bytes = new Bytes();
			bytes.Add(text);
		}

		public ParserBlock(ParserBlock block)
		{
			mode  = block.mode;
			bytes = block.bytes.Clone();
		}

		public int BytesRequired
		{
			get
			{
				int bytes = 0;
				// One byte for the mode, matching the single byte WriteTo writes.
				bytes += 1*1; // mode
				bytes += this.bytes.BytesRequired;
				return bytes;
			}
		}

		public bool Decode(Bytes bytes)
		{
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public Bytes Encode()
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		public bool ReadFrom(BinaryReader reader)
		{
			try
			{
				// Mode is stored before the buffer is read, so if bytes.ReadFrom fails the new
				// mode stays alongside whatever that call left in the buffer.
				mode = (Parser.Mode)reader.ReadByte();
			}
			catch (Exception) { return false; }
			return bytes.ReadFrom(reader);
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write((byte)mode);
			bytes.WriteTo(writer);
		}

		public ParserBlock Clone()
		{
			return new ParserBlock(this);
		}

		public Parser.Mode TheMode
		{
			get { return mode; }
		}

		public Bytes TheBytes
		{
			get { return bytes; }
		}
	}
}
