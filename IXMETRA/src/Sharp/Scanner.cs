/*
 * Walks a cursor through a string, recognising numbers, fixed words and separator characters. Scan
 * and Skip methods advance only past what they accept, and Test methods only look. Mark, Revert
 * and Continue keep a stack of saved positions, so a parse can be tried and rewound. Whitespace or
 * a sign consumed before a failed number is not restored, so backtracking needs a Mark beforehand.
 */
using System;
using System.Collections.Generic;

namespace IXMETRA.Sharp
{
	public class Scanner
	{

		public Scanner(string _text)
		{
			text = _text;
			index = 0;
			level = 0;
			topLevel = 0;
			mark = new List<int>();
		}

		public Scanner(string _text, int _index)
		{
			text = _text;
			index = _index;
			level = 0;
			topLevel = 0;
			mark = new List<int>();
		}

		public void Mark()
		{
			// When level comes within one of topLevel, topLevel grows by TOP_INCREMENT and the
			// list is lengthened so the indexed store below stays in range. The first call makes
			// topLevel 5.
			if (level >= topLevel - 1)
			{
				int nTop = level + TOP_INCREMENT;
				int[] save = new int[nTop];
				int n;
				for (n = 0; n < level; n++)
				{
					save[n] = mark[n];
				}

				topLevel = nTop;
				for (n = 0; n < save.Length; n++)
				{
					mark.Add(save[n]);
				}
			}

			mark[level++] = index;
		}

		/// <summary>
		/// Pops the newest mark and moves back to it, whereas Continue pops without moving and
		/// keeps the progress. With no marks, both do nothing.
		/// </summary>
		public void Revert()
		{
			if (level < 1) return;

			index = mark[--level];
		}

		public void Continue()
		{
			if (level > 0) level--;
		}

		public int Offset { get { return index; } }

		/**
		* true when the end of the text is reached
		*/
		public bool IsDone { get { return (index >= text.Length); } }

		/**
		* scan an float
		*/
		public bool ScanReal(out double r)
		{
			return ScanReal(out r, -1);
		}

		public bool ScanReal(out double r, int lead)
		{
			double res = 0.0;
			r = 0.0;

			SkipWS();
			bool isNeg = (SkipOneOfChar("+-") == 1);
			if (!ScanRealDigits(out res, lead)) return false;

			if (isNeg) res *= -1.0;
			r = res;

			return true;
		}

		/**
		* scan an integer
		*/
		public bool ScanInt(out Int32 z)
		{
			Int32 val = 0;
			z = 0;

			SkipWS();
			bool isNeg = (SkipOneOfChar("+-") == 1);
			if (!ScanDigits(out val)) return false;

			// An ordinal suffix is optional and consumed when present, so "21st" and "21" both
			// give 21. The sign is applied afterwards, so SkipNth sees the magnitude.
			SkipNth(val);

			if (isNeg) val = -val;
			z = val;

			return true;
		}

		/**
		* scan the digits of an integer
		*/
		public bool ScanDigits(out Int32 z)
		{
			Int32 nDigit = 0;
			Int32 iVal = 0;
			z = 0;

			for (Int32 digit = SkipDigit(); digit >= 0; digit = SkipDigit())
			{
				nDigit++;
				iVal = (iVal * 10) + digit;
			}

			if (nDigit == 0) return false;

			z = iVal;
			return true;
		}

		/**
		* scan an explicit sized integer
		*/
		public bool ScanNDigits(Int32 nDigit, out Int32 z)
		{
			z = 0;

			if (nDigit < 1) return false;
			// All nDigit characters are checked before the cursor moves, so a failure leaves the
			// position unchanged.
			if (index + nDigit > text.Length) return false;

			Int32 iVal = 0;
			for (Int32 idx = 0; idx < nDigit; idx++)
			{
				char ch = text[index + idx];
				if (!Char.IsDigit(ch)) return false;

				Int32 digit = ch - CharZeroDigit;
				iVal = (iVal * 10) + digit;
			}

			index += nDigit;
			z = iVal;
			return true;
		}

