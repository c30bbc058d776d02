/*
 * Wraps a serial baud rate, 9600 unless one is given, whose text form is the bare number; Standard
 * lists common rates in ascending order from 300.
 */
namespace IXMETRA.IO
{
	public class ComBaud
	{
		public ComBaud()
		{
			rate = 9600;
		}
		
		public ComBaud(int _rate)
		{
			rate = _rate;
		}
		
		public override string ToString()
		{
			return rate.ToString();
		}
		
		public int Rate
		{
			get { return rate; }
		}
		
		public static int[] Standard =
		{
			300,
			600,
			900,
			1200,
			2400,
			4800,
			9600,
			19200,
			38400,
			57600,
			115200,
			230400
		};
		
		private int rate;
	}
}
