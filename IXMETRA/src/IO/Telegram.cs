/*
 * Builds and serializes framed messages made of a three-field header and an optional byte body.
 * Encode writes two marker bytes, the three fields as bytes, the body length as a short and a
 * checksum. It then writes the body in chunks, each followed by its own checksum. TelegramDecoder
 * reverses this byte by byte, and CreateFromBytes wraps the decoder. The static settings are
 * shared by encoder and decoder, so changing one changes the wire format on both sides.
 */
using System.IO;

namespace IXMETRA.IO
{
	public class Telegram
	{
		public const byte First = 64;		// '@'
		public const byte Second = 169;		// '©'

		/// <summary>
		/// A body of up to CRCExtra bytes gets a single checksum. Beyond that, a new chunk starts
		/// every CRCInterval bytes, and a surplus of up to CRCExtra bytes is folded into the last
		/// chunk.
		/// </summary>
		public static int CRCExtra = 20;
		public static int CRCInterval = 100;

		public static CRC Checksum = CRC.X25;
		public static ByteOrder Order = ByteOrder.PC;
		public static int HeaderLen = 9;

		public struct Header
		{
			public int one;
			public int two;
			public int three;

			public Header(int _one)
			{
				one = _one;
				two = 0;
				three = 0;
			}

			public Header(int _one, int _two)
			{
				one = _one;
				two = _two;
				three = 0;
			}

			public Header(int _one, int _two, int _three)
			{
				one = _one;
				two = _two;
				three = _three;
			}

			public void Set(int _one)
			{
				one = _one;
				two = 0;
				three = 0;
			}

			public void Set(int _one, int _two)
			{
				one = _one;
				two = _two;
				three = 0;
			}

			public void Set(int _one, int _two, int _three)
			{
				one = _one;
				two = _two;
				three = _three;
			}

			public bool IsTheSameAs(Header head)
			{
				return (one == head.one) && (two == head.two) && (three == head.three);
			}

			public int One { get { return one; } }
			public int Two { get { return two; } }
			public int Three { get { return three; } }

			public override string ToString()
			{
				return string.Format("{0}.{1}.{2}", one, two, three);
			}
		}

		public Telegram() { }
		public Telegram(int one) { header.Set(one); }
		public Telegram(int one, int two) { header.Set(one, two); }
		public Telegram(int one, int two, int three) { header.Set(one, two, three); }

		public Telegram(Header _header) { header = _header; }
		public Telegram(Header _header, Bytes _body) {
			header = _header;
			SetBody(_body);
		}

		public int One { get { return header.One; } }
		public int Two { get { return header.Two; } }
		public int Three { get { return header.Three; } }

		public override string ToString()
		{
			if (body == null) return header.ToString();

			return string.Format("{0} : {1}",
				 header, body);
		}

		public void SetHeader(int one)
		{
			header.Set(one);
		}

		public void SetHeader(int one, int two)
		{
			header.Set(one, two);
		}

		public void SetHeader(int one, int two, int three)
		{
			header.Set(one, two, three);
		}

		/// <summary>
		/// Null or empty input empties any existing body without allocating one. Otherwise the body
		/// is reused with its capacity set to the new length, and its contents are replaced by the
		/// input's bytes.
		/// </summary>
		public void SetBody(Bytes bytes)
		{
			if (bytes == null || bytes.IsEmpty) {
				if (body == null) return;

				body.Empty();
				return;
			}

			if (body == null)
				body = new Bytes();
			else {
				body.Capacity = bytes.Length;
				body.Empty();
			}

			body.Add(bytes);
		}

		public void SetBody(IFlattenable flatter)
		{
			using (BinaryWriter wtr = GetWriter(flatter.BytesRequired)) {
				flatter.WriteTo(wtr);
			}
		}

		/// <summary>
		/// Creates the body if needed and sets its capacity. The returned writer uses the shared
		/// Order, and the caller must dispose it, as SetBody(IFlattenable) does.
		/// </summary>
		public BinaryWriter GetWriter(int capacity)
		{
			if (body == null) body = new Bytes();

			body.Capacity = capacity;
			BytesWriter s = new BytesWriter(body);
			return new OrderedBinaryWriter(s, Order);
		}

		public BinaryReader GetReader()
		{
			BytesReader s = new BytesReader(body);
			return new OrderedBinaryReader(s, Order);
		}

		public void Reset()
		{
			body = null;
		}

		public void Empty()
		{
			if (body != null) body.Empty();
		}

		public void ReserveExtra(int atLeast)
		{
			AssuredBody.ReserveExtra(atLeast);
		}

		public void Reserve(int atLeast)
		{
			AssuredBody.Reserve(atLeast);
		}

		public void Add(byte ch)
		{
			AssuredBody.Add(ch);
		}