		public bool ScanRealDigits(out double r)
		{
			return ScanRealDigits(out r, -1);
		}

		public bool ScanRealDigits(out double r, int lead)
		{
			Int32 nDigits = 0;
			Int32 digit = 0;
			double rVal = 0;
			r = 0;

			// A negative lead reads any number of integer digits, while lead 0 or more reads
			// exactly that many. Lead 2 on "12345" gives 12 and stops at "3".
			if (lead >= 0)
			{
				Int32 lVal = 0;
				if (lead > 0)
				{
					// an explicitly sized integer
					if (!ScanNDigits(lead, out lVal)) return false;
				}
				rVal = lVal;
				nDigits = lead;
			}
			else
			{
				digit = SkipDigit();
				for (; digit >= 0; digit = SkipDigit())
				{
					nDigits++;
					rVal = (rVal * 10.0) + digit;
				}
			}

			// Fraction digits go into the same accumulator and are scaled back at the end, so
			// "3.25" builds 325 with divisor 100. A lone "." counts no digits and fails, but the
			// dot stays skipped.
			if (SkipFixedChar('.'))
			{
				double i = 1.0;
				digit = SkipDigit();
				for (; digit >= 0; digit = SkipDigit())
				{
					nDigits++;
					rVal = (rVal * 10.0) + digit;
					i *= 10.0;
				}

				rVal /= i;
			}

			if (nDigits == 0) return false;
			r = rVal;
			return true;
		}

		public Int32 SkipWS()
		{
			Int32 nSkip = 0;

			while (!IsDone && Char.IsWhiteSpace(text[index]))
			{
				index++;
				nSkip++;
			}

			return nSkip;
		}

		public bool SkipSeparatorChar(bool allowJustWS, string _fixed)
		{
			return SkipSeparatorChar(allowJustWS, _fixed, true);
		}

		public bool SkipSeparatorChar(bool allowJustWS, string _fixed, bool withCase)
		{
			char i = ' ';
			return SkipSeparatorChar(ref i, allowJustWS, _fixed, withCase);
		}

		public bool SkipSeparatorChar(char separator, bool allowJustWS, string _fixed)
		{
			return SkipSeparatorChar(ref separator, allowJustWS, _fixed, true);
		}

		/// <summary>
		/// Whitespace is skipped first. If no listed character follows, success needs allowJustWS
		/// and at least one whitespace character, which is reported as ' '. With "," as the list, "
		/// , x" gives ',' and " x" gives ' ' when allowed.
		/// </summary>
		public bool SkipSeparatorChar(ref char separator, bool allowJustWS, string _fixed, bool withCase)
		{
			Int32 nWS = SkipWS();
			Int32 idSep = SkipOneOfChar(_fixed, withCase);
			if (idSep < 0)
			{
				if (!allowJustWS || nWS == 0) return false;

				separator = ' ';
				return true;
			}

			separator = _fixed[idSep];
			return true;
		}

		/**
		* skip a specific char
		*/
		public bool SkipFixedChar(char ch)
		{
			return SkipFixedChar(ch, true);
		}

		public bool SkipFixedChar(char ch, bool withCase)
		{
			if (IsDone) return false;

			if (withCase)
			{
				if (ch != text[index]) return false;
			}
			else
			{
				String upper = Char.ToUpper(ch).ToString();
				if (upper != Char.ToUpper(text[index]).ToString()) return false;
			}

			index++;
			return true;
		}

		public bool SkipFixed(string _fixed)
		{
			return SkipFixed(_fixed, true);
		}

		public bool SkipFixed(string _fixed, bool withCase)
		{
			if (!TestFixed(_fixed, withCase)) return false;
			index += _fixed.Length;
			return true;
		}

		/**
		* given a list of allowable chars, skip one
		*
		* return -1 if the skipped char does not match one
		* in the list
		*/
		public Int32 SkipOneOfChar(string list)
		{
			return SkipOneOfChar(list, true);
		}

