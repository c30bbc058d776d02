using System;
using IXMETRA.IO;

namespace Lorlerix.Device.SeptentrioLBR1
{
	internal class Decoder
	{
		private bool aboutToGetBeamTable;
		private bool gettingBeamTable;
		private int  terminatorCount;
		private Mode mode;
		private Bytes  messageData;
		private Message message;

		public enum Status
		{
			Searching,		// 0
			Reading,		// 1
			Corrupt,		// 2
			NewMessage,		// 3
			XMLMessage,		// 4
			MessageStart,	// 5
		}

		/// <summary>
		/// The fourth character can be any digit, so "SER0&gt;" through "SER9&gt;" all end a reply.
		/// </summary>
		static char[]  Terminator;
		static Decoder()
		{
			Terminator = new char[] { 'S', 'E', 'R', '1', '>' };
		}

		public Decoder()
		{
			messageData = new Bytes();
			messageData.Capacity = 300;
			message = new Message();
			Reset();
		}

		public void Reset()
		{
			message.Reset();
			Clear();
		}

		/// <summary>
		/// Clears the internal buffer
		/// </summary>
		public void Clear()
		{
			messageData.Empty();
			terminatorCount = 0;
			mode = Mode.Normal;
		}

		/// <summary>
		/// For XML the buffer is kept, so that more lines can build up until the terminator
		/// completes the document.
		/// </summary>
		private Status NewMessage()
		{
			message.SetFromDecoder(messageData);
			if (message.IsXML)
			{
				return Status.XMLMessage;	// don't clear here
			}

			Clear();	 // clear here so that the timestamp is as early as possible
			
			if (message.IsMessageStart)
			    return Status.MessageStart;
			
			if (!message.IsValid)
				return Status.Corrupt;

			return Status.NewMessage;
		}

		private Status NewXMLMessage()
		{
			message.SetFromXML(messageData.DirectString());
			Clear();
			if (!message.IsValid)
				return Status.Corrupt;

			return Status.NewMessage;
		}

		/// <summary>
		/// Add a byte into the decoder.
		/// </summary>
		public Status AddByte(byte b)
		{
			messageData.Add(b);
			char c = (char)b;

			bool isTerminator;
			if (terminatorCount == 3)
				isTerminator = c >= '0' && c <= '9';
			else
				isTerminator = c == Terminator[terminatorCount];

			if (isTerminator)
			{
				int totalTermChars = Terminator.Length;
				if (++terminatorCount == totalTermChars)
				{
					switch (mode)
					{
						case Mode.XML:
							messageData.ShortenBy(totalTermChars);
							return NewXMLMessage();
						case Mode.Normal:
							// Beam-table lines have no count, so the whole table is buffered until
							// the "SER" terminator and decoded as one message.
							if (gettingBeamTable)
							{
								// Remove the termination characters
								// Note that we have already decoded the \r\n 
								messageData.ShortenBy(totalTermChars);
								gettingBeamTable = false;
								return NewMessage();
							}
							break;
					}
					// Outside XML and beam-table mode the terminator ends the reply; whatever is
					// buffered is discarded and the component is told with Searching.
					Clear(); // clear if end of line is reached
					return Status.Searching;
				}
				// else keep reading..
				return Status.Reading;
			}

			terminatorCount = 0; // reset... No longer within a terminator

			// Every CRLF-ended line in normal mode is decoded at once, unless a beam table is
			// being read.
			if (mode == Mode.Normal
				&& !gettingBeamTable
				&& messageData.Length > 2
				&& c == '\n' && messageData[messageData.Length - 2] == '\r')
			{
				// The LBAND beams RX data stream doesn't specify the number of items it will send
				// therefore we must intercept the beam table before accepting the next terminator sequence
				// "lbandBeams" typically precedes the beam table

				// look for any terminator \r\n
				// Look for text that contains "lstlbandbeams" (enable receipt of beam table info) (case-insensitive)
				// Once found subsequent terminator should arrive as "SER1" instead
				string lastLine = messageData.DirectString().ToLower();
				// The echoed list command arms table capture; the next line containing
				// "lbandbeams" begins the table.
				if (lastLine.Contains("lstlbandbeams"))
				{
					aboutToGetBeamTable = true;
					Clear();
				}
				else if (lastLine.Contains("lbandbeams") && aboutToGetBeamTable)
				{
					aboutToGetBeamTable = false;
					gettingBeamTable = true;
				}
				else
				{
					Status status = NewMessage();
					if (status == Status.XMLMessage)
						mode = Mode.XML;
					else
						return status;
				}
			}

			return Status.Reading;
		}

		/// <summary>
		/// Generates a message object from the decoded byte stream.
		/// </summary>
		/// <returns>a message object that matches the decoded byte stream</returns>
		public Message GetMessage()
		{
			return message;
		}

		private enum Mode
		{
			Normal,
			XML,
		}
	}
}
