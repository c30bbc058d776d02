using System;
using System.Text.RegularExpressions;

namespace Lorlerix.API.Tools
{
	/// <summary>
	/// validates and returns the checksum component of an NMEA message.
	/// </summary>
	public class NMEAChecksum
	{
		String content = String.Empty;
		String checksum = String.Empty;
		bool	isValid = true;

		public NMEAChecksum(String message)
		{
			content = message.Trim();

			#region Check if the message has a header and strip it if it has.
			// Removes every leading '$', not just one.
			content = content.TrimStart(new Char[]{'$'});
			#endregion

			#region Locate checksum and split into message and checksum components.
			// A checksum is detected only as '*' plus exactly two hex digits at the very end.
			// Without one, the whole text stays as content and IsValid remains true.
			Match match = checksumDetect.Match(content);
			if( match.Success )
			{
				content = match.Groups[1].Value;
				checksum = match.Groups[2].Value;
				// The checksum covers the content without the '$' and the '*xx' suffix.
				isValid = (ChecksumValue == CalculateChecksumValue(content));
			}
			#endregion
		}

		/// <summary>
		/// Tests to see if the current message has a valid checksum component.
		/// </summary>
		public bool IsValid
		{
			get
			{
				return isValid;
			}
		}

		/// <summary>
		/// The content of the current string.  The checksum component is stripped.
		/// </summary>
		public String Content
		{
			get
			{
				return content;
			}
		}

		/// <summary>
		/// The current checksum expressed as a hex string.  Does not include the prefix '*'.
		/// </summary>
		public String Checksum
		{
			get
			{
				return checksum;
			}
		}

		/// <summary>
		/// The current checksum expressed as an integer.
		/// </summary>
		public int ChecksumValue
		{
			get
			{
				if( checksum.Length > 0 )
				{
					return Convert.ToInt32( checksum, 16 );
				}
				else
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Returns the checksum component as a complete string (with the '*' prefix).
		/// </summary>
		/// <param name="messageContent"></param>
		/// <returns></returns>
		public static String GetChecksum(String messageContent)
		{
			int checksum = CalculateChecksumValue(messageContent);
			// Two lower-case hex digits. For example, content "AB" gives 0x41^0x42 = 0x03, so the
			// result is "*03".
			return "*" + checksum.ToString("x2");
		}

		/// <summary>
		/// XOR of the low byte of each character. An empty string gives 0.
		/// </summary>
		private static int CalculateChecksumValue(String messageContent)
		{
			int checksum=0;
			char nextChar;

			foreach( char currentChar in messageContent )
			{
				nextChar = currentChar;
				checksum ^= (byte)nextChar;
			}
			return checksum;
		}

		static Regex checksumDetect = new Regex( @"(.*)\*([a-fA-F0-9]{2,2})$");
	}
}