		public void Add(Bytes bytes)
		{
			AssuredBody.Add(bytes);
		}

		public void Add(byte[] data)
		{
			AssuredBody.Add(data, 0, -1);
		}

		public void Add(byte[] data, int start, int length)
		{
			AssuredBody.Add(data, start, length);
		}

		public Header Head { get { return header; } }

		public Bytes Body { get { return body; } }

		private Bytes AssuredBody {
			get {
				if (body != null) return body;

				body = new Bytes();
				return body;
			}
		}

		private int BodyLength {
			get {
				if (body != null) return body.Length;
				return 0;
			}
		}

		/// <summary>
		/// Example: a 120-byte body encodes to 9 + 120 + 2 = 131 bytes, and an empty body encodes
		/// to the 9-byte header alone.
		/// </summary>
		public int EncodedLength { get { return HeaderLen + BodyEncodeLength; } }

		private int BodyEncodeLength {
			get {
				int nLength = BodyLength;
				if (nLength == 0) return 0;

				int nCRC = NmrCRC(BodyLength);
				return nLength + (2 * nCRC);
			}
		}

		public void Encode(Bytes bytes)
		{
			bytes.Empty();
			bytes.Reserve(EncodedLength);

			using (BytesWriter s = new BytesWriter(bytes))
			using (OrderedBinaryWriter w = new OrderedBinaryWriter(s, Order))
			{
				w.WriteByte(First);
				w.WriteByte(Second);
				w.WriteByte(header.one);
				w.WriteByte(header.two);
				w.WriteByte(header.three);
				int bodyLength = BodyLength;
				w.WriteIntAsShort(bodyLength);

				// This checksum is appended right after the seven header bytes, and together they
				// make up the HeaderLen bytes the decoder checks before it trusts the length.
				Checksum.CalcAndAppendTo(bytes);

				if (bodyLength == 0) return;

				int nNext = 0;
				// Every chunk but the last is exactly CRCInterval bytes. Example: a 220-byte body
				// gives NmrCRC 2, so one 100-byte chunk plus checksum, then the remaining 120
				// bytes plus checksum.
				for (int n = NmrCRC(bodyLength); n > 1; n--)
				{
					// more than 1 chunk
					bytes.Add(body.Data, nNext, CRCInterval);
					Checksum.AppendTo
						 (Checksum.Calculate(body, nNext, nNext + CRCInterval), bytes);

					nNext += CRCInterval;
				}

				// last chunk, any number of bytes less than or equal to CRCInterval
				bytes.Add(body.Data, nNext, body.Length - nNext);
				Checksum.AppendTo(Checksum.Calculate(body, nNext, - 1), bytes);
			}
		}

		public Bytes Encode()
		{
			Bytes b = new Bytes();
			Encode(b);
			return b;
		}

		/// <summary>
		/// Feeds every byte to a fresh decoder and returns its telegram only if the last byte
		/// completed one. Empty input, a failed checksum, or extra bytes after a complete telegram
		/// give null.
		/// </summary>
		public static Telegram CreateFromBytes(Bytes bytes)
		{
			TelegramDecoder i = new TelegramDecoder();
			TelegramDecoder.Status status = TelegramDecoder.Status.FailedHeader;
			foreach (byte ch in bytes) {
				status = i.AddByte(ch);
			}

			if (status != TelegramDecoder.Status.CompleteTelegram) return null;

			return i.Telegram;
		}

		/// <summary>
		/// Each access builds a new reader or writer without the shared Order argument.
		/// CreateReader returns null while no body exists.
		/// </summary>
		public OrderedBinaryReader Reader { get { return CreateReader(); } }
		public OrderedBinaryWriter Writer { get { return CreateWriter(100); } }

		public OrderedBinaryWriter CreateWriter(int capacity)
		{
			if (body == null) body = new Bytes();
			if (capacity > 0) body.Capacity = capacity;

			BytesWriter s = new BytesWriter(body);
			return new OrderedBinaryWriter(s);
		}

		public OrderedBinaryReader CreateReader()
		{
			if (body == null) return null;

			BytesReader s = new BytesReader(body);
			return new OrderedBinaryReader(s);
		}

		/// <summary>
		/// Example with CRCExtra 20 and CRCInterval 100: 20 or fewer bytes give 1, 120 gives
		/// (99/100)+1 = 1, 121 gives (100/100)+1 = 2, and 221 gives 3.
		/// </summary>
		public static int NmrCRC(int bodyLength)
		{
			if (bodyLength <= CRCExtra) return 1;

			bodyLength -= CRCExtra;
			return ((bodyLength - 1) / CRCInterval) + 1;
		}

		private Header header;
		private Bytes body;
	}
}
