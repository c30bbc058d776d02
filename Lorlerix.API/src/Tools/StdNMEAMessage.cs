using System;
using System.Collections.Generic;

using Lorlerix.API.Device;
using IXMETRA.IO;

namespace Lorlerix.API.Tools
{
	/// <summary>
	/// A standard NMEA message.
	/// </summary>
	public class StdNMEAMessage : ICheckedMessage
	{
		StdMessage message;
		string header = "";
		bool valid = true;
		List<string> parameters = new List<string>();

		/// <summary>
		/// Extract the header and parameters from a string and check its checksum.
		/// </summary>
		/// <param name="asciiMessage"></param>
		public StdNMEAMessage(string asciiMessage)
		{
			// The trimmed text is kept as the raw message content whatever the checksum result.
			string rawMsg=asciiMessage.Trim();

			message = new AsciiMessage("NMEA message", rawMsg);
			try
			{
				NMEAChecksum checksum = new NMEAChecksum( rawMsg );
				valid = checksum.IsValid;

				// The first comma field becomes the header, upper-cased; the remaining fields are
				// trimmed parameters.
				string[] newParameters = checksum.Content.Split(',');

				header = newParameters[0].ToUpper().Trim();
				for(int i=1; i<newParameters.Length; i++)
					parameters.Add( newParameters[i].Trim() );

				// A message with an empty header is invalid even if its checksum matches.
				valid = valid && (header.Length > 0);
			}
			catch( Exception )
			{
				// Any failure while splitting marks the message invalid instead of throwing.
				valid = false;
			}
		}
		#region ICheckedMessage Members

		/// <summary>
		/// The header of the NMEA string.
		/// </summary>
		public string Header { get { return header; } }

		/// <summary>
		/// Is the NMEA string as valid one (i.e.the checksum validates)
		/// </summary>
		public bool IsValid { get { return valid; } }

		/// <summary>
		/// The NMEA parameters as seperated by comma.
		/// </summary>
		public IList<string> Parameters { get { return parameters; } }
		#endregion

		#region IMessage Members

		/// <summary>
		/// Description of the message
		/// </summary>
		public string Description { get { return message.Description; } }

		/// <summary>
		/// The NMEA bytes.
		/// </summary>
		public Bytes Content { get { return message.Content; } }

		/// <summary>
		/// When the message was extracted.
		/// </summary>
		public DateTime TimeStamp { get { return message.TimeStamp; } }

		#endregion
	}
}
