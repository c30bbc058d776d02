using System;
using IXMETRA.IO;

namespace Lorlerix.API.Device
{
	/// <summary>
	/// Description of AsciiMessage.
	/// </summary>
	public class AsciiMessage : StdMessage
	{
		public AsciiMessage() : base()
		{}

		public AsciiMessage(string description) : base(description)
		{}
		
		/// <summary>
		/// The text is appended once, after the description-only base constructor has set up an
		/// empty content.
		/// </summary>
		public AsciiMessage(string description, string message) : base(description)
		{
			// Convert this into suitable form
			Bytes temp = new Bytes();
			temp.Add(message);
			Add(temp);
		}
	}
}
