/*
 * Models differential GNSS correction messages as a header plus a 1-based array of 24-bit data
 * words, and packs or unpacks bit fields that may cross word boundaries. Per-type classes decode a
 * received Message into typed values (SetFrom/SetFromMessage) or fill a Message from those values
 * (WriteToMessage/Encode), all going through Message's bit accessors. Writers must set Length
 * before any field, because setting it replaces every word with a blank one. Encode turns the
 * header and data words into printable bytes, six bits per byte, threading was29/was30 through
 * every Word.Encode call so each word's encoding depends on the one before.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using IXMETRA.Coord;
using IXMETRA.GNSS;

namespace IXMETRA.IO.RTCM
{
    /// <summary>
    /// Bit positions run from 1 to 24 within a word and words are numbered from 1, so word N lives
    /// in word[N - 1]; the array length always follows header.length.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Holds ident, station ID, zCount, sequence, length (data-word count) and health, read and
        /// written directly by the type classes.
        /// </summary>
        Header header;
        /// <summary>
        /// Null when the message has no data words; otherwise it has exactly header.length entries.
        /// </summary>
        Word[] word;

        // Constructors
        public Message()
        {
            header = new Header();
        }
        /// <summary>
        /// A header must exist before Copy runs, since Copy writes into it rather than replacing
        /// it.
        /// </summary>
        public Message(Message message)
        {
            header = new Header();
            Copy(message);
        }

        public void Reset()
        {
            header.Reset();
            word = null;
        }
        /// <summary>
        /// The header is copied first so that header.length already holds the source's word count
        /// when the array is sized. Each Word is rebuilt through its copy constructor, so this
        /// message does not share Word objects with the source.
        /// </summary>
        public void Copy(Message message)
        {
            header.Copy(message.header);
            if (message.word == null) { word = null; return; }
            int words = header.length;
            word = new Word[words];
            for (int i = 0; i < words; i++)
                word[i] = new Word(message.word[i]);
        }

        // Properties (broken out for serializing)
        public Header Header { get { return header; } set { SetHeader(value); } }
        /// <summary>
        /// Both properties route through SetHeader, so assigning a header also discards the current
        /// words and allocates blank ones sized from that header.
        /// </summary>
        public Header TheHeader { get { return header; } set { SetHeader(value); } }
        /// <summary>
        /// The assigned Header object is stored as is, not copied; later edits to it through either
        /// reference show up in this message.
        /// </summary>
        private void SetHeader(Header value)
        {
            header = value;
            int words = header.length;
            if (words == 0) { word = null; return; }
            word = new Word[words];
            for (int i = 0; i < words; i++)
                word[i] = new Word();
        }
        /// <summary>
        /// Setting Length throws away all existing word contents, including any fields already
        /// written. Type classes therefore set Length first and then write their fields; zero
        /// leaves no words at all.
        /// </summary>
        public int Length
        {
            set { header.length = value; if (value == 0) { word = null; return; } 
                word = new Word[value]; for (int i = 0; i < value; i++) word[i] = new Word(); }
            get { return header.length; }
        }

        // Misc
        public bool SetWord(int index, uint value)
        { 
            // The index is 1-based, matching the bit accessors; 0 or anything above header.length
            // is rejected with false and nothing is written.
            if (index < 1 || index > header.length) return false;
            word[index - 1] = new Word(value);
            return true;
        }

        // Sender object can use this
        public void SetType(int type)
        {
            header.ident = type;
        }
        
        // Access information, based on Word and Msg index
        // Words start at 1, start index at 1, width in bits w/ values between 32 and 1
        public void SetSInt(int value, int word, int start, int width)
        {
           // The signed value is written in two's-complement form: casting -5 to uint leaves the
           // low 'width' bits as the field's negative pattern.
           if (width > 32) return;
           SetTrueUInt((uint)value, word, start, width);
        }
        public void SetUInt(int value, int word, int start, int width)
        {
            if (width > 32) return;
            SetTrueUInt((uint)value, word, start, width);
        }
        /// <summary>
        /// Works for widths from 1 to 32; width 0 would index Mask[-1]. Example with width 8 and
        /// raw field 0xF0: the sign bit 0x80 is set, so the high 24 bits are filled with ones and
        /// the result is -16, while 0x70 returns 112 unchanged.
        /// </summary>
        public int GetSInt(int iWord, int start, int width)
        {
            if (width > 32) return 0;

            // Get the true unsigned 32 bit number using GetTrueUInt
            uint us = GetTrueUInt(iWord, start, width);

            // Check if negative (if sign bit is high)
            // The sign bit is width - 1, which corresponds to the mask for 'width' minus the mask for 'width' - 1
            uint s = Word.Mask[width] - Word.Mask[width - 1];
            if ((us & s) != s)
                return (int)us;

            // Negative - by putting in 1s where appropriate for the known unused bits above 'width'
            // We know bits 'width' - 1 ... 0 are used
            // Bits 31 ... width are now unused starting with us(width)

            // Turn field into signed 32 bit integer by OR'ing in 1s into unused high bits
            // .net int is 32 bits [int32], so we can set the unused bits as long as we know
            // the initial number was negative, by noting its sign bit.
            // We have detected the sign bit above, by comparing it to us (mask width).
            // Set the rest of the higher bits - bits 31 ... width of an int32 to 1s,
            // by taking the complement of the mask of width.
            return (int)us | ~(int)Word.Mask[width];
        }
        /// <summary>
        /// With width 32, raw values at or above 2^31 come back negative because of the cast to
        /// int.
        /// </summary>
        public int GetUInt(int word, int start, int width)
        {
            return (int)GetTrueUInt(word, start, width);
        }
        /// <summary>
        /// A field that fits in one word is read directly. Otherwise the first part runs from
        /// 'start' to bit 24 of word iWord and the rest is the top of the next word. Example for
        /// Type3 Y at word 2, bit 9, width 32: width1 = 16 and width2 = 16, so word 2 bits 9..24
        /// are shifted up 16 and OR'd with word 3 bits 1..16.
        /// </summary>
        public uint GetTrueUInt(int iWord, int start, int width)
        {
            if (width > 32) return 0;
            int end = start + width - 1;
            if (end <= 24)
                return word[iWord - 1].GetUInt(start, width);
            // Bits taken from the current word; width2 is what remains for the next word.
            int width1 = 24 - start + 1;
            int width2 = width - width1;
            uint p1 = word[iWord - 1].GetUInt(start, width1);
            uint p2 = word[iWord].GetUInt(     1,  width2);
            return ((p1 << width2) | p2) & Word.Mask[width];
        }
        /// <summary>
        /// This mirrors GetTrueUInt with the width names swapped: width2 is the part in the current
        /// word and width1 the part in the next. The high bits go at the end of word iWord and the
        /// low width1 bits start at bit 1 of the following word.
        /// </summary>
        public void SetTrueUInt(uint value, int iWord, int start, int width)
        {
            if (width > 32) return;
            int end = start + width - 1;
            if (end <= 24) 
            {
                word[iWord - 1].SetUInt(value, start, width);
                return;
            }
            // Example: start 17 and width 32 give width2 = 8 and width1 = 24, so the top 8 bits
            // fill bits 17..24 and the low 24 bits fill the next word entirely.
            int width2 = 24 - start + 1;
            int width1 = width - width2;
            uint p2 = value & Word.Mask[width1];
            uint p1 = (value >> width1) & Word.Mask[width2];
            word[iWord - 1].SetUInt(p1, start, width2);
            word[iWord    ].SetUInt(p2, 1,     width1);
        }

        // Same as above, but after getting the unsigned integer, increments iWord, start appropriately
        public int GetSIntAndIncrement(ref int word, ref int start, int width)
        {
            int i = GetSInt(word, start, width);
            Increment(ref word, ref start, width);
            return i;
        }
        public int GetUIntAndIncrement(ref int word, ref int start, int width)
        {
            int i = GetUInt(word, start, width);
            Increment(ref word, ref start, width);
            return i;
        }

        /// <summary>
        /// Hides object.GetType: called on a Message-typed reference it returns the message ident
        /// (e.g. 1, 3, 16) and not a runtime Type.
        /// </summary>
        public int GetType()
        {
            return header.ident;
        }

        /// <summary>
        /// Starts the was29/was30 chain from false; use the other overload to carry those two flags
        /// across consecutive messages.
        /// </summary>
        public bool Encode(Bytes bytes, bool addCR, bool addLF)
        {
            bool was29 = false;
            bool was30 = false;
            return Encode(ref was29, ref was30, bytes, addCR, addLF);
        }
        /// <summary>
        /// The output is the preamble word, the header word, then header.length data words, each
        /// sent through Word.Encode and emitted as five bytes. The was29/was30 flags are updated by
        /// each Word.Encode and handed to the next, so the words must be encoded in this order.
        /// </summary>
        public bool Encode(ref bool was29, ref bool was30, Bytes bytes, bool addCR, bool addLF)
        {
            // Get rid of current contents
            bytes.Empty();
            // Five output bytes per word for the data words plus the two header words, plus one
            // spare byte.
            bytes.Reserve(5 * (header.length + 2) + 1);

            // Preamble
            Word p = new Word();
            // The first word holds the fixed preamble value in bits 1..8, the 6-bit message ident
            // in bits 9..14 and the 10-bit station ID in bits 15..24.
            p.SetUInt(102, 1, 8);
            p.SetUInt(header.ident, 9, 6);
            p.SetUInt(header.stationID, 15, 10);

            // Header  
            Word h = new Word();
            // zCount is converted into 0.6 units, with 0.1 added so floating-point error cannot
            // drop a count. Example: zCount 1.2 gives (1.3 / 0.6) = 2.16, so 2, where 1.2 / 0.6
            // could truncate to 1. The second word then holds zc (13 bits), sequence (3), length
            // (5) and health (3).
            int zc = (int)((header.zCount + 0.1) / 0.6);
            h.SetUInt(zc, 1, 13);
            h.SetUInt(header.sequence, 14, 3);
            h.SetUInt(header.length, 17, 5);
            h.SetUInt(header.health, 22, 3);

            AddBits(bytes, p.Encode(ref was29, ref was30));
            AddBits(bytes, h.Encode(ref was29, ref was30));

            // Now the rest of the bits
            for (int i = 0; i < header.length; i++)
                AddBits(bytes, word[i].Encode(ref was29, ref was30));

            if (addCR) bytes.Add('\r');
            if (addLF) bytes.Add('\n');
            return true;
        }
        /// <summary>
        /// Splits the low 30 bits that Word.Encode returns into five 6-bit groups, lowest bits
        /// first, and adds 0x40 to each so every byte falls between 0x40 and 0x7F.
        /// </summary>
        private void AddBits(Bytes bytes, uint bits)
        {
            bytes.Add((byte)(((bits >> 0*6) & Word.Mask[6]) + 0x40));
            bytes.Add((byte)(((bits >> 1*6) & Word.Mask[6]) + 0x40));
            bytes.Add((byte)(((bits >> 2*6) & Word.Mask[6]) + 0x40));
            bytes.Add((byte)(((bits >> 3*6) & Word.Mask[6]) + 0x40));
            bytes.Add((byte)(((bits >> 4*6) & Word.Mask[6]) + 0x40));
        }

        // Helper function to increment the next field
        public static void Increment(ref int word, ref int start, int width)
        {
            // 'end' is the first bit after the field. A field that ends at bit 23 leaves end = 24;
            // without the special case 24 / 24 would move to the next word with start 0, when the
            // next field actually begins at bit 24 of the same word.
            int end = start + width; // Ending bit + 1
            if (end == 24) { start = end; return; }
            // Otherwise the overflow carries into the next word. Example: start 17, width 8 gives
            // 25, so the word goes up by one and start becomes 1; start 13, width 8 gives 21 and
            // stays in the same word.
            word = word + (start + width) / 24;
            start = (start + width) % 24;
        }
        /// <summary>
        /// Position p in start..end is tested against bit (end - p) of 'flag', so with end 24
        /// position 1 is bit 23 and position 24 is bit 0. Returns the first position from 'start'
        /// on whose bit is set, or -1 if none. Example: with only bit 21 set and start 1, the scan
        /// returns 24 - 21 = 3.
        /// </summary>
        public static int GetNextFlag(int flag, int start, int end)
        {
            int width = end - start;
            uint mask = (uint)1 << width;
            for (int i = width; i >= 0; i--)
            {
                if ((flag & mask) == mask) 
                    return end - i;
                mask >>= 1;
            }
            return -1;
        }
    }

    /// <summary>
    /// Base for the typed messages: a fixed ident and description, plus the header captured by a
    /// successful decode.
    /// </summary>
    public class MessageType
    {
        public Header TheHeader;
        // Constructor
        int type;
        string desc;
        public MessageType(int _type, string _desc) { type = _type; desc = _desc; }

        public int TheType { get { return type; } }
        public string TheDesc { get { return desc; } } 

        /// <summary>
        /// Two messages count as the same only when both have no header, or when their headers
        /// agree on sequence and zCount; a null argument or a header on just one side counts as
        /// different.
        /// </summary>
        public bool IsDifferent(MessageType type)
        {
            if (type == null) return true;
            if (TheHeader == null && type.TheHeader == null) return false;
            if (TheHeader == null || type.TheHeader == null) return true;
            if (TheHeader.sequence != type.TheHeader.sequence) return true;
            if (TheHeader.zCount != type.TheHeader.zCount) return true;
            return false;
        }
    }

    /// <summary>
    /// Carries a single user code spread across the header health field and the one data word.
    /// </summary>
    public class Type59 : MessageType
    {
        public int Usercode;
        
        public static int Type = 59;
        public static string Desc = "Lorlerix DPX Enable & Keep Alive";

        public Type59() : base(Type, Desc) { Zero(); }
        public void Zero() { Usercode = 0; }
        /// <summary>
        /// Succeeds only for ident 59 whose first 8 data bits equal 6.
        /// </summary>
        public bool SetFrom(Message message)
        {
            if (message.GetType() != Type) return false;
            try
            {
                Zero();
                int type = message.GetUInt(1, 1, 8);
                if (type != 6) return false;

                // The health value supplies the code's upper bits (shifted up 16) and word 1 bits
                // 9..24 supply the lower 16. Example: health 2 and low field 0x0010 give
                // 0x00020010.
                int health = message.TheHeader.health;
                int health1 = health << 16;

                int health2 = message.GetUInt(1, 9, 16);
                int usercode = health1 | health2;
                Usercode = usercode;

                TheHeader = message.TheHeader;
            }
            catch (Exception) { Zero(); return false; }
            return true;
        }
        /// <summary>
        /// Reverse of SetFrom: the type byte goes in word 1 bits 1..8, usercode &gt;&gt; 16 goes
        /// into the header health, and the low 16 bits go in word 1 bits 9..24.
        /// </summary>
        public void WriteToMessage(Message message)
        {
            message.SetType(Type);
            // Must come before the SetUInt calls, since setting Length allocates blank words.
            message.Length = 1;
            int type = 6;

            message.SetUInt(type, 1, 1, 8);
            int usercode = Usercode;

            // Put the high 16 into the health
            int health1 = usercode >> 16;
            message.TheHeader.health = health1;

            int health2 = usercode;
            message.SetUInt(health2, 1, 9, 16);
        }
    }

    /// <summary>
    /// Per-satellite pseudorange corrections, packed three satellites to every five words at 40
    /// bits each.
    /// </summary>
    public class Type1 : MessageType
    {
        // [DGPS Correction Parameters Type 1]
        public class SV
        {
            public PRN prn;
            /// <summary>
            /// With sf false a raw count is worth 0.02 m; with sf true it is worth 0.32 m.
            /// </summary>
            public bool sf; // Scaling factor (0 - 0.02m,  1 - 0.32m)
            public double prc; // 0.02 or 0.32 according to SF
            public double rate; // 0.002 or 0.032 according to SF
            public int udre;
            public int iode;

            public GPSTime when;
        }
        public static int Type = 1;
        public static string Desc = "Differential Type1 Correction";

        /// <summary>
        /// Filled by SetFrom or AddSV; WriteToMessage encodes it in list order.
        /// </summary>
        List<SV> sv;
        bool isValid;

        public Type1(Message message) : base(Type, Desc) { SetFrom(message); }
        public Type1() : base(Type, Desc) { Zero(); }

        public bool    IsValid { get { return isValid; } }
        public virtual void Zero() { isValid = false; sv = new List<SV>(); }
        /// <summary>
        /// Idents 1, 9 and 44 are all decoded with the Type1 layout. A satellite with an invalid
        /// PRN is left out without failing the decode, so IsValid can be true for a partial list.
        /// Any exception clears the list and returns false.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            try
            {
                Zero();
                Header h = message.Header;
                int t = h.ident;
                if (t != Type1.Type && t != Type9.Type && t != Type44.Type) return false;
                if (t == Type9.Type || Type44.Type == t) t = Type1.Type;

                // Assume caller excepts partial valids
                // Basically each pair of words has 3 sets of 5 byte corrections, followed by 8 bits
                int words = h.length;
                // 40 bits per satellite over 24-bit words gives words * 3 / 5 satellites, rounded
                // down so the 8- or 16-bit filler adds none. Example: 4 words give 12 / 5 = 2
                // satellites, and 5 words give 3.
                int sets = ((words * 3) / 5);
                GPSTime now = GPSTime.Now;
                // The header time is resolved against the current GPS time, and every decoded
                // satellite is stamped with that single time.
                GPSTime when = h.GetGPSTime(now);

                // Inside each five-word group the three satellites begin at word 1 bit 1, word 2
                // bit 17 and word 4 bit 9 of the group, the same positions EncodeSV writes.
                for (int i = 0; i < sets; i++)
                {
                    switch (i % 3)
                    {
                        case 0: Decode(when, message, 1 + (i / 3) * 5, 1); break;
                        case 1: Decode(when, message, 2 + (i / 3) * 5, 17); break;
                        case 2: Decode(when, message, 4 + (i / 3) * 5, 9); break;
                    }
                }
                isValid = true;
            }
            catch (Exception) { Zero(); } // silent exception
            return isValid;
        }

        public void WriteToMessage(Message message)
        {
            message.SetType(Type);

            // The word count is the 40-bit satellites rounded up to whole words: 1 satellite takes
            // 2 words, 2 take 4, 3 take 5 and 4 take 7. Length is set before any encoding because
            // it clears the words.
            int nmr = sv.Count;

            // Need total words, padded so that 3 sets always appear
            // and we need 8 bit filler for the last one if not divisable by 3
            // (sets * 5) + 1 requirement
            int words = (sv.Count * 5 + 2) / 3;
            message.Length = words;

            // Encode by way of sets of 3 (15 bytes) of data
            // each is encoded as 
            // sv.StringCorrection(5 bytes)
            // sv.StringCorrection(5 bytes)
            // sv.StringCorrection(5 bytes)
            // until complete, then filler if necessary
            for (int i = 0; i < nmr; i++)
            {
                // Each group of three satellites begins five words on, so satellite i uses base
                // word (i / 3) * 5 + 1 and slot i % 3.
                int word = i / 3;
                EncodeSV(message, sv[i], word * 5 + 1, i % 3);
            }

            // Fill in 8 bit (1 byte)  trailer if not a full set of 15
            switch (nmr % 3)
            {
                // After one satellite in the last group, that satellite ends at bit 16 of the
                // group's second word, which is the final word, so bits 17..24 get a filler byte.
                // After two, the second satellite ends at bit 8 of the group's fourth word, so
                // bits 9..24 get 16 filler bits.
                case 1: message.SetUInt(0x55, words, 17, 8); break;
                case 2: message.SetUInt(0x5555, words, 9, 16); break;
                case 0: break; // nothing
            }
        }
        /// <summary>
        /// The scale flag is chosen from the value range: 32767 counts * 0.02 m = 655.34 m and 127
        /// counts * 0.002 = 0.254 are the most the fine scale can carry, so anything beyond either
        /// switches to the coarse scale.
        /// </summary>
        public void AddSV(PRN prn, double prc, double rate, int udre, int iode)
        {
            SV s = new SV();
            sv.Add(s);

            s.prn = prn;
            s.sf = (prc > 655.34 || prc < -655.34 || rate > 0.254 || rate < -0.254) ? true : false;
            s.prc = prc;
            s.rate = rate;
            s.udre = udre;
            s.iode = iode;
        }
        public SV GetSV(int i) { return sv[i]; }
        public int NmrSV { get { return sv.Count; } }
        /// <summary>
        /// Reads sf(1), UDRE(2), satellite ID(5), PRC(16, signed), rate(8, signed) and IODE(8),
        /// letting Increment carry the position into following words. Example for slot 1 from word
        /// 2 bit 17: the ID ends at bit 24, so PRC is read from word 3 bits 1..16.
        /// </summary>
        private bool Decode(GPSTime when, Message message, int word, int start)
        {
            SV s = new SV();
            bool sf = message.GetUIntAndIncrement(ref word, ref start, 1) == 1;
            int udre = message.GetUIntAndIncrement(ref word, ref start, 2);
            int id = message.GetUIntAndIncrement(ref word, ref start, 5);
            int prc = message.GetSIntAndIncrement(ref word, ref start, 16);
            int rate = message.GetSIntAndIncrement(ref word, ref start, 8);
            int iode = message.GetUIntAndIncrement(ref word, ref start, 8);

            s.prn  = new PRN(id);
            s.sf  = sf;
            // Example: raw PRC 100 is 2.0 m at the fine scale and 32.0 m at the coarse scale.
            s.prc  = prc * (sf ? 0.32 : 0.02);
            s.rate = rate * (sf ? 0.032 : 0.002);
            s.udre = udre;
            s.iode = iode;
            s.when = when;
            // The entry is built in full first but added only when its PRN is valid.
            if (!s.prn.IsValid) return false;

            sv.Add(s);
            return true;
        }
        // translate sv into data bits for transmission
        // type indicates we're going to encode 0-1, 2-3, 4-5
        private void EncodeSV(Message message, SV sv, int baseWord, int type)
        {
            // Values are divided by the same scale that Decode multiplies by. Example: PRC 1.234 m
            // at the fine scale is 61.7 counts, which Number.ClosestInt turns into an integer
            // count.
            double factor = (sv.sf ? 0.32 : 0.02);
            double rateFactor = (sv.sf ? 0.032 : 0.002);

            // Integralizes
            int prc = Number.ClosestInt(sv.prc / factor);
            int rate = Number.ClosestInt(sv.rate / rateFactor);

            switch (type % 3)
            {
                case 0: // type is 0, 1 in odd index files. Essentially 3 sets of data will encode
                    message.SetUInt(sv.sf ? 1 : 0, baseWord, 1, 1);
                    message.SetUInt(sv.udre, baseWord, 2, 2);
                    message.SetUInt(sv.prn.Value, baseWord, 4, 5);
                    message.SetSInt(prc, baseWord, 9, 16);
                    message.SetSInt(rate, baseWord + 1, 1, 8);
                    message.SetUInt(sv.iode, baseWord + 1, 9, 8);
                    break;
                case 1: // type is 2,3 in odd index files. Essentially 3 sets of data will encode
                    message.SetUInt(sv.sf ? 1 : 0, baseWord + 1, 17, 1);
                    message.SetUInt(sv.udre, baseWord + 1, 18, 2);
                    message.SetUInt(sv.prn.Value, baseWord + 1, 20, 5);
                    message.SetSInt(prc, baseWord + 2, 1, 16);
                    message.SetSInt(rate, baseWord + 2, 17, 8);
                    message.SetUInt(sv.iode, baseWord + 3, 1, 8);
                    break;
                case 2: // type is 4,5 in odd index files. Essentially 3 sets of data will encode
                    message.SetUInt(sv.sf ? 1 : 0, baseWord + 3, 9, 1);
                    message.SetUInt(sv.udre, baseWord + 3, 10, 2);
                    message.SetUInt(sv.prn.Value, baseWord + 3, 12, 5);
                    message.SetSInt(prc, baseWord + 3, 17, 16);
                    message.SetSInt(rate, baseWord + 4, 9, 8);
                    message.SetUInt(sv.iode, baseWord + 4, 17, 8);
                    break;
            }
        }
    }

    // Station position in ECEF, 0.01m resolution
    public class Type3 : MessageType
    {
        /// <summary>
        /// Metres, stored on the wire in 0.01 m counts.
        /// </summary>
        public ECEF Location;

        public static int Type = 3;
        public static string Desc = "Station ECEF";

        public Type3() : base(Type, Desc) { Zero(); }
        public void Zero() { Location = new ECEF(); }
        /// <summary>
        /// Needs ident 3 and exactly 4 words: three signed 32-bit fields fill the 96 bits, starting
        /// at word 1 bit 1, word 2 bit 9 and word 3 bit 17.
        /// </summary>
        public bool SetFrom(Message message)
        {
            if (message.GetType() != Type) return false;
            try
            {
                Header h = message.TheHeader;
                Zero();
                if (h.ident != Type || h.length != 4) return false;

                ECEF location = new ECEF();
                location.X = message.GetSInt(1, 1, 32) * 0.01;
                location.Y = message.GetSInt(2, 9, 32) * 0.01;
                location.Z = message.GetSInt(3, 17, 32) * 0.01;
                Location = location;

                TheHeader = message.TheHeader;
            }
            catch (Exception) { Zero(); return false; }
            return true;
        }
        public bool Encode(Message message)
        {
            return Encode(message, false);
        }
        /// <summary>
        /// Type 32 uses the same layout, so only the ident changes. Example: X = 1234567.89 m is
        /// written as 123456789 counts.
        /// </summary>
        public bool Encode(Message message, bool isType32)
        {
            message.SetType(isType32 ? 32 : 3);
            message.Length = 4;
            message.SetSInt(Number.ClosestInt(Location.X * 100.0), 1, 1, 32);
            message.SetSInt(Number.ClosestInt(Location.Y * 100.0), 2, 9, 32);
            message.SetSInt(Number.ClosestInt(Location.Z * 100.0), 3, 17, 32);
            return true;
        }
    }

    // Text message, one character per 8 bits
    public class Type16 : MessageType
    {
        /// <summary>
        /// Built from the 8-bit characters of every data word, with zero bytes left out.
        /// </summary>
        public string Text;

        public static int Type = 16;
        public static string Desc = "Type 16 Message";

        public Type16() : base(Type, Desc) { Zero(); }
        public void Zero() { Text = string.Empty; }
        public bool SetFrom(Message message)
        {
            return Decode(message);
        }
        private bool Decode(Message localMessage)
        {
            try
            {
                Zero();
                int type = localMessage.TheHeader.ident;
                if (type != Type) return false;

                Text = string.Empty;
                int words = localMessage.TheHeader.length;
                // Three characters per word, at bits 1, 9 and 17; e.g. 2 words give 6 characters.
                int chars = words * 3;
                for (int i = 0; i < chars; i++)
                {
                    switch (i % 3)
                    {
                        case 0: Decode(localMessage, 1 + i / 3, 1); break;
                        case 1: Decode(localMessage, 1 + i / 3, 9); break;
                        case 2: Decode(localMessage, 1 + i / 3, 17); break;
                    }
                }
                TheHeader = localMessage.TheHeader;
                return true;
            }
            catch (Exception) { Zero(); return false; }
        }
        private bool Decode(Message localMessage, int word, int start)
        {
            char c = (char)localMessage.GetUInt(word, start, 8);
            // Zero bytes, such as padding at the end of the last word, are not appended.
            if (c != 0) Text += c;
            return true;
        }
    }

    /// <summary>
    /// Per-satellite orbit (dX, dY, dZ) and clock (dT) corrections, 60 bits each and two satellites
    /// to every five words.
    /// </summary>
    public class Type44 : MessageType
    {
        public class SV
        {
            public PRN prn;
            public int iode;
            public double dX;
            public double dY;
            public double dZ;
            public double dT;
            
            public bool sfo; // Scaling factor for orbit
            public bool sfc; // Scaling factor for clock
        }

        /// <summary>
        /// SetFrom also accepts ident 1 messages and decodes them with this 60-bit layout.
        /// </summary>
        public static int Type = 44;
        public static string Desc = "Differential Type44 Ultra Correction";

        List<SV> sv;
        bool isValid;
        int stationID;
        GPSTime update;
        bool isPrimary;
        int subcode;

        public Type44(Message message) : base(Type, Desc) { SetFrom(message); }
        public Type44() : base(Type, Desc) { Zero(); }

        public bool IsValid { get { return isValid; } }
        public int NmrSV { get { return sv.Count; } }
        public SV GetSV(int i) { return sv[i]; }

        private bool IsPrimary   { get { return isPrimary; } }
        private int  Subcode     { get { return subcode; } }
        private int  StationID   { get { return stationID; } }
        private GPSTime Update { get { return update; } }

        public virtual void Zero() { isValid = false; sv = new List<SV>(); }
        /// <summary>
        /// Decodes in the same way as Type1.SetFrom: invalid PRNs are skipped, partial lists still
        /// count as valid, and an exception clears the list and returns false.
        /// </summary>
        public virtual bool SetFrom(Message message)
        {
            try
            {
                Zero();
                Header h = message.Header;
                int t = h.ident;
                if (Type1.Type != t && Type44.Type != t) return false;

                // Decode station info
                stationID = h.stationID;

                // SVs
                int words = h.length;
                // 60 bits per satellite over 24-bit words gives words * 2 / 5 satellites; e.g. 5
                // words give 2.
                int sets = ((words * 2) / 5);

                // Statioon info
                int flag = h.health;
                // Header health bit 0x04 clear marks a primary station; the low two bits plus 44
                // give a subcode from 44 to 47.
                isPrimary = !((flag & 0x04) == 0x04);
                subcode = (flag & 0x3) + 44;

                // The first satellite in each five-word group starts at bit 1 of the group's first
                // word and ends at bit 12 of its third, so the second starts at bit 13 of that
                // third word.
                for (int i = 0; i < sets; i++)
                    switch (i % 2)
                    {
                        case 0: Decode(message, 1 + (i / 2) * 5, 1); break;
                        case 1: Decode(message, 3 + (i / 2) * 5, 13); break;
                    }

                isValid = true;
            }
            catch (Exception) { Zero(); } // silent exception
            return isValid;
        }
        /// <summary>
        /// Field order is IODC(8), dX(11), satellite(5), sfo(1), dY(11), sfc(1), dZ(11), dT(12),
        /// for 60 bits in total.
        /// </summary>
        private bool Decode(Message message, int word, int start)
        {
            SV s = new SV();
            int iodc = message.GetUIntAndIncrement(ref word, ref start, 8);
            int dX = message.GetSIntAndIncrement(ref word, ref start, 11);
            int sat = message.GetUIntAndIncrement(ref word, ref start, 5);
            bool sfo = message.GetUIntAndIncrement(ref word, ref start, 1) == 1;
            int dY = message.GetSIntAndIncrement(ref word, ref start, 11);
            bool sfc = message.GetUIntAndIncrement(ref word, ref start, 1) == 1;
            int dZ = message.GetSIntAndIncrement(ref word, ref start, 11);
            int dT = message.GetSIntAndIncrement(ref word, ref start, 12);

            // sfo selects 1/32 m or 1/128 m per count for the position deltas; sfc selects 1/16 or
            // 1/128 for dT. Example: raw dX -100 with sfo clear gives -0.78125.
            double f0 = (sfo ? 0.03125  : 0.0078125);
            double f1 = (sfc ? 0.0625   : 0.0078125);

            s.prn  = new PRN(sat);
            s.iode = iodc;
            s.sfo  = sfo;
            s.sfc  = sfc;
            s.dX   = f0 * dX;
            s.dY   = f0 * dY;
            s.dZ   = f0 * dZ;
            s.dT   = f1 * dT;
            if (!s.prn.IsValid) return false;

            sv.Add(s);
            return true;
        }
    }

    /// <summary>
    /// One slot-indexed orbit correction, holding raw integer counts that are scaled only when
    /// read.
    /// </summary>
    public class UltraOrbit
    {
        PRN prn;
        Slot slot;
        int iode;
        int tb;
        int sf;
        int dX;
        int dY;
        int dZ;
        int rocX; // rate of change
        int rocY;
        int rocZ;
        /// <summary>
        /// Exactly one of PRN and Slot is set and the other is left Null, so IsGPS and IsGlonass
        /// follow the constructor that was used.
        /// </summary>
        public UltraOrbit(PRN _prn) { prn = _prn; slot = Slot.Null; }
        public UltraOrbit(Slot _slot) { prn = PRN.Null; slot = _slot; }

        public void SetDelta(int x, int y, int z) { dX = x; dY = y; dZ = z; }
        public void SetRoC(int x, int y, int z) { rocX = x; rocY = y; rocZ = z; }

        public int SF { get { return sf; } set { sf = value; } }
        public int IODE { get { return iode; } set { iode = value; } }
        public int Tb { get { return tb; } set { tb = value; } }
        public bool IsGPS { get { return prn.IsValid; } }
        public bool IsGlonass { get { return slot.IsValid(); } }

        public PRN PRN { get { return prn; } }
        public Slot Slot { get { return slot; } }

        /// <summary>
        /// Uses the same scales as Type44 orbits: 1/128 when sf is 0, otherwise 1/32. Example: dX
        /// 64 reads as 0.5, or 2.0 when sf is 1.
        /// </summary>
        public double DX { get { return (double)dX / ((sf == 0) ? 128.0 : 32.0); } }
        public double DY { get { return (double)dY / ((sf == 0) ? 128.0 : 32.0); } }
        public double DZ { get { return (double)dZ / ((sf == 0) ? 128.0 : 32.0); } }
        /// <summary>
        /// Rates of change are in units of 1/8192; e.g. raw 16 reads as about 0.00195.
        /// </summary>
        public double RoCX { get { return (double)rocX / (double)(1 << 13); } }
        public double RoCY { get { return (double)rocY / (double)(1 << 13); } }
        public double RoCZ { get { return (double)rocZ / (double)(1 << 13); } }
    }
    /// <summary>
    /// One clock correction for a PRN or slot; Delta, SF and Tb are kept raw and not scaled here.
    /// </summary>
    public class UltraClock
    {
        PRN prn;
        Slot slot;
        int delta;
        int sf;
        int iode;

        public UltraClock(PRN _prn) { prn = _prn; slot = Slot.Null; }
        public UltraClock(Slot _slot) { prn = PRN.Null; slot = _slot; }

        public bool IsGPS { get { return prn.IsValid; } }
        public bool IsGlonass { get { return slot.IsValid(); } }
        public PRN PRN { get { return prn; } }
        public Slot Slot { get { return slot; } }

        public int Delta { get { return delta; } set { delta = value; } }
        public int SF { get { return sf; } set { sf = value; } }
        public int IODE { get { return iode; } set { iode = value; } }
        public int Tb { set; get; }
    }

    /// <summary>
    /// Orbit corrections listed by a 24-bit slot mask, decoded into UltraOrbit entries in slot
    /// order.
    /// </summary>
    public class Type48 : MessageType
    {
        public static int Type = 48;
        public static string Desc = "Differential Type48 Ultra Correction";

        List<UltraOrbit> orbits;
        int version;
        int source;
        bool healthy;
        int stationID;
        GPSTime when;
        bool isValid;

        public Type48() : base(Type, Desc) { orbits = new List<UltraOrbit>(); Reset(); }
        public Type48(Message mess) : base(Type, Desc) { orbits = new List<UltraOrbit>(); SetFromMessage(mess); }

        /// <summary>
        /// The body starts with version(2), source(2), reserved(4) and mask(24), the mask ending at
        /// bit 8 of word 2. Only version 0 is decoded: any other version returns false with
        /// stationID, time, version and health already filled in.
        /// </summary>
        public bool SetFromMessage(Message message)
        {
            Reset();
            try
            {
                Header h = message.Header;
                if (h.ident != Type) return isValid;
                int word = 1; int start = 1; // current position in encoding
                stationID = h.stationID;
                when = h.GPSTime;
                version = message.GetUIntAndIncrement(ref word, ref start, 2);
                healthy = h.health == 0;
                if (version != 0) return false; // only know how to decode version 0

                source = message.GetUIntAndIncrement(ref word, ref start, 2);
                int reserved = message.GetUIntAndIncrement(ref word, ref start, 4);
                int mask = message.GetUIntAndIncrement(ref word, ref start, 24);

                // Review the mask and decode the following strings based on the masked slots
                int flagIx = 0;
                // Each set bit in the mask, taken from position 1 upward, is one 65-bit orbit
                // record, and at most 8 are read. Passing flagIx + 1 resumes the search just after
                // the slot already found.
                for (int i = 0; i < 8; i++) // Max of 8 sets of orbits per mask
                {
                    flagIx = Message.GetNextFlag(mask, flagIx + 1, 24);
                    if (flagIx < 0) break; // no more slots in the mask
                    Slot slot = new Slot(flagIx);

                    // All fields are read before the slot check, so an invalid slot still advances
                    // the bit position and the next record stays aligned.
                    int tb = message.GetUIntAndIncrement(ref word, ref start, 7);
                    int deltaX = message.GetSIntAndIncrement(ref word, ref start, 13);
                    int deltaY = message.GetSIntAndIncrement(ref word, ref start, 13);
                    int deltaZ = message.GetSIntAndIncrement(ref word, ref start, 13);
                    int rocX = message.GetSIntAndIncrement(ref word, ref start, 6);
                    int rocY = message.GetSIntAndIncrement(ref word, ref start, 6);
                    int rocZ = message.GetSIntAndIncrement(ref word, ref start, 6);
                    int sf = message.GetUIntAndIncrement(ref word, ref start, 1);

                    // Now process the orbit, if possible
                    if (slot.IsValid())
                    {
                        UltraOrbit o = new UltraOrbit(slot);
                        o.SetDelta(deltaX, deltaY, deltaZ);
                        o.SetRoC(rocX, rocY, rocZ);
                        o.SF = sf; 
                        o.Tb = tb;

                        orbits.Add(o);
                    }
                }

                isValid = true;
            }
            catch (Exception ) { isValid = false; }
            return isValid;
        }
        /// <summary>
        /// Puts every field back to its sentinel (-1, false or GPSTime.Zero) and empties the orbit
        /// list without replacing it.
        /// </summary>
        public void Reset()
        {
            isValid = false;
            version = -1;
            source = -1;
            healthy = false;
            stationID = -1;
            when = GPSTime.Zero;
            orbits.Clear();
        }
        public bool IsValid { get { return isValid; } }
        public int NmrSV { get { return orbits.Count; } }
        public UltraOrbit GetOrbit(int i) { return orbits[i]; }
        public GPSTime When { get { return when; } }
        public int Version { get { return version; } }
        public int Source { get { return source; } }
        public bool IsHealthy { get { return healthy; } }
        public int StationID { get { return stationID; } }
    }

    /// <summary>
    /// Clock corrections listed by a 24-bit slot mask, 21 bits per clock, decoded into UltraClock
    /// entries.
    /// </summary>
    public class Type49 : MessageType
    {
        public static int Type = 49;
        public static string Desc = "Differential Type49 Ultra Correction";

        List<UltraClock> clocks;
        int version;
        int source;
        bool healthy;
        int stationID;
        GPSTime when;
        bool isValid;

        public Type49() : base(Type, Desc) { clocks = new List<UltraClock>(); Reset(); }
        public Type49(Message mess) : base(Type, Desc) { clocks = new List<UltraClock>(); SetFromMessage(mess); }

        /// <summary>
        /// Starts with the same 32 bits as Type48 but decodes any version. Clocks are read as long
        /// as the current word is within the header length and mask positions remain.
        /// </summary>
        public bool SetFromMessage(Message message)
        {
            Reset();
            try
            {
                Header h = message.Header;
                if (h.ident != Type) return isValid;
                int word = 1; int start = 1; // current position in encoding
                stationID = h.stationID;
                when = h.GPSTime;
                version = message.GetUIntAndIncrement(ref word, ref start, 2);
                healthy = h.health == 0;
                source = message.GetUIntAndIncrement(ref word, ref start, 2);
                int reserved = message.GetUIntAndIncrement(ref word, ref start, 4);
                int mask = message.GetUIntAndIncrement(ref word, ref start, 24);

                // Review the mask and decode the following strings based on the masked slots
                int length = h.length;
                // 'flag' is a mask position from 1 to 24, with position p stored in bit 24 - p, as
                // in GetNextFlag.
                int flag = 0;
                while (word <= length && flag < 24)
                {
                    flag++;
                    // loop through the mask looking for the set bits
                    bool found = false;
                    // The scan resumes one position past the previous slot and moves down through
                    // lower bits until it finds a set one.
                    uint mask1 = (uint)1 << (24 - flag);
                    while (!found)
                    {
                        if ((mask & mask1) == mask1) found = true;
                        else { flag++; mask1 >>= 1; }
                    }
                    Slot slot = new Slot(flag);

                    // Tb(7), delta(13, signed) and sf(1) are read before the slot check so the bit
                    // position advances even for slots that are not kept.
                    int tb = message.GetUIntAndIncrement(ref word, ref start, 7);
                    int delta = message.GetSIntAndIncrement(ref word, ref start, 13);
                    int sf = message.GetUIntAndIncrement(ref word, ref start, 1);

                    // Now process the clock, if possible
                    if (slot.IsValid())
                    {
                        UltraClock c = new UltraClock(slot);
                        c.Delta = delta; c.SF = sf;
                        c.Tb = tb;
                        clocks.Add(c);
                    }
                }
                isValid = true;
            }
            catch (Exception) { isValid = false; }
            return isValid;
        }
        /// <summary>
        /// Puts every field back to its sentinel and empties the clock list, as Type48.Reset does.
        /// </summary>
        public void Reset()
        {
            isValid = false;
            version = -1;
            source = -1;
            healthy = false;
            stationID = -1;
            when = GPSTime.Zero;
            clocks.Clear();
        }
        public bool IsValid { get { return isValid; } }
        public int NmrSV { get { return clocks.Count; } }
        public UltraClock GetClock(int i) { return clocks[i]; }
        public GPSTime When { get { return when; } }
        public int Version { get { return version; } }
        public int Source { get { return source; } }
        public bool IsHealthy { get { return healthy; } }
        public int StationID { get { return stationID; } }
    }

}
