/*
 * Reads tokens from a string through a single cursor, index, which every method advances. Most
 * readers first skip whitespace through Utility.IsWhiteSpace, then test or consume characters,
 * signs and digits. Digit both returns a digit and moves past it. A failed numeric or sign read
 * calls SetInvalid, which parks the cursor at -1, so IsGood and every later read fail until Reset
 * returns to the start. GetFloat chains GetSign, GetValue and SetFraction to build a signed
 * decimal number.
 */
namespace IXMETRA
{
    using System;
    using System.Runtime.CompilerServices;

    public class StringParser
    {
        private string str;
        /// <summary>
        /// Readable positions run from 0 to str.Length - 1. A value of str.Length means end of
        /// input, and -1 means a read failed.
        /// </summary>
        private int index;

        public StringParser(string _str)
        {
            this.str = _str;
            this.index = 0;
        }

        public bool SkipWhiteSpace()
        {
            while (this.IsGood && Utility.IsWhiteSpace(this.str[this.index]))
            {
                this.index++;
            }
            return true;
        }

        /// <summary>
        /// The character is optional, so the method returns true whether or not it is present. When
        /// it is present, the whitespace after it is skipped too.
        /// </summary>
        public bool SkipCharacter(string chars)
        {
            this.SkipWhiteSpace();
            if (this.IsGood)
            {
                char ch = this.str[this.index];
                if (chars.IndexOf(ch) >= 0)
                {
                    this.index++;
                    this.SkipWhiteSpace();
                }
            }
            return true;
        }

        public bool IsOneOf(string chars)
        {
            char found = '\0';
            return this.ObtainCharacter(chars, ref found);
        }

        /// <summary>
        /// On no match, the cursor stays after any skipped whitespace and found is left untouched.
        /// </summary>
        public bool ObtainCharacter(string chars, ref char found)
        {
            this.SkipWhiteSpace();
            if (this.IsGood)
            {
                char ch = this.str[this.index];
                if (chars.IndexOf(ch) >= 0)
                {
                    this.index++;
                    found = ch;
                    return true;
                }
            }
            return false;
        }

        public bool SkipOne()
        {
            if (!this.IsGetValid())
            {
                return false;
            }
            this.index++;
            return true;
        }

        /// <summary>
        /// Unlike SkipOne, this skips whitespace first, so "  x" yields 'x'. The second validity
        /// check catches input that was only whitespace.
        /// </summary>
        public bool GetNextChar(ref char ch)
        {
            if (!this.IsGetValid())
            {
                return false;
            }
            if (!this.SkipWhiteSpace())
            {
                return false;
            }
            if (!this.IsGetValid())
            {
                return false;
            }
            ch = this.str[this.index++];
            return true;
        }

        public bool GetSignInt(ref int sign)
        {
            return this.GetSignInt(ref sign, '+', '-');
        }

        /// <summary>
        /// sign is written only when a sign character was found, so the caller's initial value
        /// serves as the default.
        /// </summary>
        public bool GetSignInt(ref int sign, char _plus, char _minus)
        {
            bool positive = false;
            bool signFound = false;
            bool ok = this.GetSign(ref positive, ref signFound, _plus, _minus);
            if (signFound)
            {
                sign = positive ? 1 : -1;
            }
            return ok;
        }

        public bool GetSign(ref bool sign, ref bool signFound)
        {
            return this.GetSign(ref sign, ref signFound, '+', '-');
        }

        public bool GetSign(ref bool sign, ref bool signFound, char _plus, char _minus)
        {
            signFound = false;
            this.SkipWhiteSpace();
            if (!this.IsGetValid())
            {
                return this.SetInvalid();
            }
            // Both candidates and the current character are upper-cased before comparing, so
            // letter markers match in either case. The method returns true when no sign is
            // present; only end of input fails, and that also invalidates the parser.
            char ch = Utility.ToUpper(_plus);
            char ch2 = Utility.ToUpper(_minus);
            char ch3 = Utility.ToUpper(this.str[this.index]);
            if (ch3 == ch)
            {
                this.index++;
                signFound = true;
                sign = true;
            }
            else if (ch3 == ch2)
            {
                this.index++;
                signFound = true;
                sign = false;
            }
            return true;
        }

