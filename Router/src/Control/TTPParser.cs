using System;
using System.Text;


namespace Router.Control
{
	/// <summary>
	/// Parser subclass that specialises in parsing text TTP messages.
	/// </summary>
	public class TTPParser : Parser
	{
		/// <summary>
		/// Build string builder.
		/// </summary>
		private StringBuilder builder;

		/// <summary>
		/// String buffer capacity.
		/// </summary>
		private int capacity;

		/// <summary>
		/// Latest TTP message.
		/// </summary>
		private TTPMessage message;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TTPParser() : base ()
		{
			builder = new StringBuilder();
			capacity = 300;
			builder.Capacity = capacity;
		}


		/// <summary>
		/// Decodes a set of bytes into individual message and raises NewMessage events when there are complete messages available 
		/// in the array.
		/// </summary>
		/// <param name="bytes"></param>
		public override void Parse (Bytes bytes)
		{
			// Builder state persists between calls, so a line split across two byte arrays is
			// joined before its LF arrives.
			int n = bytes.Length;
			for (int i = 0 ; i < n ; i++)
			{
				// byte to convert

				byte thisByte = bytes[i];

				if (IsSearching())
				{
					// Searching for start. Must be any text char.

					if (IsStartByte (thisByte))
					{
						// Write start character to buffer
						builder.Append ((char)thisByte);

						// add character to unknown buffer

						AddUnknown (thisByte);
					}
					else 
					{
						// Unknown to spin

						AddSearching (thisByte);
					}
				}
				else
					// Not searching for start
				{
					if (IsOKByte (thisByte))
					{
						// In the middle of reading text, and received a valid character as expected

						// Check for capacity-based bad message

						if (builder.Length >= MaxLen)
						{
							// too long - so bad message; reset

							AddBad (thisByte);
							// send bad message
							Reset();
						}
						else
							// Normal text to read.
						{
							builder.Append ((char)thisByte);
							AddUnknown (thisByte);
						}
					}
					else
						if (thisByte == 13)
						{
							// Found CarRet, so ignore.
							AddUnknown (thisByte);

						}
						else if (thisByte == 10)
						{
							// LF => End of text line. Validate and respond.

							if (ValidateText ())
							{
								// ValidateText has already decoded the line and raised NewMessage,
								// so handlers see Message before the line is added to the stream.
								string msgtype = GetMessageDesc();
								// Decode into message or reply
								GetMessage ();
								// Add message to stream
								AddMessage (thisByte, msgtype);
							}
							else
							{
								// text not valid
								// add invalid text to messages
								AddBad (thisByte);
							}

							// and reset
							Reset ();
						}
						else
						{
							// Invalid ending character
							AddBad (thisByte);
							Reset();
						}
				}
			}
			// Flush runs once per call, after all bytes are handled, not after each line.
			Flush();
		}


		/// <summary>
		/// Clears the builder.
		/// </summary>
		protected override void Clear ()
		{
			// Setting Length to zero empties the text but keeps the allocated capacity.
			builder.Length = 0;
		}

		#region Overridables

		/// <summary>
		/// Returns the message type. Override in subclasses.
		/// </summary>
		/// <returns></returns>
		public virtual string GetMessageDesc ()
		{
			return "Decoded Text";
		}

		/// <summary>
		/// Converts the built text to an object.
		/// </summary>
		/// <returns></returns>
		public virtual object GetMessage ()
		{
			// Default text-line decoder

			return Text;
		}

		/// <summary>
		/// Returns true if the parser should stop searching for a start sequence.
		/// </summary>
		/// <param name="_byte"></param>
		/// <returns></returns>
		public virtual bool IsStartByte (byte _byte)
		{
			return IsText (_byte);
		}

		/// <summary>
		/// Returns true if the specified character is an OK data character.
		/// </summary>
		/// <param name="_byte"></param>
		/// <returns></returns>
		public virtual bool IsOKByte (byte _byte)
		{
			return IsText (_byte);
		}

		/// <summary>
		/// Applies extra validation to buffer text.
		/// </summary>
		/// <returns></returns>
		public virtual bool ValidateText ()
		{
			// default implementation returns true

			message = TTPMessage.Decode (builder.ToString());
			OnNewMessage();
			return true;
		}
		#endregion

		#region Utility

		/// <summary>
		/// Returns true if the char is a normal text char or space.
		/// </summary>
		/// <param name="_byte"></param>
		/// <returns></returns>
		public static bool IsText (byte _byte)
		{
			// Only printable ASCII from space (32) to tilde (126) counts, so tab, CR, LF and all
			// bytes above 126 are excluded.
			return (_byte >= 32 && _byte <= 126);
		}
		#endregion

		#region Properties

		/// <summary>
		/// The maximum allowed message length.
		/// </summary>
		public int MaxLen
		{
			get { return capacity; }
		}


		/// <summary>
		/// The current text string built.
		/// </summary>
		public string Text
		{
			get { return builder.ToString(); }
		}

		/// <summary>
		/// Latest TTP message.
		/// </summary>
		public TTPMessage Message
		{
			get { return message; }
		}
		#endregion

		#region Events

		/// <summary>
		/// Raised when a new messages is ready for retrieval.
		/// </summary>
		public event EventHandler NewMessage;

		/// <summary>
		/// Raises the NewMessage event.
		/// </summary>
		protected void OnNewMessage ()
		{
			EventHandler handler = NewMessage;
			if (handler != null)
			{
				handler (this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
