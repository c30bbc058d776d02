/*
 * Measures time as milliseconds elapsed since a fixed reference moment, and converts between those
 * ages and DateTime values; StandardTimeSource reads the current UTC clock.
 */
using System;

namespace IXMETRA
{
	public interface ITimeSource
	{
		double AgeMS {get;}
		DateTime Now {get;}
		DateTime ConvertToDateTime(double ageMS);
		double ConvertToMS(DateTime when);

		event EventHandler CalcInfo;
	}

	public class StandardTimeSource : ITimeSource
	{
		private DateTime refTime;

		public StandardTimeSource(DateTime _refTime)
		{
			refTime = _refTime;
		}

		public double AgeMS {get{return ConvertToMS(DateTime.UtcNow);}}

		public DateTime Now {get{return DateTime.UtcNow;}}

		/// <summary>
		/// An age of 1500 maps to refTime plus 1.5 seconds.
		/// </summary>
		public DateTime ConvertToDateTime(double ageMS)
		{
			return refTime + TimeSpan.FromMilliseconds(ageMS);
		}

		public double ConvertToMS(DateTime when)
		{
			return (when - refTime).TotalMilliseconds;
		}

		/// <summary>
		/// Handlers are neither stored nor raised, so subscribing has no effect.
		/// </summary>
		public event EventHandler CalcInfo
		{
			add {}
			remove {}
		}
	}
}
