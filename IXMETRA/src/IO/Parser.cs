using System;
using System.Collections.Generic;

namespace IXMETRA.IO
{
	/// <summary>
	/// Handler for a message a parser has decoded.
	/// </summary>
	public delegate void ParserMessageHandler(object message);

	/// <summary>
	/// Base of the byte-stream parsers. A subclass feeds every input byte to one of AddGood, AddBad,
	/// AddUnknown, AddSearching or AddMessage; consecutive bytes of one kind are gathered into one
	/// ParserBlock, and Flush hands the gathered blocks to BlockOut (the scrolling view of a
	/// stream). SendMessage hands a decoded message to MessageOut.
	/// </summary>
	public abstract class Parser
	{
		/// <summary>
		/// What a run of bytes was found to be. Stored as one byte in a ParserBlock.
		/// </summary>
		public enum Mode : byte
		{
			Searching,
			Unknown,
			Good,
			Bad,
			Message,
			Text
		}

		/// <summary>
		/// Describes and creates one kind of parser.
		/// </summary>
		public abstract class Factory
		{
			private string name;
			private string description;

			protected Factory(string _name, string _description)
			{
				name = _name;
				description = _description;
			}

			public string Name { get { return name; } }
			public string Description { get { return description; } }

			/// <summary>
			/// The type of parser this factory creates.
			/// </summary>
			public new virtual Type GetType()
			{
				return typeof(Parser);
			}

			public abstract Parser CreateParser();

			public override string ToString()
			{
				return name;
			}
		}

		private bool searching;
		private Mode mode;
		private Bytes current;
		private List<ParserBlock> blocks;

		public event ParserBlockHandler BlockOut;
		public event ParserMessageHandler MessageOut;

		protected Parser()
		{
			searching = true;
			mode = Mode.Searching;
			current = new Bytes();
			blocks = new List<ParserBlock>();
		}

		/// <summary>
		/// Decodes a chunk of input bytes.
		/// </summary>
		public abstract void Parse(Bytes bytes);

		/// <summary>
		/// Clears the subclass's partly decoded message; called by Reset.
		/// </summary>
		protected virtual void Clear()
		{
		}

		/// <summary>
		/// Drops the message being read and goes back to searching for the start of the next.
		/// </summary>
		public void Reset()
		{
			searching = true;
			Clear();
		}

		/// <summary>
		/// True until a start byte has been seen (AddUnknown), and again after each Reset.
		/// </summary>
		public bool IsSearching()
		{
			return searching;
		}

		protected void AddSearching(byte _byte)
		{
			AddByte(Mode.Searching, _byte);
		}

		protected void AddUnknown(byte _byte)
		{
			searching = false;
			AddByte(Mode.Unknown, _byte);
		}

		protected void AddGood(byte _byte)
		{
			AddByte(Mode.Good, _byte);
		}

		protected void AddBad(byte _byte)
		{
			AddByte(Mode.Bad, _byte);
		}

		/// <summary>
		/// The byte that completes a message; the description follows it as a text block.
		/// </summary>
		protected void AddMessage(byte _byte, string desc)
		{
			AddByte(Mode.Message, _byte);
			if (!string.IsNullOrEmpty(desc))
			{
				EndBlock();
				blocks.Add(new ParserBlock(Mode.Text, desc));
			}
		}

		/// <summary>
		/// Hands a decoded message on to MessageOut.
		/// </summary>
		protected void SendMessage(object message)
		{
			ParserMessageHandler handler = MessageOut;
			if (handler != null) handler(message);
		}

		/// <summary>
		/// Sends the blocks gathered since the last Flush to BlockOut.
		/// </summary>
		protected void Flush()
		{
			EndBlock();
			List<ParserBlock> toSend = blocks;
			blocks = new List<ParserBlock>();
			ParserBlockHandler handler = BlockOut;
			if (handler == null) return;
			foreach (ParserBlock block in toSend) handler(block);
		}

		private void AddByte(Mode _mode, byte _byte)
		{
			if (_mode != mode) EndBlock();
			mode = _mode;
			current.Add(_byte);
		}

		private void EndBlock()
		{
			if (current.Length == 0) return;
			blocks.Add(new ParserBlock(mode, current));
			current = new Bytes();
		}
	}
}
