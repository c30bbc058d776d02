using System;
using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Glonass time of day representation.
	/// <para>
	/// Holds day and seconds. To allow for leap year resolution,
	/// adds a leap year value (a year divisible by 4, or -1 when unknown), and the day
	/// runs one full leap year cycle (1461) before reset.
	/// </para>
	/// </summary>
	public class GloTime
	{
		/// <summary>
		/// Leap year is a year divisible by 4, or -1 when unknown; day runs 1 to 1461 within that
		/// cycle.
		/// </summary>
		private int leapYear;
		private int day;
		private double seconds;

		public GloTime()
		{
			this.Reset();
		}

		public GloTime(int day, double seconds)
		{
			this.Set(day,seconds,-1);
		}

		public GloTime(int day, double seconds, int leapYear)
		{
			this.Set(day,seconds,leapYear);
		}

		public GloTime(GPSTime gpsTime)
		{
			this.SetFromGPS(gpsTime);
		}

		//-------- operators

		public static bool operator ==(GloTime one , GloTime two) 		{ if (ReferenceEquals(one, two)) return true; if (ReferenceEquals(one, null) || ReferenceEquals(two, null)) return false; return ( one.Subtract( two ) == 0.0 ); }
		/// <summary>
		/// Comparisons go through Subtract, so a time with an unknown leap year is resolved against
		/// the other operand first.
		/// </summary>
		public static bool operator !=(GloTime one , GloTime two) 		{ if (ReferenceEquals(one, two)) return false; if (ReferenceEquals(one, null) || ReferenceEquals(two, null)) return true; return ( one.Subtract( two ) != 0.0 ); }
		public static bool operator <=(GloTime one , GloTime two) 		{ return ( one.Subtract( two ) <= 0.0 ); }
		public static bool operator < (GloTime one , GloTime two) 		{ return ( one.Subtract( two ) < 0.0 );  }
		public static bool operator > (GloTime one , GloTime two) 		{ return ( one.Subtract( two ) > 0.0 );  }
		public static bool operator >=(GloTime one , GloTime two) 		{ return ( one.Subtract( two ) >= 0.0 ); }
		public static double operator - (GloTime one, GloTime two) 		{ return one.Subtract(two); }

		/// <summary>
		/// Equals and GetHashCode keep reference equality, while == compares by time, so both can
		/// disagree for equal times.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// reset time to start: unknown leap year, day 0, sec 0 
		/// </summary>
		public void Reset()
		{
			this.leapYear = -1;
			this.day = 0;
			this.seconds = 0.0;
		}

		/// <summary>
		/// Naively computes the leap year from the year of a reference date
		/// </summary>
		public void ResolveLeapYear(Date refDate)
		{
			// Determine leap year cycle. Only raw assumption here is 1461 day/4 year cycle
			int refYear = refDate.Year;
			// Example: year 2013 gives 2013 - 1 = 2012.
			this.leapYear = refYear - refYear % 4;
			int refLYDay = refDate - new Date(1,Month.January,leapYear);
			// The loops below move diffDays into about plus or minus two years of the reference by
			// adding or removing whole 1461-day cycles.
			int diffDays = day - refLYDay;
			/// first check days in or near leap year cycle
			while (diffDays < -2*365) diffDays += 1461;
			while (diffDays > 2*365) diffDays -= 1461;
			// Make it a day in the setup date
			day = refLYDay + diffDays;

			/// Manipulate day and leap year, so that day is within range [1,1461]
			while (day <= 0)
			{
				leapYear -= 4;
				day += 1461;
			}
			while (day > 1461)
			{
				leapYear += 4;
				day -= 1461;
			}
		}

		/// <summary>
		/// Gives the set date
		/// </summary>
		public Date GetDate()
		{
			return new Date(1, Month.January, leapYear) + (day - 1);
		}

		public int LeapYear	{ get { return this.leapYear; } }
		public int Day	{ get { return this.day; } }
		public double Seconds { get { return this.seconds; } }

		public void Set(int _day, double _seconds)
		{
			this.leapYear = -1;
			this.day = _day;
			this.seconds = _seconds;
		}
		public void Set(int _day, double _seconds, int _leapYear)
		{
			this.leapYear = _leapYear;
			this.day = _day;
			this.seconds = _seconds;
		}
		
		public void SetFromUTC(DateTime utc)
		{
			// Glonass time runs three hours ahead of UTC.
			DateTime glonassTime = utc + new TimeSpan(3,0,0);

			Date date = new Date(glonassTime);
			int year = date.Year;
			this.leapYear = year - year % 4;

			// 1 January of the leap year is day 1.
			this.day = date - new Date(1,Month.January,leapYear) + 1;
			this.seconds = glonassTime.TimeOfDay.TotalSeconds;
		}

		public void SetFromGPS(GPSTime when)
		{
			SetFromUTC(when.UTC);
		}

		public static GloTime operator +(GloTime gloTime, TimeSpan dt)
		{
			// Seconds can leave [0, 86400) here; day is not normalized.
			return new GloTime(gloTime.day,gloTime.seconds + dt.TotalSeconds,gloTime.leapYear);
		}

		public static GloTime operator -(GloTime gloTime, TimeSpan dt)
		{
			return new GloTime(gloTime.day,gloTime.seconds - dt.TotalSeconds,gloTime.leapYear);
		}


		/// <summary>
		/// Gives the difference between the two GloTime's in number of seconds
		/// Also makes sure that leap years are properly resolved
		/// </summary>
		public double Subtract(GloTime time)
		{
			/// Simple case: neither needs leap year resolution
			if (this.leapYear == -1 && time.leapYear == -1)
				return (this.day - time.day)*GPSTime.SecsInDay + (this.seconds - time.seconds);
			/// Otherwise, we need to handle leap year resolution
			if (leapYear == -1)
			{
				GloTime me = new GloTime(day,seconds);
				me.ResolveLeapYear(time.GetDate());
				return me.Subtract(time);
			}
			if (time.leapYear == -1)
			{
				GloTime thme = new GloTime(time.day,time.seconds);
				thme.ResolveLeapYear(this.GetDate());
				return this.Subtract(thme);
			}
			/// Both leap years specified. Count leap years since 2004, and compute full day difference
			int ly = (leapYear - 2004)/4;
			int thly = (time.LeapYear - 2004)/4;
			int myDay = ly*1461 + day;
			int thDay = thly*1461 + time.day;
			return (myDay - thDay)*GPSTime.SecsInDay + (this.seconds - time.seconds);
		}

		/// <summary>
		/// Computes sidereal time, based on source in chapter 22 in Meeus (1991)
		/// </summary>
		public static double CalcSiderealTime(Date day)
		{
			int refJDN = new Date(1,Month.January,2000).GetJulianDayNumber();
			int dyDiffRef = day.GetJulianDayNumber() - refJDN;
			// t is Julian centuries from J2000.0 (noon, 1 January 2000) to 0h of that date, so the
			// result is the sidereal time at 0h of that date.
			double t = (dyDiffRef - 0.5) / 36525.0;
			double tSq = t*t;
			double sidTime = new TimeOfDay(6,41,50.54841).Seconds
				+ 8640184.812866 * t + 0.093104*tSq - 0.0000062*tSq*t;
			// Example: 30.5 h wraps to 6.5 h, so the result is 23400 s.
			sidTime = Number.Modulo(sidTime / 3600.0, 24); /// In hr in [0,24]
			return sidTime * 3600.0;
		}
	}
}
