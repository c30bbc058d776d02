namespace IXMETRA.IO.RTCM
{
	// Decoder...
	/// <summary>
	/// Frames an RTCM 2 byte stream into Messages: each byte 01xxxxxx carries six bits (first bit
	/// in the least significant place), 30-bit words carry 24 data and 6 parity bits (see
	/// Word.Encode), and a message starts with the preamble 102 in word 1, has its length in word 2,
	/// and then that many data words.
	/// </summary>
	public class Decoder
	{
		public enum State { Searching, Reading, Fail, NewMessage }

		// variables...
		uint history;       // last 32 bits received, newest in bit 31
		int bitsHeld;       // bits received since the last reset (saturates at 32)
		bool inMessage;     // true once a preamble with good parity has been found
		int bitsInWord;     // bits of the current word received so far
		int wordIndex;      // words of the current message received (preamble is 1)
		Header header;
		Message message;
		Message complete;

		// constructors
		public Decoder()
		{ Reset(); }

		public void Reset()
		{
			history = 0;
			bitsHeld = 0;
			complete = null;
			StartSearch();
		}

		private void StartSearch()
		{
			inMessage = false;
			bitsInWord = 0;
			wordIndex = 0;
			header = new Header();
			message = null;
		}

		/// <summary>
		/// The last message completed (the one AddByte reported as NewMessage).
		/// </summary>
		public Message GetMessage()
		{ return complete; }

		public State AddByte(byte c)
		{
			// Only bytes 01xxxxxx carry RTCM data; others (CR, LF, noise) are skipped between
			// messages and break a message being read.
			if ((c & 0xC0) != 0x40)
			{
				if (!inMessage) return State.Searching;
				StartSearch();
				return State.Fail;
			}

			State result = inMessage ? State.Reading : State.Searching;
			for (int i = 0; i < 6; i++)
			{
				uint bit = (uint) ((c >> i) & 1);
				State state = AddBit(bit);
				if (state == State.NewMessage) result = State.NewMessage;
				else if (state == State.Fail && result != State.NewMessage) result = State.Fail;
				else if (state == State.Reading && result == State.Searching) result = State.Reading;
			}
			return result;
		}

		private State AddBit(uint bit)
		{
			history = (history >> 1) | (bit << 31);
			if (bitsHeld < 32) bitsHeld++;

			if (!inMessage)
			{
				// The preamble word's parity needs the two bits before it (D29*, D30*). A sender
				// that starts each message afresh (Message.Encode without was29/was30) takes them
				// as zero, so each pair is tried when the bits received do not fit.
				if (bitsHeld < 30) return State.Searching;
				if (!FindPreamble(history & 0x1, history & 0x2)) return State.Searching;
				inMessage = true;
				wordIndex = 1;
				bitsInWord = 0;
				return State.Reading;
			}

			bitsInWord++;
			if (bitsInWord < 30) return State.Reading;
			bitsInWord = 0;

			uint value;
			if (!CheckWord((history & 0x1) != 0, (history & 0x2) != 0, out value))
			{
				StartSearch();
				return State.Fail;
			}
			wordIndex++;
			if (wordIndex == 2)
			{
				Word h = new Word(value);
				header.zCount = 0.6 * h.GetUInt(1, 13);
				header.sequence = (int) h.GetUInt(14, 3);
				header.length = (int) h.GetUInt(17, 5);
				header.health = (int) h.GetUInt(22, 3);
				message = new Message();
				message.Header = header;
			}
			else
			{
				message.SetWord(wordIndex - 2, value);
			}
			if (wordIndex - 2 < header.length) return State.Reading;

			complete = message;
			StartSearch();
			return State.NewMessage;
		}

		/// <summary>
		/// True when the last 30 bits are a preamble word (102) with good parity, for the previous
		/// bits received or else any other pair; the header is then started from it.
		/// </summary>
		private bool FindPreamble(uint bit29, uint bit30)
		{
			for (int i = -1; i < 4; i++)
			{
				bool was29 = (i < 0) ? bit29 != 0 : (i & 1) != 0;
				bool was30 = (i < 0) ? bit30 != 0 : (i & 2) != 0;
				uint data;
				if (!CheckWord(was29, was30, out data)) continue;
				Word w = new Word(data);
				if (w.GetUInt(1, 8) != 102) continue;
				header = new Header();
				header.ident = (int) w.GetUInt(9, 6);
				header.stationID = (int) w.GetUInt(15, 10);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks the parity of the last 30 bits held, given the two bits sent before them, and
		/// returns their 24 data bits, the first received as the most significant (the layout of
		/// Word).
		/// </summary>
		private bool CheckWord(bool was29, bool was30, out uint data)
		{
			uint raw = history >> 2;                        // d1 in bit 0 ... D30 in bit 29

			uint source = raw & 0x00FFFFFF;
			if (was30) source ^= 0x00FFFFFF;                // data is sent inverted after D30*=1

			uint parity = 0;
			for (int i = 0; i < 6; i++)
			{
				uint bits = source & Word.ParityMask[i];
				bool odd = false;
				while (bits != 0) { odd = !odd; bits &= bits - 1; }
				if (odd) parity |= (uint) (1 << i);
			}
			if (was29) parity ^= 0x25;
			if (was30) parity ^= 0x1A;

			data = 0;
			if (parity != ((raw >> 24) & 0x3F)) return false;

			for (int i = 0; i < 24; i++)
			{
				if ((source & (1u << i)) != 0) data |= 1u << (23 - i);
			}
			return true;
		}
	}
}
