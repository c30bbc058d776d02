/*
 * Static helpers for ASCII-only character tests and case mapping, string reshaping (splitting and
 * joining camel case, showing control characters, fixed-width padding, decimal-point alignment,
 * numeric format items), GDI+ text measuring and line splitting, XML serialization to files or
 * Bytes buffers, null-checked event firing and one lazily loaded icon. The character tests feed
 * RemoveCamelCase, and the padding, alignment and format helpers produce column text. The XML
 * loaders are layered: LoadFromDir calls LoadFromXML<T>, which calls the Type overload, which gets
 * its serializer from GetSerializer. Most failures come back as false, null or default(T), not as
 * exceptions. All members are static, and the only state is the cached icon.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using IXMETRA.IO;

namespace IXMETRA
{
    public static class Utility
    {
        #region Constants
        /// <summary>
        /// Holds only space, tab, CR and LF, so IsWhiteSpace returns false for every other Unicode
        /// space, such as the non-breaking space.
        /// </summary>
        public const string WhiteSpace  = " \t\r\n";
        /// <summary>
        /// Only the ten ASCII digits; IsDigit and PointDisplayEnd both search this string.
        /// </summary>
        public const string Numbers     = "0123456789";
        /// <summary>
        /// UpperAlpha and LowerAlpha are matched by position: ToUpper and ToLower map the letter at
        /// index i of one string to index i of the other, so both must keep the same order and
        /// length.
        /// </summary>
        public const string UpperAlpha  = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public const string LowerAlpha  = "abcdefghijklmnopqrstuvwxyz";
        #endregion

        #region String Testing
        /// <summary>
        /// Culture-sensitive and case-sensitive; the sign of the result gives the order, and null
        /// sorts before any string.
        /// </summary>
        public static int Compare(string one, string two)
        {
            return String.Compare(one, two);
        }

        /// <summary>
        /// The third argument turns on ignoreCase; the comparison stays culture-sensitive.
        /// </summary>
        public static int CompareNoCase(string one, string two)
        {
            return String.Compare(one, two, true);
        }

        /// <summary>
        /// Both paths get a trailing separator before being resolved, so "C:\a" and "C:\a\" compare
        /// as equal, ignoring case. Empty strings throw.
        /// </summary>
        public static int CompareDirectory(string dirOne, string dirTwo)
        {
            if (dirOne[dirOne.Length - 1] != Path.DirectorySeparatorChar)
                dirOne += Path.DirectorySeparatorChar;

            if (dirTwo[dirTwo.Length - 1] != Path.DirectorySeparatorChar)
                dirTwo += Path.DirectorySeparatorChar;

            // GetFullPath resolves relative paths against the current directory and collapses "."
            // and ".." segments, so "a\..\b" and "b" compare as equal.
            dirOne = Path.GetFullPath(dirOne);
            dirTwo = Path.GetFullPath(dirTwo);

            return CompareNoCase(dirOne, dirTwo);
        }
        #endregion

        #region String Manipulation
        public static string RemoveCamelCase(string text)
        {
            return RemoveCamelCase(text, ' ');
        }

        /// <summary>
        /// Inserts gap at case changes, for example "MyHTMLPage" becomes "My HTML Page"; only ASCII
        /// letters count as upper or lower case.
        /// </summary>
        public static string RemoveCamelCase(string text, char gap)
        {
            // Null and empty input come back unchanged.
            if (String.IsNullOrEmpty(text))
                return text;

            int         length = text.Length;
            StringBuilder removed = new StringBuilder();
            // There is at most one gap per character, so twice the length is enough to avoid
            // regrowth.
            removed.Capacity = 2 * length;

            // The loop writes each character one step late: it appends last only after looking at
            // current to decide on gaps, so the final character is appended after the loop.
            char        last        = text[0];
            bool        upperLast   = IsUpperAlpha(last);
            bool        lowerLast   = !upperLast && IsLowerAlpha(last);
            // Digits, spaces and punctuation all count as symbols, so "Page2Go" becomes "Page2
            // Go", and a capital after an existing space gets a second gap, giving "My  Page".
            bool        symbolLast  = !upperLast && !lowerLast;
            // upperCount is the length of the run of capitals that ends at last.
            int         upperCount  = upperLast ? 1 : 0;
            bool        gapLast     = false;

            for (int i = 1; i < length; ++i)
            {
                char        current         = text[i];
                bool        upperCurrent    = IsUpperAlpha(current);
                bool        lowerCurrent    = !upperCurrent && IsLowerAlpha(current);
                bool        symbolCurrent   = !upperCurrent && !lowerCurrent;

                // A lower-case letter after a run of capitals splits off the last capital, which
                // starts the next word.
                if (lowerCurrent && upperCount > 1)
                {
                    removed.Append(gap);
                }
                // gapLast was set in the previous pass, when last was current, so this gap goes in
                // just before that capital.
                if (gapLast)
                    removed.Append(gap);
                removed.Append(last);

                if (upperCurrent)
                    upperCount++;
                else
                    upperCount = 0;

                // A gap goes before a capital that follows a lower-case letter or a symbol.
                gapLast = upperCurrent && (lowerLast || symbolLast);

                last = current;
                upperLast = upperCurrent;
                lowerLast = lowerCurrent;
                symbolLast = symbolCurrent;
            }

            removed.Append(last);
            return removed.ToString();
        }

        /// <summary>
        /// Joins whitespace-separated words with each first letter capitalised: "hello big world"
        /// becomes "HelloBigWorld". Runs of whitespace add nothing.
        /// </summary>
        public static string CreateCamelCase(string text)
        {
            // A null text throws at IndexOfAny. Only each word's first letter is changed; the rest
            // stays as written, so "big WIDE" gives "BigWIDE".
            StringBuilder camel = new StringBuilder();
            char[] split = { ' ', '\r', '\n', '\t' };

            String upper;

            int start = 0;
            int index = text.IndexOfAny(split, start);
            while (index >= 0)
            {
                // Skips the empty word between two adjacent separators.
                if (index > start)
                {
                    upper = new string(text[start], 1);
                    // String.ToUpper uses the current culture, unlike the ASCII-only ToUpper
                    // below.
                    camel.Append(upper.ToUpper());
                    ++start;

                    camel.Append(text.Substring(start, index - start));
                }
                start = index + 1;
                // A separator in the last position ends the loop, leaving nothing for the tail
                // step.
                if (start < text.Length)
                {
                    index = text.IndexOfAny(split, start);
                }
                else
                {
                    index = -1;
                }
            }

            // Picks up the word after the last separator, or the whole text when there is no
            // separator.
            if (start < text.Length)
            {
                upper = new string(text[start], 1);
                camel.Append(upper.ToUpper());
                ++start;

                camel.Append(text.Substring(start));
            }

            return camel.ToString();
        }

        public static string ReplaceWhiteSpaceString(string text)
        {
            return ReplaceWhiteSpaceString(text, false);
        }

        /// <summary>
        /// Makes CR, LF and tab visible as &lt;cr&gt;, &lt;lf&gt; and &lt;tab&gt;; spaces are kept.
        /// </summary>
        public static string ReplaceWhiteSpaceString(string text, bool withQuote)
        {
            StringBuilder replaced = new StringBuilder();
            // The quotes only wrap the result; quotes inside the text are not escaped. For
            // example, "a\r\nb" with quotes gives "a<cr><lf>b" inside quotes.
            if (withQuote)
                replaced.Append('\"');
            char[] split = { '\r', '\n', '\t' };
            int start = 0;
            int index = text.IndexOfAny(split, start);
            while (index >= 0)
            {
                if (index > start)
                {
                    replaced.Append(text.Substring(start, index - start));
                }
                switch(text[index])
                {
                    case '\r':
                        replaced.Append("<cr>");
                        break;
                    case '\n':
                        replaced.Append("<lf>");
                        break;
                    case '\t':
                        replaced.Append("<tab>");
                        break;
                }

                start = index + 1;
                if (start < text.Length)
                    index = text.IndexOfAny(split, start);
                else
                    index = -1;
            }

            if (start < text.Length)
                replaced.Append(text.Substring(start));

            if (withQuote)
                replaced.Append('\"');

            return replaced.ToString();
        }
        #endregion

        #region Character Operations
        public static bool IsDigit(char ch)
        {
            return Numbers.IndexOf(ch) >= 0;
        }
        public static bool IsWhiteSpace(char ch)
        {
            return WhiteSpace.IndexOf(ch) >= 0;
        }
        /// <summary>
        /// Casting to byte keeps only the low 8 bits, so some non-ASCII characters fall into the 32
        /// to 126 range.
        /// </summary>
        public static bool IsPrintable(char ch)
        {
            // For example, U+0141 has low byte 65, so it counts as printable, while tab (9) does
            // not.
            byte b = (byte)ch;
            return b >= 32 && b <= 126;
        }

        public static char ToUpper(char ch)
        {
            // Only a to z change; accented letters come back as they are, whatever the culture.
            int index = LowerAlpha.IndexOf(ch);
	        if (index < 0)
		        return ch;
            else
		        return UpperAlpha[index];
        }

        public static char ToLower(char ch)
        {
		    int index = UpperAlpha.IndexOf(ch);
		    if (index < 0)
			    return ch;
		    else
			    return LowerAlpha[index];
        }

        public static bool IsUpperAlpha(char ch)
        {
            return UpperAlpha.IndexOf(ch) >= 0;
        }
        public static bool IsLowerAlpha(char ch)
        {
            return LowerAlpha.IndexOf(ch) >= 0;
        }
        public static bool IsAlpha(char ch)
        {
            return IsUpperAlpha(ch) || IsLowerAlpha(ch);
        }
        #endregion

        #region String from Char
        /// <summary>
        /// Pads after the text.
        /// </summary>
        public static String PaddedString(string text, int length)
        {
            return PaddedString(text, length, false);
        }

        /// <summary>
        /// Truncates or pads with spaces to exactly length characters; null or empty gives all
        /// spaces.
        /// </summary>
        public static String PaddedString(string text, int length, bool padBefore)
        {
            // A negative length throws, both here and in the Substring below.
            if (String.IsNullOrEmpty(text))
            {
                return new String(' ', length);
            }

            if (text.Length == length)
                return text;
            else if (text.Length > length)
            {
                return text.Substring(0, length);
            }
            else
            {
                // For example, "ab" padded to 5 with padBefore gives "   ab".
                int amount = length - text.Length;
                String space = new String(' ', amount);
                if (padBefore)
                {
                    return space + text;
                }
                else
                {
                    return text + space;
                }
            }
        }

        /// <summary>
        /// Index at which the integer part ends, used for decimal-point alignment: "12.5" gives 2,
        /// "42 kg" gives 2, and text with no digits gives its full length.
        /// </summary>
        public static int PointDisplayEnd(string text)
        {
            if (String.IsNullOrEmpty(text))
                return 0;

            // The last dot is used, so "1.2.3" gives 3; "-3" has no dot and gives 2, just after
            // its last digit.
            int index = text.LastIndexOf('.');
            if (index >= 0)
                return index;

            index = text.LastIndexOfAny(IXMETRA.Utility.Numbers.ToCharArray());
            if (index >= 0)
                return index + 1;

            return text.Length;
        }
        #endregion

        #region Draw String
        public static SizeF MeasureString(Graphics g, string text, Font font)
        {
            return g.MeasureString(text, font);
        }

        /// <summary>
        /// The float width from Graphics.MeasureString is widened to double; StringWidthF narrows
        /// it back.
        /// </summary>
        public static double StringWidth(Graphics g, string text, Font font)
        {
            return MeasureString(g, text, font).Width;
        }

        public static float StringWidthF(Graphics g, string text, Font font)
        {
            return (float)StringWidth(g, text, font);
        }
        public static void DrawString(Graphics g, string text, Font font, Brush brush, double x, double y)
        {
            g.DrawString(text, font, brush, (float)x, (float)y);
        }

        /// <summary>
        /// Splits into fixed chunks of a character count estimated from the whole string's average
        /// width, so proportional fonts may exceed maxWidth.
        /// </summary>
        public static List<string> ByteSplit(Graphics g, string text, int maxWidth, Font font)
        {
            List<String> result = new List<string>();
            if (String.IsNullOrEmpty(text))
                return result;

            // The measured width is cut to an int before it is used as the divisor.
            int width = (int)MeasureString(g, text, font).Width;

            int length = text.Length;
            // For example a 300-pixel, 60-character text at maxWidth 100 gives 20 characters per
            // chunk.
            int charsPer = (maxWidth * length) / width;
            // At least one character per chunk, so the loop below moves on even when maxWidth is
            // narrower than one average character.
            if (charsPer < 1)
                charsPer = 1;

            int remaining = length;
            int split = 0;
            int start = 0;
            // Emits full chunks and then any shorter tail: 60 characters at 20 per chunk give
            // three chunks, and 65 give three plus a 5-character tail.
            while (remaining >= charsPer)
            {
                result.Add(text.Substring(start, charsPer));
                ++split;
                start += charsPer;
                remaining -= charsPer;
            }
            if (remaining != 0)
            {
                result.Add(text.Substring(start));
            }
            return result;
        }
        /// <summary>
        /// Word-wraps at spaces, measuring each growing candidate line; a single word wider than
        /// maxWidth stays on its own line.
        /// </summary>
        public static List<string> TextSplit(Graphics g, string text, int maxWidth, Font font)
        {
            List<String> result = new List<string>();
            try
            {
                if (String.IsNullOrEmpty(text))
                    return result;

                // start is where the current line begins, index is the end of the next candidate
                // (a space or the text's end), and lastIndex is the length of the last candidate
                // that fitted, or 0 if none has.
                int start = 0;
                int index = text.IndexOf(' ');
                if (index < 0)
                    index = text.Length;

                int lastIndex = 0;
                while (index >= 0)
                {
                    int length = index - start;

                    int width = (int)MeasureString(g, text.Substring(start, length), font).Width;
                    // A candidate that fits exactly is emitted at once and the next line starts
                    // after its space; after that, index is below start, so lastIndex becomes 0.
                    if (width == maxWidth)
                    {
                        result.Add(text.Substring(start, length));
                        start = start + length + 1;
                    }
                    else if (width > maxWidth)
                    {
                        // With 10-pixel characters and maxWidth 40, "aa bb cc" gives "aa" (fits,
                        // lastIndex 2), "aa bb" (50, too wide, emit "aa"), then "bb" and "cc" the
                        // same way, giving three lines.
                        if (lastIndex == 0)
                        {
                            result.Add(text.Substring(start, length));
                            start = start + length + 1;
                        }
                        else
                        {
                            result.Add(text.Substring(start, lastIndex));
                            start = start + lastIndex + 1;

                            // Rescans from the new line start so the word that overflowed begins
                            // the next line.
                            index = start;
                        }
                    }
                    // Records how much of the line fits so far; it becomes 0 right after a line is
                    // emitted, because index is then not past start.
                    lastIndex = index > start ? index - start : 0;
                    // Once the candidate reaches the end of the text the loop stops and the rest
                    // is added as the last line.
                    if (index < text.Length)
                    {
                        index = text.IndexOf(' ', index + 1);
                        if (index < 0)
                            index = text.Length;
                    }
                    else
                        index = -1;
                }
                if (start < text.Length)
                {
                    result.Add(text.Substring(start));
                }
            }
            catch(Exception)
            {
            }
            return result;
        }

        public static string CreateFormatString(int index, int dp)
        {
            // A negative front selects the standard fixed-point form.
            return CreateFormatString(index, -1, dp, false);
        }

        public static string CreateFormatString(int index, int front, int dp)
        {
            return CreateFormatString(index, front, dp, true);
        }

        /// <summary>
        /// Builds a composite format item: (0,2) gives "{0:f2}", (0,3,2) gives "{0:000.00}", and
        /// with no leading zeros (0,3,2,false) gives "{0,6:0.00}".
        /// </summary>
        public static string CreateFormatString(int index, int front, int dp, bool leadingZeros)
        {
            StringBuilder formatString = new StringBuilder();
            formatString.Append("{");
            formatString.Append(index.ToString());
            // With no front width and dp 0 or below, the result is just "{index}", with no format.
            if (front < 0)
            {
                if (dp > 0)
                {
                    formatString.Append(String.Format(":f{0}", dp));
                }
            }
            else
            {
                if (leadingZeros)
                {
                    formatString.Append(":");
                    // front 0 still writes one zero, so (0,0,2) gives "{0:0.00}". Zeros pad the
                    // integer part to front digits, and longer values still print in full.
                    formatString.Append('0', front > 1 ? front : 1);
                }
                else
                {
                    // The alignment width counts integer digits, the point and the decimals: 3 + 1
                    // + 2 = 6, right-aligned.
                    int size = front;
                    if (dp > 0)
                        size += dp + 1;
                    formatString.AppendFormat(",{0}:0", size);
                }
                if (dp > 0)
                {
                    formatString.Append(".");
                    formatString.Append('0', dp);
                }
            }
            formatString.Append("}");
            return formatString.ToString();
        }
        #endregion

        #region XML File IO
        /// <summary>
        /// Creates the target directory if needed and overwrites any existing file; all failures
        /// give false.
        /// </summary>
        public static bool WriteToXML(string path, object obj)
        {
            // obj.GetType() runs before the try, so a null obj throws here and does not return
            // false.
            XmlSerializer xmlSerializer = GetSerializer(obj.GetType());
            if (xmlSerializer == null)
                return false;

            FileStream fs = null;
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                fs = new FileStream(path, FileMode.Create);
                xmlSerializer.Serialize(fs, obj);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // Runs on both success and failure; a serialization that fails after the file was
                // created leaves it partly written.
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Returns null on any error, so a missing file and a corrupt file look the same.
        /// </summary>
        public static object LoadFromXML(string path, System.Type type)
        {
            XmlSerializer xmlSerializer = GetSerializer(type);
            if (xmlSerializer == null)
                return null;

            FileStream fs = null;
            try
            {
                // Opens for reading only; a missing path throws, and the catch below turns that
                // into null.
                fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                return xmlSerializer.Deserialize(fs);
            }
            catch (Exception)
            {
                return null;
            }
            finally
            {
                if (fs != null)
                    fs.Close();
            }
        }

        /// <summary>
        /// Works like the file overload but serializes into the given Bytes through a BytesWriter;
        /// a null obj throws before the try.
        /// </summary>
        public static bool WriteToXML(Bytes bytes, object obj)
        {
            XmlSerializer xmlSerializer = GetSerializer(obj.GetType());
            if (xmlSerializer == null)
                return false;

            try
            {
                BytesStream bs = new BytesWriter(bytes);
                xmlSerializer.Serialize(bs, obj);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static object LoadFromXML(Bytes bytes, System.Type type)
        {
            XmlSerializer xmlSerializer = GetSerializer(type);
            if (xmlSerializer == null)
                return null;

            // Building the reader and deserializing sit in separate try blocks, and either failure
            // gives null.
            BytesStream bs;
            try
            {
                bs = new BytesReader(bytes);
            }
            catch (Exception)
            {
                return null;
            }
            try
            {
                return xmlSerializer.Deserialize(bs);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static T LoadFromXML<T>(string path)
        {
            object data = LoadFromXML(path, typeof(T));
            // For a value type T a failed load gives that type's default, for example 0 for int,
            // so failure cannot be told apart from a stored zero.
            if (data == null)
                return default(T);
            return (T)data;
        }

        public static T LoadFromXML<T>(Bytes bytes)
        {
            object data = LoadFromXML(bytes, typeof(T));
            if (data == null)
                return default(T);
            return (T)data;
        }

        public static IEnumerable<T> LoadFromDir<T>(string dir, string search)
        {
            // Files that fail to load are skipped.
            string[] ss = Directory.GetFileSystemEntries(dir, search);

            List<T> items = new List<T>();
            T t;
            // The entries also include subdirectories whose names match the pattern and are not
            // recursive; opening a directory fails, so it drops out like a bad file. All matches
            // are read before the list is returned.
            foreach (string s in ss)
            {
                t = LoadFromXML<T>(s);
                if (t != null)
                    items.Add(t);
            }
            return items;
        }

        /// <summary>
        /// Returns null if the type cannot be XML-serialized.
        /// </summary>
        public static XmlSerializer GetSerializer(System.Type type)
        {
            // A new serializer is built on every call; types that XmlSerializer rejects, such as
            // one with no parameterless constructor, make the constructor throw, and the catch
            // turns that into null.
            XmlSerializer xmlSerializer = null;
            try
            {
                xmlSerializer = new XmlSerializer(type);
            }
            catch (Exception)
            {
            }
            return xmlSerializer;
        }
        #endregion

        #region EventHandler
        public static void FireHandler(EventHandler handler, Object sender)
        {
            // Passes EventArgs.Empty, so handlers get no data.
            FireHandler(handler, sender, EventArgs.Empty);
        }

        public static void FireHandler<T>(EventHandler handler, Object sender, T data)
        {
            if (handler == null)
                return;
            // The data travels in ValueArgs<T> passed as plain EventArgs, so a handler must cast
            // to read it; the null check above avoids building args nobody will receive.
            EventArgs args = new ValueArgs<T>(data);
            FireHandler(handler, sender, args);
        }

        /// <summary>
        /// Exceptions from handlers are swallowed, so one failing subscriber does not stop the
        /// caller.
        /// </summary>
        public static void FireHandler(EventHandler handler, Object sender, EventArgs args)
	    {
		    if ( handler == null )
			    return;
            try
            {
		        // The handler runs as one multicast call, so an exception in one subscriber also
		        // skips those after it in the invocation list; only the caller is shielded.
		        handler(sender, args);
            }
            catch (Exception)
            {
            }
	    }
        #endregion

        #region Icon
        public static Icon AcclaimedIcon
        {
            get
            {
                // The icon is loaded on first access and cached in the static field; if the read
                // returns null, the next access tries again.
                if (acclaimedIcon == null)
                {
                    acclaimedIcon = ResxReader.ReadLocalIcon("Regular", "Acclaimed");
                }
                return acclaimedIcon;
            }
        }
        private static Icon acclaimedIcon;
        #endregion
    }
}