        public bool GetValue(ref int whole, ref double fraction, ref bool fractionExists)
        {
            if (!this.IsGetValid())
            {
                return this.SetInvalid();
            }
            if (!this.IsPeekDigit)
            {
                return this.SetInvalid();
            }
            // The first Digit read consumes the leading digit, and each loop pass multiplies by
            // ten and adds the next. So "12.5" gives whole 12, and SetFraction then gives 0.5.
            whole = this.Digit;
            while (this.IsPeekDigit)
            {
                whole = (whole * 10) + this.Digit;
            }
            // Without a decimal point, both fraction outputs are reset. With a point but no digits
            // after it, as in "12.", SetFraction leaves fraction as the caller passed it.
            if (this.IsGetValid() && (this.str[this.index] == '.'))
            {
                this.index++;
                return this.SetFraction(ref whole, ref fraction, ref fractionExists);
            }
            fractionExists = false;
            fraction = 0.0;
            return true;
        }

        public bool GetIntValue(ref int value, bool skipCommas)
        {
            int nDigit;
            return this.GetIntValue(ref value, skipCommas, out nDigit);
        }

        public bool GetIntValue(ref int value, bool skipCommas, out int nDigit)
        {
            nDigit = 0;
            if (!this.IsGetValid())
            {
                return this.SetInvalid();
            }
            if (!this.IsPeekDigit)
            {
                return this.SetInvalid();
            }
            bool done = false;
            value = 0;
            do
            {
                value = (value * 10) + this.Digit;
                nDigit++;
                while (this.IsPeekDigit)
                {
                    value = (value * 10) + this.Digit;
                    nDigit++;
                }
                done = true;
                // With skipCommas, a comma between digit groups is skipped: "1,234" gives value
                // 1234 and nDigit 4. "1," or "1,x" invalidates the parser. The IsEOF test keeps
                // Peek from indexing past the end.
                if (skipCommas && (!this.IsEOF && (this.Peek == 0x2c)))
                {
                    this.SkipOne();
                    if (!this.IsPeekDigit)
                    {
                        return this.SetInvalid();
                    }
                    done = false;
                }
            }
            while (!done);
            return true;
        }

        public bool GetFloat(ref double value)
        {
            bool sign = true;
            bool signFound = false;
            if (!this.GetSign(ref sign, ref signFound, '+', '-'))
            {
                return false;
            }
            int whole = 0;
            double fraction = 0.0;
            bool fractionExists = false;
            // Whitespace is allowed between the sign and the digits, so "- 3.5" gives -3.5.
            // Without a sign, the value stays positive.
            this.SkipWhiteSpace();
            if (!this.GetValue(ref whole, ref fraction, ref fractionExists))
            {
                return false;
            }
            value = whole + fraction;
            if (signFound && !sign)
            {
                value = -value;
            }
            return true;
        }

        public bool IsGetValid()
        {
            return this.IsGood;
        }

        public bool IsGood
        {
            get
            {
                return ((this.index >= 0) && (this.index < this.str.Length));
            }
        }

        public bool IsBad
        {
            get
            {
                return !this.IsGood;
            }
        }

        public bool IsFail
        {
            get
            {
                return this.IsBad;
            }
        }

        public bool IsEOF
        {
            get
            {
                // True only exactly at the end. A parser invalidated to -1 is not at EOF, though
                // IsGood is false in both cases.
                return (this.index == this.str.Length);
            }
        }

        public int Peek
        {
            get
            {
                // Not range-checked, so callers test IsGood or IsEOF first, as IsPeekDigit does.
                return this.str[this.index];
            }
        }

        public bool IsPeekDigit
        {
            get
            {
                return (this.IsGood && Utility.IsDigit((char)this.Peek));
            }
        }

        public int Digit
        {
            get
            {
                // Reading this property consumes a character, so each access moves the cursor one
                // place.
                return (this.str[this.index++] - '0');
            }
        }

        public bool SetFraction(ref int whole, ref double fraction, ref bool fractionExists)
        {
            fractionExists = false;
            if (!this.IsPeekDigit)
            {
                return true;
            }
            fractionExists = true;
            // For example, "25" gives digits = 25 and scale = 0.01, so the fraction is 0.25.
            double scale = 0.1;
            long digits = this.Digit;
            while (this.IsPeekDigit)
            {
                digits = (digits * 10L) + this.Digit;
                scale *= 0.1;
            }
            fraction = scale * digits;
            return true;
        }

        public string Remaining
        {
            get
            {
                // Empty both at end of input and after a failed read.
                if (!this.IsGood)
                {
                    return string.Empty;
                }
                return this.str.Substring(this.index);
            }
        }

        public bool Reset()
        {
            this.index = 0;
            return true;
        }

        private bool SetInvalid()
        {
            this.index = -1;
            return false;
        }
    }
}
