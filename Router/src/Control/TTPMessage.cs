using System;
using System.Collections.Generic;
using System.Text;


namespace Router.Control
{
	/// <summary>
	/// Represents a single ttp command.
	/// </summary>
	public class TTPMessage
	{
		private string title;
		private List<string> param;

		/// <summary>
		/// Constructor for a message with no parameters.
		/// </summary>
		/// <param name="_title">Message title</param>
		public TTPMessage(string _title)
		{
			title = _title;
			param = new List<string>();
		}

		/// <summary>
		/// Constructor for a message with parameters.
		/// </summary>
		/// <param name="_title">Message title</param>
		/// <param name="_param">Parameter array</param>
		public TTPMessage(string _title, string [] _param)
		{
			title = _title;
			param = new List<string> ();
			for (int i = 0 ; i < _param.Length ; i++)
			{
				param.Add (_param[i]);
			}
		}

		/// <summary>
		/// Adds parameter to back of parameter list.
		/// </summary>
		/// <param name="_param"></param>
		public void AddParam (string _param)
		{
			param.Add (_param);
		}

		/// <summary>
		/// Factory method to create a message of the correct class from a single text line.
		/// </summary>
		/// <param name="line">Text line to decode.</param>
		/// <returns></returns>
		public static TTPMessage Decode (string line)
		{
			// Locate first comma.

			TTPMessage message = null;

			// Only the first comma separates the title, so a title can never hold a comma; a line
			// with no comma becomes a message with an empty parameter list.
			int pos = line.IndexOf (',');
			if (pos < 0)
			{
				// No ',' present, so no parameters.
				string noParamTitle = line.Trim();
				message = new TTPMessage (noParamTitle);
				return message;
			}

			// TTP message has parameters.

			// Retrieve text components.
			string title = line.Substring (0, pos);
			// A trailing comma yields one empty parameter, and "A,,B" keeps an empty middle one,
			// because Split does not drop empty entries.
			string paramCSV = line.Substring (pos+1);

			// Separate out parameters

			string [] paramArr = paramCSV.Split (new char[]{','});

			// Remove uneccessary whitespace from parameters.

			int nParams = paramArr.Length;
			// Parameters are trimmed but the title is not, so leading spaces stay part of the
			// title when parameters are present.
			string [] paramArrTrim = new string[nParams];

			for (int i = 0 ; i < nParams ; i++)
			{
				paramArrTrim[i] = paramArr[i].Trim();
			}

			// Create object

			message = new TTPMessage (title, paramArrTrim);
			return message;
		}

		/// <summary>
		/// Encodes as a text string including CRLF.
		/// </summary>
		/// <returns></returns>
		public string Encode ()
		{
			// Lines sent to the receiver end in CRLF; the reply echo uses Encode(false) instead.
			return Encode (true);
		}

		/// <summary>
		/// Encodes as a text string.
		/// </summary>
		/// <param name="withCRLF"></param>
		/// <returns></returns>
		public string Encode (bool withCRLF)
		{
			StringBuilder builder = new StringBuilder();

			builder.Append (title);
			int nParam = param.Count;
			// Each parameter is prefixed by a comma, so a message with no parameters encodes as
			// the bare title, e.g. "GET" and "SET,1,2" for two parameters.
			for (int i = 0 ; i < nParam ; i++)
			{
				builder.Append (',');
				builder.Append (param[i]);
			}

			if (withCRLF)
			{
				builder.Append ("\r\n");
			}

			return builder.ToString ();
		}

		#region Properties

		/// <summary>
		/// The command's title.
		/// </summary>
		public string Title
		{
			get { return title; }
		}

		/// <summary>
		/// The command's parameter list.
		/// </summary>
		public IEnumerable<string> Params
		{
			get { return param; }
		}
		#endregion
	}
}
