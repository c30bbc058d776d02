/*
 * Parses a text reply message: drops the first four payload bytes, splits the rest into lines at
 * newline characters, keeps the trimmed first line as Response and flags the reply as XML when it
 * contains an XML declaration. GetXML extracts the XML body from the joined lines on its first
 * call and caches it in xmlContent until the next Zero.
 */
namespace Lorlerix.Device.VeltaVel
{
    using System;
    using Lorlerix.API;

    public class Reply : GPSInfo, IWelterexInfo
    {
        public static string Type = "REPLY";
        public static int Ident = 9998;

        string[] theArray;
        string response;
        string xmlContent;

        public Reply():base(Ident, Type, Type)
        {
            Zero();
        }

        public void Zero()
        {
            response = string.Empty;
            xmlContent = null;
            IsXML = false;
        }

        public virtual bool SetFrom(Message message)
        {
            Zero();
            try
            {
                var data = message.Data;
                // The four leading bytes are removed before the text is read, so they never appear
                // in Response or in the lines.
                data.RemoveFront(4);
                string text = data.DirectString();
                // Splitting on '\n' alone leaves any '\r' at line ends; Trim strips it from
                // Response, but GetLine returns lines unchanged.
                theArray = text.Split(new char[] { '\n' });
                IsXML = text.IndexOf("<?xml") >= 0;
                int n = theArray.Length;
                if (n < 1 && !IsXML)
                {
                    return false;
                }
                response = theArray[0].Trim();
            }
            catch (Exception)
            {
                Zero();
                return false;
            }

            return true;
        }

        /// <summary>
        /// theArray is set only by SetFrom, so NmrLine and GetLine need a prior SetFrom.
        /// </summary>
        public int NmrLine
        {
            get
            {
                return theArray.Length;
            }
        }

        public string GetLine(int i)
        {
            return theArray[i];
        }

        public string Response
        {
            get
            {
                return response;
            }
        }

        public bool IsXML
        {
            get;
            private set;
        }

        /// <summary>
        /// Throws InvalidOperationException when IsXML is false and InvalidDataException when no
        /// '?&gt;' is found. The body starts right after '?&gt;', is cut off at any prompt match
        /// from Decoder.FindPrompt, and ends at the last '&gt;'; for "&lt;?xml v?&gt;&lt;a/&gt;"
        /// the result is "&lt;a/&gt;".
        /// </summary>
        public string GetXML()
        {
            if (!IsXML)
            {
                throw new InvalidOperationException("Message is not XML-based");
            }
            if (xmlContent != null)
            {
                return xmlContent;
            }

            string text = string.Join("\n", theArray);
            int n = text.IndexOf("?>");
            if (n < 0)
            {
                throw new System.IO.InvalidDataException("message is not xml format");
            }
            n += 2;
            var mt = Decoder.FindPrompt(text);
            if (mt.Success)
            {
                text = text.Remove(mt.Index, text.Length - mt.Index);
            }

            int length = text.LastIndexOf('>');
            xmlContent = text.Substring(n, (length - n) + 1).Trim();
            return xmlContent;
        }


    }
}
