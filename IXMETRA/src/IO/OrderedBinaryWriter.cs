/*
 * Writes binary data with multi-byte numbers encoded through a ByteOrder, defaulting to
 * ByteOrder.PC, so OrderedBinaryReader set to the same order reads it back. Each numeric override
 * fills a buffer of the type's size through the order's encoder and writes it as raw bytes. The
 * named helpers forward to those overrides.
 */
using System;
using System.IO;
using System.Text;

namespace IXMETRA.IO
{
	/// <summary>
	/// OrderedBinaryWriter
	/// </summary>
	public class OrderedBinaryWriter : BinaryWriter
	{
		public OrderedBinaryWriter(Stream stream) : base(stream)
		{
			this.Order = ByteOrder.PC;
		}
		public OrderedBinaryWriter(Stream stream, ByteOrder order) : base(stream)
		{
			this.Order = order;
		}
		public OrderedBinaryWriter(Stream stream, Encoding encoding, ByteOrder order)
			: base(stream, encoding)
		{
			this.Order = order;
		}

		public void WriteByte(byte ch)	{ this.Write(ch); }
		/// <summary>
		/// Keeps only the low 8 bits of the character; the cast drops any higher bits.
		/// </summary>
		public void WriteByte(char ch)	{ this.Write((byte)ch); }
		public void WriteByte(int z)	{ this.Write((byte)z); }

		public override void Write(byte ch)
		{
			base.Write(ch);
		}
		public override void Write(double real)
		{
			byte[] b = new byte[ByteOrder.DoubleSize];
			this.Order.SetDouble(b, real);
			base.Write(b);
		}
		public override void Write(float single)
		{
			byte[] b = new byte[ByteOrder.FloatSize];
			this.Order.SetFloat(b, single);
			base.Write(b);
		}
		public override void Write(int z)
		{
			byte[] b = new byte[ByteOrder.IntSize];
			this.Order.SetLong(b, z);
			base.Write(b);
		}
		public override void Write(uint z)
		{
			byte[] b = new byte[ByteOrder.IntSize];
			this.Order.SetULong(b, z);
			base.Write(b);
		}
		public override void Write(short z)
		{
			byte[] b = new byte[ByteOrder.ShortSize];
			this.Order.SetShort(b, z);
			base.Write(b);
		}
		public override void Write(ushort z)
		{
			byte[] b = new byte[ByteOrder.ShortSize];
			this.Order.SetUShort(b, z);
			base.Write(b);
		}
		public override void Write(long z)
		{
			byte[] b = new byte[ByteOrder.HugeSize];
			this.Order.SetHuge(b, z);
			base.Write(b);
		}
		public override void Write(string str)
		{
			// Null and empty both write a zero length, so both read back as an empty string.
			if (string.IsNullOrEmpty(str))
				this.WriteIntAsShort(0);
			else
			{
				byte[] b = Encoding.UTF8.GetBytes(str);
				// The 16-bit prefix counts UTF-8 bytes rather than characters, so "é" writes 2 and
				// then two bytes; the reader uses it as its byte count.
				this.WriteIntAsShort(b.Length);
				base.Write(b);
			}
		}

		public void WriteLong(int z)	{ this.Write(z); }
		public void WriteULong(uint z)	{ this.Write(z); }
		public void WriteShort(short z)	{ this.Write(z); }
		public void WriteUShort(ushort z)	{ this.Write(z); }
		
		public void WriteIntAsShort(int z) { this.WriteShort((short)z); }
		public void WriteIntAsLong(int z) { this.WriteLong(z); }

		/// <summary>
		/// Public and settable between writes; every later numeric write uses the new order.
		/// </summary>
		public ByteOrder Order;

		/// <summary>
		/// Write DateTime into file.
		/// </summary>
		public void WriteDateTime(DateTime when)
		{
			Date d = new Date(when);
			// The day number goes first as a 32-bit value, then the seconds since midnight as a
			// double, matching ReadDateTime's order.
			this.WriteIntAsLong(d.GetJulianDayNumber());
			this.Write(when.TimeOfDay.TotalSeconds);
		}
	}
}
