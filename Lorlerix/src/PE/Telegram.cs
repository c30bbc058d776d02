/*
 * Frames telegrams for the socket link. Telegram holds a three-part address and an optional body;
 * Encode fills in the header's body length and CRC, serializes the header with ThriftUtil and
 * appends the body. TelegramDecoder takes bytes one at a time, looks for the header's leading
 * text, collects the header up to its seventh comma, then reads BodyLength body bytes and checks
 * their CRC before raising TelegramReceived. Bytes is the byte list used by both.
 */
using IXMETRA;
using Lorlerix.SocketComms;

namespace Lorlerix.PE {
	public class Telegram {
		private Bytes body;
		private TelegramHeader header = new TelegramHeader();

		public Telegram() {}
		public Telegram(sbyte one, sbyte two, sbyte three) {
			header.HeaderOne = one;
			header.HeaderTwo = two;
			header.HeaderThree = three;
		}
		public Telegram(sbyte one, sbyte two, sbyte three, Bytes _body) {
			header.HeaderOne = one;
			header.HeaderTwo = two;
			header.HeaderThree = three;
			body = _body.Clone();
		}

		public bool Matches() {
			return Matches(Control_Telegrams.MatchAny, Control_Telegrams.MatchAny, Control_Telegrams.MatchAny);
		}
		public bool Matches(sbyte one) {
			return Matches(one, Control_Telegrams.MatchAny, Control_Telegrams.MatchAny);
		}
		public bool Matches(sbyte one, sbyte two) {
			return Matches(one, two, Control_Telegrams.MatchAny);
		}

		/// <summary>
		/// A field matches when either side is MatchAny or the two are equal; for a header of (10,
		/// 0, 0), Matches(10) is true and Matches(10, 1) is false.
		/// </summary>
		public bool Matches(sbyte one, sbyte two, sbyte three) {
			if(header.HeaderOne != Control_Telegrams.MatchAny && one != Control_Telegrams.MatchAny && header.HeaderOne != one)
				return false;
			if(header.HeaderTwo != Control_Telegrams.MatchAny && two != Control_Telegrams.MatchAny && header.HeaderTwo != two)
				return false;
			if(header.HeaderThree != Control_Telegrams.MatchAny && three != Control_Telegrams.MatchAny && header.HeaderThree != three)
				return false;
			return true;
		}

		public int One { get { return header.HeaderOne; } }
		public int Two { get { return header.HeaderTwo; } }
		public int Three { get { return header.HeaderThree; } }

		public void SetHeader(TelegramHeader _header) {
			header.HeaderOne = _header.HeaderOne;
			header.HeaderTwo = _header.HeaderTwo;
			header.HeaderThree = _header.HeaderThree;
		}
		public void SetBody(byte[] bytes) {
			if(body == null)
				body = new Bytes();
			else
				body.Clear();
			body.AddRange(bytes);
		}

		public Bytes Body { get { return body;  } }

		public void Empty() {
			if(body != null)
				body.Clear();
		}
			
		public Bytes Encode() {
			var bytes = new Bytes();
			// With no body or an empty one, BodyLength and Crc are both 0 and only the header is
			// written.
			header.BodyLength = 0;
			if(Body != null)
				header.BodyLength = (short)Body.Count;
			
			header.Crc = 0;
			if(header.BodyLength > 0)
				header.Crc = (int)Crc32.Compute(body.Data, body.Count);
			
			bytes.AddRange(ThriftUtil.ToBytes(header));
			if(header.BodyLength > 0)
				bytes.AddRange(body);
			return bytes;
		}
	}

	public delegate void TelegramHandler(Telegram telegram);

	public class TelegramDecoder {
		public enum Status {
			Searching,
			InHeader,
			InBody,
			CompleteTelegram
		}

		/// <summary>
		/// The text expected at the start of an encoded header: the decimal values of FirstChar
		/// (0x40 = 64) and SecondChar (-87), each followed by a comma.
		/// </summary>
		private const string markerChars = "64,-87,";

		public event TelegramHandler TelegramReceived;

		private uint numCommas;

		private Status status;
		private Bytes header;
		private Bytes body;

		/// <summary>
		/// One Telegram is reused for every decode and passed to handlers as is, so its body is
		/// cleared or replaced when the next telegram starts; handlers must copy whatever they
		/// keep.
		/// </summary>
		private Telegram telegram;

		private TelegramHeader telegramHeader = new TelegramHeader();
        
		public TelegramDecoder() {
            numCommas = 0;
            status = Status.Searching;
			header = new Bytes();
			body = new Bytes();
			telegram = new Telegram();

			Reset();
		}

		public void Reset() {
			SuccessReset();
			telegram.Empty();
		}

		public Status AddByte(byte ch) {
			if(status == Status.CompleteTelegram) {
				status = Status.Searching;
			}
			switch(status) {
				case Status.Searching: {
						if(ch == markerChars[0]) {
							telegram.Empty();
							header.Add(ch);
							status = Status.InHeader;
						}		
					}
					break;

				case Status.InHeader: {
						// The first bytes are checked against the marker text; any mismatch drops
						// the partial header and the search starts again.
						if(header.Count < markerChars.Length) {
							if(ch != markerChars[header.Count]) {
								Reset();
								status = Status.Searching;
							} else {
								header.Add(ch);
								if(ch == ',')
                                    numCommas++;
							}
						} else {
							header.Add(ch);
							if(ch == ',')
								numCommas++;
							// The header has seven fields and the decoder treats each comma as the
							// end of one, so the seventh comma ends the header.
							if(numCommas == 7) {
								ThriftUtil.FromBytes(header.Data, ref telegramHeader);
								if(telegramHeader.BodyLength == 0) {
									telegram.SetHeader(telegramHeader);
									OnTelegramReceived();
									SuccessReset();
									status = Status.CompleteTelegram;
								} else {
									status = Status.InBody;
								}
							}
						}
					}
					break;

				case Status.InBody: {
						body.Add(ch);
						if(body.Count == telegramHeader.BodyLength) {
							var crc = (int)Crc32.Compute(body.Data, body.Count);
							// On a CRC mismatch the header and body are discarded and the search
							// restarts with the next byte.
							if(crc == telegramHeader.Crc) {
                                var data = new byte[body.Count];
                                System.Array.Copy(body.Data, data, body.Count);
								
								telegram.SetHeader(telegramHeader);
                                telegram.SetBody(data);

								OnTelegramReceived();
								SuccessReset();
								status = Status.CompleteTelegram;
							} else {
								Reset();
								status = Status.Searching;
							}
						}
					}
					break;
			}
			return status;
		}

		public Telegram Telegram { get { return telegram; } }

		protected void OnTelegramReceived() {
			OnTelegramReceived(telegram);
		}

		public void OnTelegramReceived(Telegram teleOut) {
			TelegramHandler handler = TelegramReceived;
			if(handler != null)
				handler(teleOut);
		}

		private void SuccessReset() {
			numCommas = 0;

			header.Clear();
			body.Clear();
		}
	}


	public class Bytes : System.Collections.Generic.List<byte>
	{
		public Bytes()
			: base()
		{ }

		public Bytes(Bytes other)
			: base()
		{
			InsertRange(0, other);
		}

		public Bytes(byte[] other)
			: base()
		{
			InsertRange(0, other);
		}

		public Bytes Clone()
		{
			return new Bytes(this);
		}

		/// <summary>
		/// ToArray builds a new array on each access, so callers get a copy.
		/// </summary>
		public byte[] Data {
			get { return ToArray(); }
		}
	}
}
