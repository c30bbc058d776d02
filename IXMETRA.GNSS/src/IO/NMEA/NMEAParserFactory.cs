/*
 * Registers under the name "NMEA" and hands out a new NMEAParser for each CreateParser call.
 */
using System;

namespace IXMETRA.IO.NMEA
{
	public class NMEAParserFactory : Parser.Factory
	{
		public NMEAParserFactory() : base("NMEA", "Parses NMEA messages.")
		{
		}

		public override Type GetType()
		{
			return typeof(NMEAParser);
		}
        
		public override IO.Parser CreateParser()
		{
			return new NMEAParser();
		}
	}
}
