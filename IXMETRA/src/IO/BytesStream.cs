using System;

namespace IXMETRA.IO {

	/// <summary>
	/// Bytes stream
	/// </summary>
	public class BytesStream: System.IO.Stream
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="bytes">Byte array to stream, from</param>
		/// <param name="toRead"><c>true</c> to indicate a read only stream</param>
		public BytesStream(Bytes bytes, bool toRead)
		{
			TheBytes = bytes;
			IsReader = toRead;
			// A writer starts at the end, so writes append to existing bytes; a reader starts at
			// 0.
			position = toRead ? 0 : TheBytes.Length;
		}
		#endregion

		#region Data
		/// <summary>
		/// Byte array to stream, from
		/// </summary>
		public Bytes TheBytes;

		/// <summary>
		/// Flag to indicate to read mode
		/// </summary>
		protected bool IsReader;

		/// <summary>
		/// Current position in stream
		/// </summary>
		private int position;
		#endregion

		#region Stream extensions

		public override bool CanRead
		{
			get { return IsReader; }
		}
		public override bool CanWrite
		{
			get { return !IsReader; }
		}
		public override bool CanSeek
		{
			get { return true; }
		}
		public override bool CanTimeout
		{
			get { return false; }
		}
		public override long Length
		{
			get { return TheBytes.Length; }
		}
        public override long Position
        {
            get { return this.position; }
            set { this.Seek(value, System.IO.SeekOrigin.Begin); }
        }

        public override void Flush()
		{
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// Near the end of the data, fewer than count bytes are returned, and 0 at the end, as
			// Stream.Read requires.
			int remain = TheBytes.Length - position;
			int act = remain < count ? remain : count;
			byte[] rd = TheBytes.Data;
			for (int i = 0; i < act; i++)
				buffer[offset + i] = rd[position + i];
			position += act;
			return act;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			int fpos = position + count;
			// Length is raised before the copy so that a write may run past the old end.
			if (fpos > TheBytes.Length)
				TheBytes.Length = fpos;
			byte[] wr = TheBytes.Data;
			for (int i = 0; i < count; i++)
				wr[position + i] = buffer[offset + i];
			position += count;
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			switch (origin)
			{
				case System.IO.SeekOrigin.Begin:
					position = (int)offset;
					break;
				case System.IO.SeekOrigin.End:
					position = TheBytes.Length + (int)offset;
					break;
				default:
					position += (int)offset;
					break;
			}
			// Position is clamped to [0, Length], so a seek cannot leave a gap beyond the data.
			if (position < 0)
				position = 0;
			else if (position > TheBytes.Length)
				position = TheBytes.Length;
			return position;
		}

		public override void SetLength(long value)
		{
			TheBytes.Length = (int)value;
		}

		#endregion

		/// <summary>
		/// Returns number of bytes required to store string
		/// </summary>
		/// <param name="str">String to store</param>
		/// <returns>Number of bytes</returns>
		public static int StringBytesRequired(string str)
		{
			// Counts the 2-byte length prefix plus one byte per char: "abc" needs 5.
			return 2 + str.Length;
		}
	}

	/// <summary>
	/// BytesReader
	/// </summary>
	public class BytesReader: BytesStream
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="bytes">Byte array to read</param>
		public BytesReader(Bytes bytes) : base(bytes, true)
		{
		}
		#endregion

		/// <summary>
		/// Writes to a reader are discarded without error.
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
		}
	}

	/// <summary>
	/// BytesWriter
	/// </summary>
	public class BytesWriter: BytesStream
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="bytes">Byte array to write</param>
		public BytesWriter(Bytes bytes) : base(bytes, false)
		{
		}
		#endregion
		
		/// <summary>
		/// A writer always reports end of stream when read.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			return 0;
		}
	}

}
