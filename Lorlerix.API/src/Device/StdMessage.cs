/*
 * Holds a device message made of a description, a timestamp and a byte buffer of content. Content
 * is built from raw bytes, big-endian shorts or ints, or text. Encode, WriteTo and ReadFrom use
 * one fixed layout: the description as Bytes, then the timestamp as an 8-byte UTC file time, then
 * the content. Clone goes through the copy constructor, so the clone gets its own cloned content
 * buffer.
 */
using System;
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
	/// <summary>
	/// Description of StdMessage.
	/// </summary>
	public class StdMessage : IMessage, IRegularClass<IMessage>, ICloneable, IFlattenable
	{
		private string description;
		private Bytes content;
		private DateTime timeStamp;
		
		/// <summary>
		/// A communication device message, useful to server
		/// </summary>
		public StdMessage() {
			timeStamp = IXMETRA.Timer.Now;
			content = new Bytes();
		}
		
		public StdMessage(string description) : this()
		{
			this.description = description;
		}
		
		public StdMessage(string description, Bytes message) : this(description)
		{
			// The caller's Bytes object becomes this message's content as is, so later changes
			// through either reference show in both.
			this.content = message;
		}
		
		public StdMessage(string description, byte[] message) : this(description)
		{
			this.content.Add(message);
		}
		
		/// <summary>
		/// Clones the content so that the new message and the source do not share one buffer.
		/// </summary>
		public StdMessage(IMessage copyFrom)
		{
			timeStamp = copyFrom.TimeStamp;
			description = copyFrom.Description;
			content = copyFrom.Content.Clone();
		}
		
		/// <summary>
		/// Does not chain to the parameterless constructor, so the timestamp comes only from the
		/// argument and the content may be null if null is passed.
		/// </summary>
		public StdMessage(string desc, Bytes _content, DateTime stamp)
		{
			timeStamp = stamp;
			description = desc;
			content = _content;
		}
		
		#region IMessage Members
		
		public IMessage CreateDefault() {
			return new StdMessage();
		}
		
		public IMessage Clone() {
			return new StdMessage(this);
		}
		
		object ICloneable.Clone() {
			return Clone();
		}

		public void SetToDefault() {
			description = String.Empty;
			timeStamp = IXMETRA.Timer.Now;
			// Empties the existing buffer rather than replacing it, so anyone holding Content sees
			// it cleared.
			content.Empty();
		}

		public void Copy(IMessage message) {
			description = message.Description;
			timeStamp = message.TimeStamp;
			content.Copy(message.Content);
		}

		/// <summary>
		/// for integral
		/// </summary>
		public void AddBytes(params byte[] bytes)
		{
			content.Add(bytes);
		}

		public void AddShorts(params short[] shorts)
		{
			// Each short becomes two bytes, high byte first. For example, 0x1234 appends 0x12 and
			// then 0x34.
			byte[] bytes = new byte[ 2 * shorts.Length ];
			for (int ix=0; ix<shorts.Length; ix++) {
				short curr = shorts[ix];
				int byteIndex = ix << 1; // * 2
				bytes[byteIndex] = (byte)((curr & 0xFF00) >> 8);
				bytes[byteIndex + 1] = (byte)(curr & 0x00FF);
			}
			AddBytes(bytes);
		}

		public void AddInts(params int[] ints)
		{
			byte[] bytes = new byte[ 4 * ints.Length ];
			for (int ix=0; ix<ints.Length; ix++) {
				int curr = ints[ix];
				int byteIndex = ix << 2; // * 4
				// The mask is a long literal, so the top byte is taken from the sign-extended
				// value. For example, 0x01020304 appends 01 02 03 04.
				bytes[byteIndex] = (byte)((curr & 0xFF000000L) >> 24);
				bytes[byteIndex + 1] = (byte)((curr & 0x00FF0000) >> 16);
				bytes[byteIndex + 2] = (byte)((curr & 0x0000FF00) >> 8);
				bytes[byteIndex + 3] = (byte)(curr & 0x000000FF);
			}
			AddBytes(bytes);
		}

		public void Add(Bytes bytes)
		{
			content.Add(bytes);
		}
		
		#region IMessage interface
		public void Add(string text)
		{
			content.Add(text);
		}
		
		public string Description {
			get { return description; }
		}
		
		public Bytes Content {
			get { return content; }
		}
		
		public DateTime TimeStamp {
			get { return timeStamp; }
		}

		#endregion

		#region Component interface & FIC container - include timestamp
		
		/// <summary>
		/// Size of the description, the 8 byte timestamp and the content
		/// </summary>
		public int BytesRequired {
			// The 8 bytes are the Int64 timestamp that WriteTo writes. Encode uses this total as
			// the buffer capacity.
			get { return Bytes.BytesRequiredForString(description) + 8 + content.BytesRequired; }
		}

		public bool Decode(Bytes bytes) {
			System.IO.Stream stream = new BytesReader( bytes );
			OrderedBinaryReader reader = new OrderedBinaryReader( stream, ByteOrder.PC );
			return ReadFrom(reader);
		}

		public Bytes Encode() {
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;
			
			// create buffer
			System.IO.Stream content = new BytesWriter( bytes );
			OrderedBinaryWriter writer = new OrderedBinaryWriter( content, ByteOrder.PC );
			WriteTo(writer);
			return bytes;
		}
		
		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			// sequential
			try {
				Bytes temp = new Bytes();
				if (!temp.ReadFrom(reader))
					return false;

				description = temp.DirectString();
				// The fields are read in the same order that the static WriteTo writes them.
				timeStamp = DateTime.FromFileTimeUtc( reader.ReadInt64() );
				
				if (!content.ReadFrom(reader))
					return false;
			}
			catch (Exception)
			{
				// Any exception turns into a false result, the same as a section that fails to
				// read.
				return false;
			}
			return true;
		}
		
		public void WriteTo(System.IO.BinaryWriter writer)
		{
			WriteTo( writer, this );
		}
		
		/// <summary>
		/// Static, so that any IMessage can be written in this layout, not only a StdMessage.
		/// </summary>
		public static void WriteTo(System.IO.BinaryWriter writer, IMessage message)
		{
			new Bytes( message.Description ).WriteTo(writer);
			writer.Write( message.TimeStamp.ToFileTimeUtc() );
			message.Content.WriteTo(writer);
		}
		#endregion

		public override string ToString()
		{
			return "MSG " + description;
		}
		#endregion
	}
}