		/// <summary>
		/// Returns the matched character's position in list, for example 1 for '-' in "+-". When
		/// case is ignored and the first lookup fails, the opposite case of the text character is
		/// tried.
		/// </summary>
		public Int32 SkipOneOfChar(string list, bool withCase)
		{
			if (IsDone) return -1;

			char ch = text[index];
			Int32 idx = list.IndexOf(ch);
			if (idx < 0)
			{
				// it's not in the list
				if (!withCase)
				{
					// try inverse case
					char lower = Char.ToLower(ch);
					char upper = Char.ToUpper(ch);
					if (lower != upper)
					{
						ch = (ch == lower) ? upper : lower;
						idx = list.IndexOf(ch);
					}
				}

				if (idx < 0) return -1;
			}

			index++;
			return idx;
		}

		/**
		* skip a numeric digit
		*
		* return -1 if the skipped char is not a digit
		*/
		public Int32 SkipDigit()
		{
			Int32 nInt;

			if (IsDone) return -1;

			char ch = text[index];
			if (!Char.IsDigit(ch)) return -1;

			index++;
			nInt = ch - CharZeroDigit;
			return nInt;
		}

		/**
		* skip a possible 'th', 'nd', 'rd' after a number
		*/
		public bool SkipNth(Int32 value)
		{
			// The tens digit detects teens, so 11, 12 and 13 take "th", 21 takes "st", 22 takes
			// "nd" and 112 takes "th". Negative values become -1, whose remainder -1 falls to
			// "th". Matching ignores case.
			if (value < 0) value = -1;

			Int32 h = value % 10;
			if (value % 100 / 10 == 1)
				h = 0;

			switch (h)
			{
				case 1: return SkipFixed("st", false);
				case 2: return SkipFixed("nd", false);
				case 3: return SkipFixed("rd", false);
				default: return SkipFixed("th", false);
			}
		}

		public bool TestFixedChar(char ch)
		{
			return TestFixedChar(ch, true);
		}

		public bool TestFixedChar(char ch, bool withCase)
		{
			if (IsDone) return false;

			if (withCase)
			{
				if (ch != text[index]) return false;
			}
			else
			{
				String upper = Char.ToUpper(ch).ToString();
				if (upper != Char.ToUpper(text[index]).ToString()) return false;
			}

			return true;
		}

		public bool TestFixed(string _fixed)
		{
			return TestFixed(_fixed, true);
		}

		public bool TestFixed(string _fixed, bool withCase)
		{
			int nFixed = _fixed.Length;
			if (index + nFixed > text.Length) return false;

			string subText = text.Substring(index, nFixed);

			// The third argument means ignoreCase, so withCase is inverted here, and the
			// comparison follows the current culture.
			int res = String.Compare(subText, _fixed, !withCase);

			if (res != 0) return false;
			else return true;
		}

		public Int32 TestFixedPartial(string _fixed)
		{
			return TestFixedPartial(_fixed, true);
		}

		/// <summary>
		/// Counts matching leading characters without moving the cursor. Text "Mon" against
		/// "Monday" gives 3, stopping at the text's end.
		/// </summary>
		public Int32 TestFixedPartial(string _fixed, bool withCase)
		{
			Int32 n = 0;

			Int32 idx = index;
			Int32 nEnd = index + _fixed.Length;
			if (nEnd > text.Length) nEnd = text.Length;

			for (Int32 i = idx; i < nEnd; i++)
			{
				Int32 sIdx = i - idx;
				char textCh = withCase ? text[i] : Char.ToUpper(text[i]);
				char fixedCh = withCase ? _fixed[sIdx] : Char.ToUpper(_fixed[sIdx]);
				if (textCh != fixedCh) return n;

				n++;
			}

			return n;
		}

		private const int CharZeroDigit = (int)'0';
		private const int TOP_INCREMENT = 5;

		private string text;
		private Int32 index;

		private Int32 topLevel;
		private Int32 level;
		private List<int> mark;
	}
}
