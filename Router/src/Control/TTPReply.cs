using System;
using System.Text;
using System.Collections.Generic;


namespace Router.Control
{
	/// <summary>
	/// Represents a TTPReply message.
	/// </summary>
	public class TTPReply
	{
		/// <summary>
		/// Input line that generated the response.
		/// </summary>
		private string input;

		/// <summary>
		/// Response code.
		/// </summary>
		private ResponseCode code;

		/// <summary>
		/// Response line table.
		/// </summary>
		private List<string> response;

		/// <summary>
		/// Default constructor.
		/// </summary>
		public TTPReply ()
		{
			input = string.Empty;
			code = ResponseCode.UnrecognisedCommand;
			response = new List<string>();
		}

	    /// <summary>
        /// Constructs from a ttp message and code.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="_code"></param>
        public TTPReply (TTPMessage message, ResponseCode _code)
        {
            // The echoed input omits CRLF so it fits on the first reply line before the
            // description and line break.
            input = message.Encode (false);
            code = _code;
            response = new List<string>();
        }

		/// <summary>
		/// The input line that the reply was generated from.
		/// </summary>
		public string Input
		{
			get { return input; }
			set { input = value; }
		}

		/// <summary>
		/// The response code.
		/// </summary>
		public ResponseCode Code
		{
			get { return code; }
			set { code = value; }
		}

		/// <summary>
		/// The reply response lines.
		/// </summary>
		public IEnumerable<string> Response
		{
			get { return response; }
		}

		/// <summary>
		/// Clears the response lines.
		/// </summary>
		public void ClearResponse ()
		{
			response.Clear ();
		}

		/// <summary>
		/// Adds a response line to the back of the list.
		/// </summary>
		/// <param name="line"></param>
		public void AddResponseLine (string line)
		{
			response.Add (line);
		}

		/// <summary>
		/// Encodes to text.
		/// </summary>
		/// <returns></returns>
		public string Encode ()
		{
			StringBuilder builder = new StringBuilder();
			builder.Capacity = 1024;

			// Three-digit response code.
			builder.Append ("$TTP-RC");
			// The code is zero-padded to three digits, e.g. 7 becomes "$TTP-RC007"; Decode reads
			// exactly these three digits back.
			builder.Append (string.Format ("{0:000}", (int)code));

			// Input line
			builder.Append (string.Format (": {0}", input));

			// Only append camel-cased description to success code.
			if (code != ResponseCode.Success)
			{
				builder.Append (string.Format (" [{0}]", Utility.RemoveCamelCase (code.ToString())));
			}

			// End of first lime.
			builder.Append ("\r\n");

			// Response lines.
			foreach (string line in response)
			{
				builder.Append ("   ");
				builder.Append (line);
				builder.Append ("\r\n");
			}

			// Add end of reply command prompt.
			builder.Append ("TTP>");

			return builder.ToString ();
		}

		/// <summary>
		/// Attempts to set the object contents from TTP-RC text.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public bool Decode (string str)
		{
			// It has to been at least this long to be valid

			if (str.Length < 11)
			{
				return false;
			}

			// Check for leftmost 7 chars of $TTP-RC

			if (string.Compare (str.Substring (0,7), "$TTP-RC") != 0)
			{
				return false;
			}

			// parse response code

			int rawCode = -1;

			try
			{
				rawCode = int.Parse (str.Substring (7, 3));
			}
			catch (Exception)
			{
				return false;
			}

			// split reply body on \r ; NOT n
			string [] splitArr = str.Substring (10).Split (new char[]{'\r'});
			int len = splitArr.Length;

			// Strip any leading or trailing whitespace.

			string [] splitArrTrim = new string[len];

			for (int i = 0 ; i < len ; i ++)
			{
				splitArrTrim[i] = splitArr[i].Trim();
			}

			// Split always returns at least one element, so this check never fails.
			if (splitArrTrim.Length < 1)
			{
				return false;
			}

			// Any three-digit number is accepted, even one outside the ResponseCode values.
			code = (ResponseCode)rawCode;
			// The first line holds ": <input>" plus " [<description>]" for non-success codes.
			string first = splitArrTrim[0];
			if (first.StartsWith (":", StringComparison.Ordinal))
			{
				first = first.Substring (1);
			}
			if (code != ResponseCode.Success)
			{
				string suffix = string.Format (" [{0}]", Utility.RemoveCamelCase (code.ToString()));
				if (first.EndsWith (suffix, StringComparison.Ordinal))
				{
					first = first.Substring (0, first.Length - suffix.Length);
				}
			}
			input = first.Trim ();
			response.Clear ();

			// The last piece is skipped because it holds the "TTP>" prompt, so only the lines
			// between the echo and the prompt become response lines.
			int nResp = splitArrTrim.Length - 2;
			if (nResp < 1)
			{
				return true;
			}

			for (int i = 0 ; i < nResp ; i++)
			{
				response.Add (splitArrTrim[i+1]);
			}

			return true;
		}
	}
}
