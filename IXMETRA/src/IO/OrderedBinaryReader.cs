/*
 * Reads binary data whose multi-byte numbers are decoded through a selectable ByteOrder,
 * defaulting to ByteOrder.PC. Each numeric override reads the type's byte count and hands those
 * bytes to the order's decoder. The short-name methods just forward to those overrides. Strings
 * and dates follow the layout OrderedBinaryWriter produces.
 */
using System;
using System.IO;
using System.Text;

namespace IXMETRA.IO
{
	/// <summary>
	/// Binary reader with a selectable byte order
	/// </summary>
	public class OrderedBinaryReader: BinaryReader
	{
		public OrderedBinaryReader(Stream stream) : base(stream)
		{
			this.order = ByteOrder.PC;
		}
		public OrderedBinaryReader(Stream stream, ByteOrder _order) : base(stream)
		{
			this.order = _order;
		}
		public OrderedBinaryReader(Stream stream, Encoding encoding, ByteOrder _order)
			: base(stream, encoding)
		{
			this.order = _order;
		}

		/// <summary>
		/// Can be swapped through Order between reads; each later read decodes with the new order.
		/// </summary>
		private ByteOrder order;

		public override double ReadDouble()
		{
			byte[] b8 = this.ReadBytes(ByteOrder.DoubleSize);
			return this.order.GetDouble(b8);
		}
		public override float ReadSingle()
		{
			byte[] b4 = this.ReadBytes(ByteOrder.FloatSize);
			return this.order.GetFloat(b4);
		}
		public override long ReadInt64()
		{
			byte[] b8 = this.ReadBytes(ByteOrder.HugeSize);
			return this.order.GetHuge(b8);
		}
		public override int ReadInt32()
		{
			byte[] b4 = this.ReadBytes(ByteOrder.IntSize);
			return this.order.GetLong(b4);
		}
		public override uint ReadUInt32()
		{
			byte[] b4 = this.ReadBytes(ByteOrder.IntSize);
			return this.order.GetULong(b4);
		}
		public override short ReadInt16()
		{
			byte[] b2 = this.ReadBytes(ByteOrder.ShortSize);
			return this.order.GetShort(b2);
		}
		public override ushort ReadUInt16()
		{
			byte[] b2 = this.ReadBytes(ByteOrder.ShortSize);
			return this.order.GetUShort(b2);
		}

		public long ReadHuge()	{ return this.ReadInt64(); }
		public int ReadLong()	{ return this.ReadInt32(); }
		public uint ReadULong()	{ return this.ReadUInt32(); }
		public short ReadShort()	{ return this.ReadInt16(); }
		public ushort ReadUShort()	{ return this.ReadUInt16(); }
		
		public int ReadIntAsByte()	{ return this.ReadByte(); }
		public int ReadIntAsShort()	{ return this.ReadInt16(); }
		public int ReadIntAsLong()	{ return this.ReadInt32(); }

		public override string ReadString()
		{
			// The length is a 16-bit byte count, not BinaryReader's variable-length prefix; a
			// count of zero or below reads nothing further and gives an empty string.
			int len = this.ReadIntAsShort();
			if (len > 0)
			{
				byte[] b = this.ReadBytes(len);
				// Bytes are decoded as UTF-8 whatever encoding the constructor received.
				return Encoding.UTF8.GetString(b, 0, len);
			}
			else
				return string.Empty;
		}

		public DateTime ReadDateTime()
		{
			// A 32-bit day number comes first, then a double of seconds into that day.
			int days = this.ReadIntAsLong();
			double secs = this.ReadDouble();
			// Avoid going directly from long time on to days with time
			Date d0 = new Date(days);
			return d0.AsDateTime + TimeSpan.FromSeconds(secs);
		}

		public ByteOrder Order { get { return this.order; } set { this.order = value; } }
	}
}
