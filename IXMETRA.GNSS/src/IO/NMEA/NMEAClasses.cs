/*
 * Reads and writes NMEA 0183 sentences. Telegram takes a '$'-prefixed line and splits it into a
 * talker, a type and comma-separated fields. It verifies the XOR checksum when a '*' follows the
 * first comma. Each field becomes a TelegramItem, classified as empty, string, char, integer or
 * number. GSAMessage and ZDAMessage hold decoded content. Their nested Builder classes check a
 * type name with Accepts and turn a Telegram's fields into a message with Construct, returning
 * null on the first field that does not fit. CreateTelegram goes the other way, and
 * CreateOutputString renders the line with checksum and CRLF, reusing decimal counts recorded
 * while parsing.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.IO.NMEA
{
    /// <summary>
    /// The classification a field ends with. Empty marks a field with no text, such as the middle
    /// of ",,".
    /// </summary>
    public enum TelegramMode
    {
        Empty,
        String,
        Char,
        Integer,
        Number
    }

    /// <summary>
    /// One comma-separated field. It keeps the original text and every parsed form of it, so any
    /// accessor can be used once the matching IsX check passes, and output reproduces the input
    /// text.
    /// </summary>
    public class TelegramItem
    {
        #region Attributes
        private TelegramMode mode;
        private string text;
        private char ch;
        /// <summary>
        /// Integer value, set only when the whole text parses as an int.
        /// </summary>
        private int z;
        /// <summary>
        /// Double value. It is also set for integer text, because the double parse runs before the
        /// int parse.
        /// </summary>
        private double r;
        /// <summary>
        /// Digits after the decimal point in the original text. It is 0 when there is no point or
        /// the text is not a number.
        /// </summary>
        private int dp;
        #endregion Attributes

        #region Construction
        public TelegramItem()
        {
            Reset();
        }
        public TelegramItem(TelegramItem item)
        {
            Copy(item);
        }
        /// <summary>
        /// A null or empty string leaves the item in Empty mode. This is how blank fields between
        /// consecutive commas are represented.
        /// </summary>
        public TelegramItem(string _text)
        {
            Reset();
            if (!string.IsNullOrEmpty(_text))
            {
                text = _text;
                mode = TelegramMode.String;

                if (text.Length == 1)
                {
                    mode = TelegramMode.Char;
                    this.ch = text[0];
                }

                // Classification order matters: Char, then Number, then Integer, each overwriting
                // the one before. So "5" ends as Integer but keeps ch set, and IsChar stays true.
                bool isnumber = false;
                try
                {
                    // InvariantCulture makes '.' the decimal separator whatever the machine
                    // locale, which NMEA text needs.
                    r = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                    isnumber = true;
                }
                catch (Exception)
                {
                    isnumber = false;
                }
                if (isnumber)
                {
                    mode = TelegramMode.Number;

                    this.dp = 0;
                    int index = text.IndexOf('.');
                    if (index >= 0)
                    {
                        // dp counts the digits after the decimal point, for example "1.20" gives
                        // 2. It is later used to write values back with the same precision.
                        this.dp = text.Length - (index + 1);
                    }
                }

                try
                {
                    // Text such as "12.5" parses as a double but not as an int, so it stays
                    // Number. Text such as "12" moves on to Integer, with r also holding 12.0.
                    z = int.Parse(text);
                    mode = TelegramMode.Integer;
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion Construction

        #region Operations
        /// <summary>
        /// Returns an independent item by way of the copy constructor.
        /// </summary>
        public TelegramItem Clone()
        {
            return new TelegramItem(this);
        }
        /// <summary>
        /// Returns the item to Empty, with ch set to '\0' so IsChar turns false.
        /// </summary>
        public void Reset()
        {
            mode = TelegramMode.Empty;
            text = string.Empty;
            ch = '\0';
            z = 0;
            r = 0.0;
            dp = 0;
        }
        public void Copy(TelegramItem item)
        {
            mode = item.mode;
            text = item.text;
            ch = item.ch;
            z = item.z;
            r = item.r;
            dp = item.dp;
        }
        /// <summary>
        /// True only for a one-character item whose character appears in charList. The match is
        /// case-sensitive, which is why callers pass lists like "NSns".
        /// </summary>
        public bool IsOneOf(string charList)
        {
            if (!this.IsChar)
            {
                return false;
            }
            char c = this.Char;
            return (charList.IndexOf(c) >= 0);
        }
        /// <summary>
        /// Returns the position of the item's character in charList, or -1 when it is absent or the
        /// item is not a single character.
        /// </summary>
        public int IndexOf(string charList)
        {
            if (!this.IsChar)
            {
                return -1;
            }
            char c = this.Char;
            return charList.IndexOf(c);
        }
        #endregion Operations

        #region Properties
        public bool IsEmpty
        {
            get { return mode == TelegramMode.Empty; }
        }
        /// <summary>
        /// True for any non-empty item, numbers included, so OKForText accepts numeric fields too.
        /// </summary>
        public bool IsString
        {
            get { return !IsEmpty; }
        }
        public bool IsChar
        {
            // IsChar depends on ch being set rather than on mode, so one-character numbers also
            // match IsOneOf.
            get { return ch != '\0'; }
        }
        /// <summary>
        /// Integer items count as numbers as well, so Number can be read from either mode.
        /// </summary>
        public bool IsNumber
        {
            get { return (mode == TelegramMode.Number || mode == TelegramMode.Integer); }
        }
        public bool IsInteger
        {
            get { return (mode == TelegramMode.Integer); }
        }
        public TelegramMode Mode
        {
            get { return mode; }
        }
        public string Text
        {
            get { return text; }
        }
        public char Char
        {
            get { return ch; }
        }
        public int Integer
        {
            get { return z; }
        }
        public double Number
        {
            get { return r; }
        }
        public int DP
        {
            get { return dp; }
        }
        #endregion Properties

        #region System.Object Members
        /// <summary>
        /// Shows the text with its mode, for example "4807.038 (Number)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1})", text, mode);
        }
        #endregion // System.Object Members
    }

    /// <summary>
    /// One sentence, stored as talker, type and an ordered list of fields. The '$', the separating
    /// commas and the checksum are not stored.
    /// </summary>
    public class Telegram
    {
        #region Attributes
        private string type;
        private string talker;
        private List<TelegramItem> items;
        #endregion Attributes

        #region Construction
        public Telegram()
        {
            // Provided for a raw/non-standard NMEA tel 
            type = string.Empty;
            talker = string.Empty;
            items = new List<TelegramItem>();
        }

        /// <summary>
        /// The body is split on every comma with no trimming. "a,,b" gives three items with an
        /// empty middle one, a trailing comma adds a final empty item, and an empty body gives zero
        /// items.
        /// </summary>
        public Telegram(string _type, string _talker, string _body)
        {
            type = _type;
            talker = _talker;
            items = new List<TelegramItem>();
            if (!string.IsNullOrEmpty(_body))
            {
                char[] seps = new char[] { ',' };
                string[] bits = _body.Split(seps);
                int cnt = bits.Length;
                for (int i = 0; i < cnt; i++)
                {
                    items.Add(new TelegramItem(bits[i]));
                }
            }
        }

        /// <summary>
        /// The list has to exist before Copy, because Copy clears it and then refills it.
        /// </summary>
        public Telegram(Telegram telegram)
        {
            items = new List<TelegramItem>();
            Copy(telegram);
        }
        #endregion Construction

        #region Operations
        public Telegram Clone()
        {
            return new Telegram(this);
        }
        /// <summary>
        /// Each item is cloned, so the two telegrams do not share TelegramItem objects.
        /// </summary>
        public void Copy(Telegram telegram)
        {
            type = telegram.type;
            talker = telegram.talker;
            items.Clear();
            foreach (TelegramItem tel in telegram.items)
            {
                items.Add(tel.Clone());
            }
        }

        /// <summary>
        /// For sentences with no two-character talker prefix. The whole name between '$' and the
        /// first comma becomes the type, and the talker stays empty.
        /// </summary>
        public static Telegram CreateNonStandardFromString(string text)
        {
            try
            {
                // An empty string throws here and ends up in the catch, which returns null.
                if (text[0] != '$')
                {
                    return null;
                }
                int cnt = text.Length;
                // A single "$" is rejected here before any search.
                if (cnt < 2)
                {
                    return null;
                }
                // This is the index of the first comma. With no comma it is -1, the later
                // Substring gets a negative length and throws, and the catch returns null, so a
                // comma is required.
                int starPos = text.IndexOf(',');
                int checksumPos = text.LastIndexOf('*');
                // A '*' is required even when no checksum is checked.
                if (checksumPos < 0)
                {
                    return null;
                }
                // The checksum is checked only when a '*' follows the first comma. The XOR covers
                // the characters from after '$' up to the '*'.
                if (checksumPos > starPos)
                {
                    if ((cnt - checksumPos - 1) < 2)
                    {
                        return null;
                    }
                    // Extract left bit and get checksum (NOTE: It's between 1 and pos of splitter!)
                    byte checksum = CalcChecksum(text, 1, checksumPos);
                    string ChksumString = CreateChecksumString(checksum);
                    if (string.Compare(ChksumString, text.Substring(checksumPos + 1, 2), false) != 0)
                    {
                        return null;
                    }
                }
                string talker = string.Empty;
                // With no talker, everything between '$' and the first comma becomes the type.
                string body = text.Substring(1, starPos - 1);
                // Takes the text strictly between the first comma and the last '*'. This is the
                // field list without the checksum.
                string bodyPlusChecksum = text.Substring(starPos + 1, checksumPos - starPos - 1);
                return new Telegram(body, talker, bodyPlusChecksum);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// For standard sentences, where a two-character talker is followed by the type. Returns
        /// null on any malformed input rather than throwing.
        /// </summary>
        public static Telegram CreateFromString(string text)
        {
            try
            {
                QuickFile.WriteLine("!TelegramText", text, true);
                if (text[0] != '$')
                {
                    return null;
                }
                int cnt = text.Length;
                // Eight characters is the minimum for '$', talker, a short type, a comma, '*' and
                // two checksum digits.
                if (cnt < 8)
                {
                    return null;
                }
                if (text[0] != '$')
                {
                    return null;
                }
                int starPos = text.IndexOf(',');
                // A comma before index 5 leaves no room for the two-character talker plus a type
                // of at least two characters.
                if (starPos < 5)
                {
                    return null;
                }
                // LastIndexOf is used, so a '*' inside an earlier field does not end the body
                // early.
                int checksumPos = text.LastIndexOf('*');
                if (checksumPos < 0)
                {
                    return null;
                }
                if (checksumPos > starPos)
                {
                    // At least two characters must follow the '*'. Anything after those two, such
                    // as "\r\n", is ignored by the comparison.
                    if ((cnt - checksumPos - 1) < 2)
                    {
                        return null;
                    }
                    // Extract left bit and get checksum (NOTE: It's between 1 and pos of splitter!)
                    byte checksum = CalcChecksum(text, 1, checksumPos);
                    string ChksumString = CreateChecksumString(checksum);
                    // The comparison is case-sensitive and CreateChecksumString produces uppercase
                    // hex, so a sentence carrying "4f" instead of "4F" is rejected.
                    if (string.Compare(ChksumString, text.Substring(checksumPos + 1, 2), false) != 0)
                    {
                        return null;
                    }
                }

                // The two characters after '$' are the talker, and the rest up to the first comma
                // is the type. For "$GPGSA," this gives talker "GP" and type "GSA".
                string talker = text.Substring(1, 2);
                string type = text.Substring(3, starPos - 3);
                // The body excludes the comma and the checksum. If the '*' comes before the first
                // comma the length is negative, Substring throws, and the catch returns null.
                string body = text.Substring(starPos + 1, checksumPos - starPos - 1);
                return new Telegram(type, talker, body);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion Operations

        #region Properties 
        public string Type
        {
            get { return type; }
        }

        public string Talker
        {
            get { return talker; }
        }

        /// <summary>
        /// Number of data items, not counting the checksum!
        /// </summary>
        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The same value as Count, used by the message builders.
        /// </summary>
        public int NmrItem
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Direct access with no bounds check, so an out-of-range index throws from the list. The
        /// OKFor methods exist to check first.
        /// </summary>
        public TelegramItem this[int i]
        {
            get { return items[i]; }
        }
        #endregion Properties

        #region General Access

        /// <summary>
        /// True when the field is numeric and the next field is a hemisphere letter in either case.
        /// </summary>
        public bool OKForLatitude(int index)
        {
            // Two items are needed: the value and the hemisphere letter after it.
            if (items.Count < (index + 2))
            {
                return false;
            }
            return (items[index].IsNumber && items[index + 1].IsOneOf("NSns"));
        }
        /// <summary>
        /// Same layout as OKForLatitude, with an E or W letter.
        /// </summary>
        public bool OKForLongitude(int index)
        {
            if (items.Count < (index + 2))
            {
                return false;
            }
            return (items[index].IsNumber && items[index + 1].IsOneOf("EWew"));
        }
        /// <summary>
        /// The count check covers indexes past the end only. The index must be non-negative.
        /// </summary>
        public bool OKForInteger(int index)
        {
            if (items.Count < (index + 1))
            {
                return false;
            }
            return (items[index].IsInteger);
        }
        public bool OKForNumber(int index)
        {
            if (items.Count < (index + 1))
            {
                return false;
            }
            return (items[index].IsNumber);
        }
        public bool OKForText(int index)
        {
            if (items.Count < (index + 1))
            {
                return false;
            }
            return (items[index].IsString);
        }
        /// <summary>
        /// True when the field is one character found in oneOf. A missing field gives false.
        /// </summary>
        public bool OKForChar(int index, string oneOf)
        {
            if (items.Count < (index + 1))
            {
                return false;
            }
            return (items[index].IsOneOf(oneOf));
        }
        /// <summary>
        /// An index past the end counts as empty, so missing trailing fields read the same as blank
        /// ones.
        /// </summary>
        public bool IsEmpty(int index)
        {
            if (items.Count < (index + 1))
            {
                return true;
            }
            return (items[index].IsEmpty);
        }

        /// <summary>
        /// Returns null rather than throwing when the fields are missing or malformed. The
        /// hemisphere letter is passed on as written, lowercase included.
        /// </summary>
        public Latitude GetLatitude(int index)
        {
            if (!OKForLatitude(index))
            {
                return null;
            }
            double ll = items[index].Number;
            // The value is in ddmm.mmm form. For example, 4807.038 gives 48 degrees and 7.038
            // minutes.
            int deg = (int)(ll / 100.0);
            double min = ll - (100.0 * deg);
            return new Latitude(deg, min, items[index + 1].Char);
        }
        /// <summary>
        /// The value is in dddmm.mmm form. For example, 01131.000 parses to 1131.0, which gives 11
        /// degrees and 31.0 minutes.
        /// </summary>
        public Longitude GetLongitude(int index)
        {
            if (!OKForLongitude(index))
            {
                return null;
            }
            double ll = items[index].Number;
            int deg = (int)(ll / 100.0);
            double min = ll - (100.0 * deg);
            return new Longitude(deg, min, items[index + 1].Char);
        }
        /// <summary>
        /// This does no bounds or type check; callers should check with OKForInteger first.
        /// </summary>
        public int GetInteger(int index)
        {
            return items[index].Integer;
        }
        /// <summary>
        /// Integer items can be read here too, since their double value is also filled.
        /// </summary>
        public double GetNumber(int index)
        {
            return items[index].Number;
        }
        /// <summary>
        /// Returns the original field text, empty for a blank field.
        /// </summary>
        public string GetText(int index)
        {
            return items[index].Text;
        }

        /// <summary>
        /// An empty item writes out as nothing between two commas.
        /// </summary>
        public void AddEmptyItem()
        {
            items.Add(new TelegramItem());
        }
        /// <summary>
        /// The text goes through the classifying constructor, so an added item reads back the same
        /// way as a parsed one.
        /// </summary>
        public void AddItem(string text)
        {
            items.Add(new TelegramItem(text));
        }
        /// <summary>
        /// Formatted with InvariantCulture so a decimal comma never appears, since a comma would
        /// split the field in two.
        /// </summary>
        public void AddItem(string format, object value)
        {
            items.Add(new TelegramItem(string.Format(System.Globalization.CultureInfo.InvariantCulture, format, value)));
        }

        #endregion General Access

        #region Checksum 
        /// <summary>
        /// XORs the characters in the half-open range [start, end). For example, "AB" gives 0x41 ^
        /// 0x42 = 0x03.
        /// </summary>
        public static byte CalcChecksum(string text, int start, int end)
        {
            byte checksum = 0;
            for (int i = start; i < end; i++)
            {
                // Only the low byte of each char is XORed, so characters outside the 8-bit range
                // lose their high bits.
                byte bt = (byte)text[i];
                checksum ^= bt;
            }
            return checksum;
        }

        /// <summary>
        /// Renders a checksum as two uppercase hex digits. For example, 0x03 gives "03" and 0x4F
        /// gives "4F".
        /// </summary>
        public static string CreateChecksumString(byte checksum)
        {
            // A byte never gives more than two hex digits, so the later branches only pad to two
            // digits.
            string s = string.Format("{0:X}", (int)checksum);
            int cnt = s.Length;
            if (cnt == 2)
            {
                return s;
            }
            if (cnt == 1)
            {
                return "0" + s;
            }
            if (cnt > 2)
            {
                return s.Substring(0, 2);
            }
            return "??";
        }

        /// <summary>
        /// Builds '$', talker and type, then a comma before every item, with empty items writing
        /// nothing. Talker "GP", type "ZDA" and items "1" and "" give "$GPZDA,1,*" plus the
        /// checksum and "\r\n".
        /// </summary>
        public string CreateOutputString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Capacity = 400;
            sb.Append('$');
            sb.Append(talker);
            sb.Append(type);

            int cnt = items.Count;
            for (int i = 0; i < cnt; i++)
            {
                sb.Append(',');
                TelegramItem tel = items[i];
                if (!tel.IsEmpty)
                {
                    sb.Append(tel.Text);
                }
            }

            // The checksum covers everything after '$' up to the '*' that is about to be appended,
            // which matches the range checked in CreateFromString.
            byte checksum = CalcChecksum(sb.ToString(), 1, sb.Length);
            sb.Append('*');
            sb.Append(CreateChecksumString(checksum));
            sb.Append("\r\n");
            return sb.ToString();
        }
        #endregion Checksum 
    }

    /// <summary>
    /// A GSA sentence: the selection and fix mode, up to 12 satellite IDs in use and the PDOP, HDOP
    /// and VDOP. Its fields are declared near the end of the class.
    /// </summary>
    public class GSAMessage : IMessage
    {
        #region Constants
        /// <summary>
        /// Returned by Type and matched without regard to case by Builder.Accepts.
        /// </summary>
        public static string Name = "GSA";
        #endregion Constants

        #region Construction

        /// <summary>
        /// The list is created before Reset, because Reset clears it.
        /// </summary>
        public GSAMessage()
        {
            svs = new ArrayList<int>();
            Reset();
        }

        public GSAMessage(GSAMessage message)
        {
            svs = new ArrayList<int>();
            Copy(message);
        }
        #endregion Construction

        #region Operations

        public GSAMessage Clone()
        {
            return new GSAMessage(this);
        }

        /// <summary>
        /// dopDP starts at 1, so DOP values set by hand are written with one decimal unless DOPDP
        /// is changed.
        /// </summary>
        public void Reset()
        {
            talker = string.Empty;
            selectionMode = GSASelectionMode.NotPresent;
            fixMode = GSAFixMode.NotPresent;
            svs.Clear();
            mode = ConstellationMode.Empty;
            dopState = GSADOP.None;
            dopDP = 1;
            pdop = 0.0;
            hdop = 0.0;
            vdop = 0.0;
        }

        /// <summary>
        /// mode is copied as stored rather than rebuilt from the copied SV list.
        /// </summary>
        public void Copy(GSAMessage gsa)
        {
            talker = gsa.talker;
            selectionMode = gsa.selectionMode;
            fixMode = gsa.fixMode;
            svs.Clear();
            svs.List.AddRange(gsa.svs);
            mode = gsa.mode;
            dopState = gsa.dopState;
            dopDP = gsa.dopDP;

            pdop = gsa.pdop;
            hdop = gsa.hdop;
            vdop = gsa.vdop;
        }

        /// <summary>
        /// Compares the talker, both modes, the SV set, the constellation mode and the DOP flags.
        /// Only DOP values whose flag is set are compared, so values behind a cleared flag do not
        /// matter.
        /// </summary>
        public bool IsTheSameAs(GSAMessage gsa)
        {
            if (Utility.Compare(this.talker, gsa.talker) != 0)
            {
                return false;
            }
            if (this.selectionMode != gsa.selectionMode)
            {
                return false;
            }
            if (this.fixMode != gsa.fixMode)
            {
                return false;
            }
            if (svs.Count != gsa.svs.Count)
            {
                return false;
            }
            // The SVs are compared as a set: both lists have the same length and each ID here
            // appears in the other, ignoring order.
            foreach (int sv in svs)
            {
                if (!gsa.ContainsSV(sv))
                {
                    return false;
                }
            }
            if (this.mode != gsa.mode)
            {
                return false;
            }
            if (this.dopState != gsa.dopState)
            {
                return false;
            }
            if ((dopState & GSADOP.PDOP) == GSADOP.PDOP)
            {
                if (this.pdop != gsa.pdop)
                {
                    return false;
                }
            }
            if ((dopState & GSADOP.HDOP) == GSADOP.HDOP)
            {
                if (this.hdop != gsa.hdop)
                {
                    return false;
                }
            }
            if ((dopState & GSADOP.VDOP) == GSADOP.VDOP)
            {
                if (this.vdop != gsa.vdop)
                {
                    return false;
                }
            }
            return true;
        }

        #region IMessage
        public virtual string Talker
        {
            get { return talker; }
            set { talker = value; }
        }

        public virtual string Type
        {
            get { return Name; }
        }

        /// <summary>
        /// Writes 17 items in the same order Construct reads them: selection, fix, 12 SV slots,
        /// then PDOP, HDOP and VDOP. A NotPresent mode or an unset DOP writes an empty field.
        /// </summary>
        public virtual Telegram CreateTelegram()
        {
            Telegram telegram = new Telegram(this.Type, this.Talker, string.Empty);
            if (this.selectionMode == GSASelectionMode.NotPresent)
            {
                telegram.AddEmptyItem();
            }
            else
            {
                // The enum value is cast back to its character, the reverse of the cast in
                // Construct.
                telegram.AddItem(((char)this.selectionMode).ToString());
            }
            if (this.fixMode == GSAFixMode.NotPresent)
            {
                telegram.AddEmptyItem();
            }
            else
            {
                // The fix mode is written as its integer value, for example 3.
                telegram.AddItem(((int)this.fixMode).ToString());
            }
            int cnt = this.svs.Count;
            // The sentence always carries exactly 12 satellite slots. Satellites beyond 12 are
            // dropped and missing ones are written as empty fields.
            for (int i = 0; i < 12; i++)
            {
                if (i < cnt)
                {
                    // Each ID is padded to two digits, so 5 is written as "05".
                    telegram.AddItem(string.Format("{0:00}", this.svs[i]));
                }
                else
                {
                    telegram.AddEmptyItem();
                }
            }
            if ((this.dopState & GSADOP.PDOP) == GSADOP.PDOP)
            {
                // All three DOP values are written with the same number of decimals, dopDP.
                telegram.AddItem(Utility.CreateFormatString(0, 1, this.dopDP), this.pdop);
            }
            else
            {
                telegram.AddEmptyItem();
            }
            if ((this.dopState & GSADOP.HDOP) == GSADOP.HDOP)
            {
                telegram.AddItem(Utility.CreateFormatString(0, 1, this.dopDP), this.hdop);
            }
            else
            {
                telegram.AddEmptyItem();
            }
            if ((this.dopState & GSADOP.VDOP) == GSADOP.VDOP)
            {
                telegram.AddItem(Utility.CreateFormatString(0, 1, this.dopDP), this.vdop);
            }
            else
            {
                telegram.AddEmptyItem();
            }
            return telegram;
        }
        #endregion IMessage
        #endregion Operations

        #region Properties
        public GSASelectionMode SelectionMode
        {
            get { return selectionMode; }
            set { selectionMode = value; }
        }

        public GSAFixMode FixMode
        {
            get { return fixMode; }
            set { fixMode = value; }
        }
        /// <summary>
        /// Read-only access to the stored IDs. Use AddSV and ClearSVs to change them, since they
        /// also keep Mode in step.
        /// </summary>
        public IArray<int> SVs
        {
            get { return svs; }
        }

        /// <summary>
        /// Mode is reset along with the list, because Mode is derived only from IDs added through
        /// AddSV.
        /// </summary>
        public void ClearSVs()
        {
            this.svs.Clear();
            mode = ConstellationMode.Empty;
        }

        /// <summary>
        /// Duplicates are not checked and are stored again.
        /// </summary>
        public void AddSV(int ident)
        {
            this.svs.Add(ident);

            // IDs 64 to 87 are counted as Glo and IDs 1 to 32 as GPS. Any other ID is stored but
            // leaves the mode unchanged.
            if (ident > 63 && ident < 88)
            {
                if (this.mode == ConstellationMode.Empty)
                {
                    this.mode = ConstellationMode.Glo;
                }
                else if (this.mode == ConstellationMode.GPS)
                {
                    this.mode = ConstellationMode.GPSGlo;
                }
            }
            else if (ident > 0 && ident < 33)
            {
                if (this.mode == ConstellationMode.Empty)
                {
                    this.mode = ConstellationMode.GPS;
                }
                else if (this.mode == ConstellationMode.Glo)
                {
                    this.mode = ConstellationMode.GPSGlo;
                }
            }
        }

        /// <summary>
        /// A linear scan over the stored IDs.
        /// </summary>
        public bool ContainsSV(int ident)
        {
            foreach (int sv in svs)
            {
                if (sv == ident)
                {
                    return true;
                }
            }
            return false;
        }

        public GSADOP DOPState
        {
            get { return dopState; }
        }

        /// <summary>
        /// Clears all three DOP flags and values but keeps dopDP.
        /// </summary>
        public void ResetDOP()
        {
            dopState = GSADOP.None;
            pdop = 0.0;
            hdop = 0.0;
            vdop = 0.0;
        }

        /// <summary>
        /// Decimal count used to format all three DOP values in CreateTelegram.
        /// </summary>
        public int DOPDP
        {
            get { return dopDP; }
            set { dopDP = value; }
        }

        public double PDOP
        {
            get { return pdop; }
            // Setting a DOP also marks it as present. Only ResetDOP clears these flags.
            set { pdop = value; dopState |= GSADOP.PDOP; }
        }

        public double HDOP
        {
            get { return hdop; }
            set { hdop = value; dopState |= GSADOP.HDOP; }
        }

        public double VDOP
        {
            get { return vdop; }
            set { vdop = value; dopState |= GSADOP.VDOP; }

        }

        /// <summary>
        /// The constellation mix derived from the IDs passed to AddSV since the last ClearSVs.
        /// </summary>
        public ConstellationMode Mode
        {
            get { return mode; }
        }
        #endregion Properties

        #region Attributes
        private string talker;
        private GSASelectionMode selectionMode;
        private GSAFixMode fixMode;
        private ArrayList<int> svs;
        /// <summary>
        /// Bit flags for which DOP values are present. Values whose flag is clear are written as
        /// empty fields.
        /// </summary>
        private GSADOP dopState;
        private int dopDP;
        private double pdop, hdop, vdop;
        private ConstellationMode mode;
        #endregion Attributes

        #region Builder
        // Can be used to create a message from a telegram
        public class Builder : IMessageBuilder
        {
            #region Construction
            /// <summary>
            /// Holds no state. One instance can construct any number of messages.
            /// </summary>
            public Builder()
            {
            }
            #endregion Construction
            #region IMessageBuilder
            /// <summary>
            /// The builder has no state to reset, and this returns null.
            /// </summary>
            public IMessage Reset()
            {
                return null;
            }
            /// <summary>
            /// The match ignores case, so "gsa" is accepted. The talker is not part of the type
            /// string.
            /// </summary>
            public virtual bool Accepts(string type)
            {
                return (string.Compare(type, GSAMessage.Name, true) == 0);
            }
            /// <summary>
            /// At least 17 items are required, and any extra are ignored. A null result means a
            /// field failed its check, and no partial message is returned.
            /// </summary>
            public virtual IMessage Construct(Telegram telegram)
            {
                // 17 fields are needed: the mode, the fix, 12 SV slots and 3 DOP values.
                if (telegram.NmrItem < 17)
                {
                    return null;
                }
                GSAMessage msg = new GSAMessage();
                msg.Talker = telegram.Talker;
                // The letter check is case-sensitive, so a lowercase 'a' fails here. It is not
                // empty either, so the whole sentence is rejected.
                if (telegram.OKForChar(0, "AM"))
                {
                    // The selection letter's character code is used as the enum value.
                    msg.SelectionMode = (GSASelectionMode)(int)telegram[0].Char;
                }
                else
                    if (telegram.IsEmpty(0))
                {
                    msg.SelectionMode = GSASelectionMode.NotPresent;
                }
                else
                {
                    return null;
                }
                if (telegram.OKForChar(1, "123"))
                {
                    // '1', '2' and '3' parse as integers, so Integer holds the fix value.
                    msg.FixMode = (GSAFixMode)telegram[1].Integer;
                }
                else
                    if (telegram.IsEmpty(1))
                {
                    msg.FixMode = GSAFixMode.NotPresent;
                }
                else
                {
                    return null;
                }
                // Called on a fresh message so that AddSV rebuilds Mode from Empty.
                msg.ClearSVs();
                for (int i = 0; i < 12; i++)
                {
                    int index = 2 + i;
                    // Empty slots are skipped, so the IDs end up packed. For example, slots "05",
                    // "" and "12" give the list 5, 12.
                    if (!telegram.IsEmpty(index))
                    {
                        if (!telegram.OKForInteger(index))
                        {
                            return null;
                        }
                        msg.AddSV(telegram[index].Integer);
                    }
                }
                int dopDec = 0;
                // Clears the flags so that only DOP fields actually present in the sentence become
                // marked by the setters.
                msg.ResetDOP();
                if (!telegram.IsEmpty(14))
                {
                    if (!telegram.OKForNumber(14))
                    {
                        return null;
                    }
                    msg.PDOP = telegram[14].Number;
                    if (telegram[14].DP > dopDec)
                    {
                        dopDec = telegram[14].DP;
                    }
                }
                if (!telegram.IsEmpty(15))
                {
                    if (!telegram.OKForNumber(15))
                    {
                        return null;
                    }
                    msg.HDOP = telegram[15].Number;
                    if (telegram[15].DP > dopDec)
                    {
                        dopDec = telegram[15].DP;
                    }
                }
                if (!telegram.IsEmpty(16))
                {
                    if (!telegram.OKForNumber(16))
                    {
                        return null;
                    }
                    msg.VDOP = telegram[16].Number;
                    if (telegram[16].DP > dopDec)
                    {
                        dopDec = telegram[16].DP;
                    }
                }
                // The largest decimal count seen among the DOP fields becomes the output precision
                // for all three.
                msg.DOPDP = dopDec;
                return msg;
            }
            #endregion IMessageBuilder
        }
        #endregion Builder
    }

    /// <summary>
    /// A ZDA sentence: UTC time of day with its decimal count, and day, month and year. The two
    /// local-zone fields are written empty and not read.
    /// </summary>
    public class ZDAMessage : IMessage
    {
        #region Construction
        public ZDAMessage()
        {
            Reset();
        }

        public ZDAMessage(ZDAMessage message)
        {
            Copy(message);
        }
        #endregion Construction

        #region Operations
        public ZDAMessage Clone()
        {
            return new ZDAMessage(this);
        }

        /// <summary>
        /// The time starts at a new TimeOfDay, timeDP at 0 and the date at Date.Acclaimed.
        /// </summary>
        public void Reset()
        {
            talker = string.Empty;
            time = new TimeOfDay();
            date = Date.Acclaimed;
            timeDP = 0;
        }

        public void Copy(ZDAMessage zda)
        {
            talker = zda.talker;
            time = zda.time;
            // The date is cloned, while time is copied by plain assignment.
            date = zda.date.Clone();
            timeDP = zda.timeDP;
        }

        /// <summary>
        /// Compares the talker, time and date only. The decimal count timeDP is not part of the
        /// comparison.
        /// </summary>
        public bool IsTheSameAs(ZDAMessage zda)
        {
            if (Utility.Compare(this.talker, zda.talker) != 0)
            {
                return false;
            }
            if (this.time != zda.time)
            {
                return false;
            }
            if (this.date != zda.date)
            {
                return false;
            }
            return true;
        }

        #region IMessage
        public virtual string Talker
        {
            get { return talker; }
            set { talker = value; }
        }

        public virtual string Type
        {
            get { return Name; }
        }

        /// <summary>
        /// Writes six items in the order Construct reads them: hhmmss time, two-digit day,
        /// two-digit month, four-digit year, then two empty zone fields.
        /// </summary>
        public virtual Telegram CreateTelegram()
        {
            Telegram telegram = new Telegram(this.Type, this.Talker, string.Empty);
            TimeOfDay np = this.time;
            // The time is rounded to the stored decimal count before it is split, so the seconds
            // printed match timeDP.
            np.Round(this.timeDP);
            TimeOfDay.HMS hms = np.GetHMS();
            string s = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:00}{1:00}" + Utility.CreateFormatString(2, 2, this.timeDP, true), hms.Hour, hms.Minute, hms.Second);
            telegram.AddItem(s);
            // Day and month are zero-padded, so the 3rd of May gives "03" and "05".
            telegram.AddItem(string.Format("{0:00}", this.date.Day));
            telegram.AddItem(string.Format("{0:00}", (int)this.date.Month));
            telegram.AddItem(string.Format("{0:0000}", this.date.Year));
            telegram.AddEmptyItem();
            telegram.AddEmptyItem();
            return telegram;
        }
        #endregion IMessage
        #endregion Operations

        #region Properties
        public int TimeDP
        {
            get { return timeDP; }
            set { timeDP = value; }
        }

        public TimeOfDay Time
        {
            get { return time; }
            set { time = value; }
        }

        public Date Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// The getter adds the time's seconds to the date's midnight. The setter splits a DateTime
        /// back into Date and TimeOfDay.
        /// </summary>
        public System.DateTime DateTime
        {
            get
            {
                return this.Date.AsDateTime + TimeSpan.FromSeconds(time.Seconds);
            }
            set
            {
                date = new Date(value);
                time = new TimeOfDay(value);
            }
        }
        #endregion Properties

        #region Attributes
        /// <summary>
        /// Returned by Type and matched without regard to case by Builder.Accepts.
        /// </summary>
        public static string Name = "ZDA";
        private string talker;
        private TimeOfDay time;
        private Date date;
        private int timeDP;
        #endregion Attributes

        #region Builder
        // Can be used to create a message from a telegram
        public class Builder : IMessageBuilder
        {
            #region Construction
            public Builder()
            {
            }
            #endregion Construction

            #region IMessageBuilder
            public IMessage Reset()
            {
                return null;
            }
            public virtual bool Accepts(string type)
            {
                return (string.Compare(type, ZDAMessage.Name, true) == 0);
            }
            /// <summary>
            /// The time field must be numeric, and day, month and year must be integers. Any
            /// failure returns null with no partial message.
            /// </summary>
            public virtual IMessage Construct(Telegram telegram)
            {
                // Exactly 6 fields are required: time, day, month, year and two zone fields that
                // are ignored.
                if (telegram.NmrItem != 6)
                {
                    return null;
                }
                ZDAMessage message = new ZDAMessage();
                message.Talker = telegram.Talker;
                if (!telegram.OKForNumber(0))
                {
                    return null;
                }
                // The decimal count of the time field is kept so output uses the same precision.
                // For example, "123519.50" gives TimeDP 2.
                message.TimeDP = telegram[0].DP;
                double allSeconds = telegram[0].Number;
                // The time is in hhmmss.ss form. For example, 123519.5 gives 12 h, 35 min and 19.5
                // s.
                int hr = (int)(allSeconds / 10000.0);
                allSeconds -= hr * 10000.0;
                int min = (int)(allSeconds / 100.0);
                double sec = allSeconds - (min * 100.0);
                message.Time = new TimeOfDay(hr, min, sec);
                if (!telegram.OKForInteger(1) || !telegram.OKForInteger(2) || !telegram.OKForInteger(3))
                {
                    return null;
                }
                // The month number is cast straight to Month, for example 5 to the fifth member.
                message.Date = new Date(telegram[1].Integer, (Month)telegram[2].Integer, telegram[3].Integer);
                return message;
            }
            #endregion IMessageBuilder
        }
        #endregion Builder
    }
}
