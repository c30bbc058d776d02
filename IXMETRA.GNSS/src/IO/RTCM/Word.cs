namespace IXMETRA.IO.RTCM
{
	// Word...
	public class Word
	{
		// declarations...
		public static uint[] Mask = new uint[]
		{
		  0x00000000,
		  0x00000001, 0x00000003, 0x00000007, 0x0000000f,
		  0x0000001f, 0x0000003f, 0x0000007f, 0x000000ff,
		  0x000001ff, 0x000003ff, 0x000007ff, 0x00000fff,
		  0x00001fff, 0x00003fff, 0x00007fff, 0x0000ffff,
		  0x0001ffff, 0x0003ffff, 0x0007ffff, 0x000fffff,
		  0x001fffff, 0x003fffff, 0x007fffff, 0x00ffffff,
		  0x01ffffff, 0x03ffffff, 0x07ffffff, 0x0fffffff,
		  0x1fffffff, 0x3fffffff, 0x7fffffff, 0xffffffff
		};

		/// <summary>
		/// Each mask selects the data bits that feed one of the six parity bits.
		/// </summary>
		public static uint[] ParityMask = new uint[]
		{
		  0x004B3E37, 0x00967C6E, 0x002CF8DD, 0x0059F1BA, 0x00B3E375, 0x00E457B4
		};

		// variables...
		uint word;

		// constructors
		public Word()
		{ word = 0; }
		public Word(uint _word)
		{ word = _word; }
		public Word(Word word)
		{ Copy(word); }
		public void Copy(Word toCopy)
		{ word = toCopy.word; }

		// access
		public uint Value()
		{ return word; }
		/// <summary>
		/// Sign-extends a field of width bits, taken as two's complement. Width must be at least 1.
		/// </summary>
		public int GetSInt(int start, int width) 
		{
			uint val = GetUInt(start, width);

			// if msb is not set...
			uint msb = Mask[width] - Mask[width-1];
			if ((val & msb) != msb)
				return (int) val;
			// otherwise...			
			return (int)(val | ~Mask[width]);
		}

		public uint GetUInt(int start, int width)
		{
			// Bits are numbered from 1 at the most significant of the 24 data bits. For start 1
			// and width 8, the shift is 16.
			int shift = ((start + width - 1) - 24) * -1;
			uint mask = Mask[width];
			return (word >> shift) & mask;
		}

		public void SetSInt(int value, int start, int width) { SetUInt((uint) value, start, width); }
		public void SetUInt(int value, int start, int width) { SetUInt((uint) value, start, width); }
		public void SetUInt(uint value, int start, int width)
		{
			int shift = ((start + width - 1) - 24) * -1;
			uint mask = Mask[width];
			uint val = value & mask;
			// Only ORs bits in; any bits already set in the field stay set, so fields must start
			// from zero.
			word = word | (val << shift);
		}

		// manipulations
		/// <summary>
		/// Compute the Parity bits and insert them into the Word.
		/// </summary>
		/// <param name="was29">(io) Previous Word bit 29 value</param>
		/// <param name="was30">(io) Previous Word bit 30 value</param>
		/// <returns>Word with Parity bits inserted</returns>
		public uint Encode(ref bool was29, ref bool was30) 
		{
			//  Compute the Parity bits and insert them into the Word
			//  Read RTCM 104 V2.3 paragraph 5 on page 17-20 for details
			//
			//  Notes:
			//      *   These algorithms come from the RTCM documentation.
			//      *   Be very careful when computing the parity bits when the
			//          data bits are specified as individual bytes - when shifting
			//          to a higher byte, the low bit becomes the one that must be
			//          copied. It is better to compute the parity bits using a
			//          single UINT32 variable.

			// Invert the source bits if needed
			uint newWord = 0;

			// set all the data bits
			for (int i = 0; i < 24; i++) 
			{
				// Reverses the bit order of the 24 data bits before computing parity.
				uint data = (uint) (1 << i);
				if ((word & data) == data) 
				{
					uint val = (uint) (1 << (24 - i - 1));
					newWord = newWord | val;
				}
			}

			// set all the parity bits
			for (int i = 0; i < 6; i++) 
			{
				bool parity = false;
				uint mask = ParityMask[i];

				// compute odd parity
				for (int j=0; j<24; j++) 
				{
					uint bit = (uint) (1 << j);
					if ((bit & mask) == bit) 
					{
						// if the data bit is set, toggle the parity bit
						bool isSet = ((bit & newWord) == bit);
						if (isSet && !parity)
							parity = true;
						else if (isSet && parity)
							parity = false;
						// else do nothing
					}
				}

				// if parity bit is set, set it
				if (parity) 
				{
					uint par = (uint) (1 << (24 + i));
					newWord = newWord | par;
				}
			}

			// invert, if needed
			if (was29) 
				newWord = newWord ^ 0x25000000;
			if (was30)
				newWord = newWord ^ 0x1AFFFFFF;

			// update past bits
			was29 = ((newWord & 0x10000000) == 0x10000000);
			was30 = ((newWord & 0x20000000) == 0x20000000);
		
			return newWord;
		}
	}
}
