/*
 * Represents a GPS time as a week number and seconds into that week. SetTo keeps seconds in [0,
 * 604800), and every constructor and the + and - TimeSpan operators route through it. A shared
 * static UTCConverter applies one leap-second count before a change point and another from it on,
 * to convert between this scale and UTC DateTime. Now, FromUTC, FromLocal, FromPC, SetFromUTC and
 * UTC all use that converter, and SetUTCParam replaces it, while a static local-to-UTC offset
 * bridges the local timer to UTC. Comparisons use a seconds tolerance, and the binary form is an
 * Int16 week followed by a double.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using IXMETRA.IO;

namespace IXMETRA.GNSS {
	/// <summary>
	/// GPS utilities.
	/// </summary>
	public struct GPSTime : IRegularClass<GPSTime>, System.ICloneable, IFlattenable {
		
		public const double	SecsInDay		= 24.0 * 60.0 * 60.0;

		/// <summary>
		/// 604800 seconds per week, the upper bound SetTo keeps seconds below.
		/// </summary>
		public const double	SecsInWeek		= 7.0 * SecsInDay;

		/// <summary>
		/// Half a week, 302400 s, the threshold GetClosest uses to choose the nearest week.
		/// </summary>
		public const double	HalfSecsInWeek	= 3.5 * SecsInDay;

		// Member data
		private int		week;
		private double	seconds;

		/// <summary>
		/// Start of GPS time.
		/// </summary>
		public static Date					Start = new Date(6, Month.Jan, 1980);

		// The speed of light.
		public const double					LightSpeed		= 299792458.0; // meters per second

		/// <summary>
		/// Time offset, typically helpful but not necessary.
		/// </summary>
		static private TimeSpan				localToUTC = DateTime.UtcNow - IXMETRA.Timer.Now;
		private static DefaultTimer			timer = new DefaultTimer();
		/// <summary>
		/// Default converter; SetUTCParam swaps in a new one, which changes every conversion made
		/// after it.
		/// </summary>
		private static UTCConverter			Standard = new UTCConverter(new GPSTime(1695, 0.0), 16, 16);

		public static GPSTime		Zero = new GPSTime(0, 0);

		public GPSTime(int _week, double _seconds) {
			week = 0;
			seconds = 0.0;
			SetTo(_week, _seconds);
		}

		public GPSTime(int _week, TimeSpan _seconds) {
			week = 0;
			seconds = 0.0;
			SetTo(_week, _seconds);
		}

		/// <summary>
		/// Converts the timer reading with the converter directly, without adding LocalToUTC as Now
		/// does.
		/// </summary>
		public static GPSTime FromPC	{ get{ return GPSTime.Standard.Reverse(IXMETRA.Timer.Now); } }

		/// <summary>
		/// Current GPS timer.
		/// </summary>
		public static IGPSTimer Timer { get { return timer; } }
		/// <summary>
		/// Current UTC DateTime.
		/// </summary>
		public static DateTime UTCNow {
			get { return GPSTime.Now.UTC; }
		}

		/// <summary>
		/// Current GPS DateTime.
		/// </summary>
		public static GPSTime Now {
			// The timer reading plus LocalToUTC gives UTC, which the converter turns into GPS
			// time.
			get { return FromLocal(IXMETRA.Timer.Now); }
		}

		public static GPSTime FromLocal(DateTime local) {
			return FromUTC(local + localToUTC);
		}

		public static GPSTime FromUTC(DateTime utc) {
			return Standard.Reverse(utc);		
		}
		/// <summary>
		/// The operators compare with a tolerance of 1e-7 s, so times closer than that count as
		/// equal.
		/// </summary>
		public static bool		operator == (GPSTime one, GPSTime two) { return one.Compare(two, 1.0E-7) ==  0; }
		public static bool		operator != (GPSTime one, GPSTime two) { return !(one == two); }
		public static bool		operator <= (GPSTime one, GPSTime two) { return one.Compare(two, 1.0E-7) <= 0; }
		public static bool		operator < (GPSTime one, GPSTime two)  { return one.Compare(two, 1.0E-7) < 0;  }
		public static bool		operator >= (GPSTime one, GPSTime two) { return one.Compare(two, 1.0E-7) >= 0; }
		public static bool		operator > (GPSTime one, GPSTime two)  { return one.Compare(two, 1.0E-7) > 0;  }
		public static TimeSpan operator - (GPSTime one, GPSTime two) {
			// Subtracts without normalizing: the week difference times 604800 plus the seconds
			// difference, so week 101 at 10 s minus week 100 at 604790 s gives 20 s.
			int		dWeek = one.week    - two.week;
			double	dSecs = one.seconds - two.seconds;
			return TimeSpan.FromSeconds(dWeek * GPSTime.SecsInWeek + dSecs);
		}

		public static GPSTime operator + (GPSTime time, TimeSpan dt) {
			// The constructor normalizes, so a span that crosses a week boundary rolls the week.
			return new GPSTime(time.week, time.seconds + dt.TotalSeconds);
		}
		
		public static GPSTime operator - (GPSTime time, TimeSpan dt) {
			return new GPSTime(time.week, time.seconds - dt.TotalSeconds);
		}
				
		public static int ResolveWeek(int local, int full) {
			return ResolveWeek(local, full, 1024);
		}

		/// <summary>
		/// Resolves a week count known only modulo range to the full week nearest full: d is local
		/// minus full's remainder, folded into (-range/2, range/2]. With range 1024, local 1020 and
		/// full 2050, full%1024 is 2 and d is 1018, folded to -6, giving 2044.
		/// </summary>
		public static int ResolveWeek(int local, int full, int range) {
			int d = local - (full % range);
			int r2 = range / 2;
			if (d > r2) {
				d -= range;
			} else if (d <= -r2) {
				d += range;
			}

			return full + d;
		}


		public bool IsZero {
			get {
				// Exact comparison with zero tolerance, unlike the operators.
				return Compare(Zero, 0.0) == 0;
			}
		}

        public int Compare(GPSTime time, double tol) {
            // Weeks decide first and their raw difference is returned, which can be any magnitude,
            // not only ±1; only within the same week do the seconds count, with tol as the dead
            // band.
            int    diffWeek = week    - time.week;
            if (diffWeek != 0) return diffWeek;

            double diffSecs = seconds - time.seconds;
            if (diffSecs < -tol) return -1;
            if (diffSecs >  tol) return 1;

            return 0;
        }

        public override bool Equals(object obj) {
            return base.Equals(obj);
        }

		public override int GetHashCode() {
			return base.GetHashCode();
		}

		public void SetToDefault() {
			SetTo(0, 0.0);
		}

        public void Copy(GPSTime gpsTime) {
            SetTo(gpsTime.week, gpsTime.seconds);
        }

		public GPSTime CreateDefault() {
			// Returns the static Zero, a copy since GPSTime is a struct.
			return Zero;
		}

		public GPSTime Clone() {
			return new GPSTime(week, seconds);
		}

		object System.ICloneable.Clone() {
			return Clone();
		}
		
		/// <summary>
		/// Normalizes any input so seconds land in [0, 604800): SetTo(10, -1.0) becomes week 9 at
		/// 604799 s, and SetTo(10, 604800.5) becomes week 11 at 0.5 s.
		/// </summary>
		public void SetTo(int _week, double _seconds) {
            week    = _week;
            seconds = _seconds;

            while (seconds <  0.0)       { week--; seconds += SecsInWeek; }
            while (seconds >= SecsInWeek){ week++; seconds -= SecsInWeek; }
        }
		
		public void SetTo(int week, TimeSpan seconds) {
			SetTo(week, seconds.TotalSeconds);
		}

        public void SetFromUTC(DateTime utc) {
            Copy(GPSTime.Standard.Reverse(utc));
        }

		/// <summary>
		/// Picks the time nearest this one whose position within a repeating cycle of length range
		/// equals when, moving at most half a cycle either way; a negative when or a non-positive
		/// range returns this unchanged.
		/// </summary>
		public GPSTime ResolveTo(TimeSpan when, TimeSpan range) {
			double when2 = when.TotalSeconds;
			double range2 = range.TotalSeconds;

			if (when2 < 0.0 || range2 <= 0.0) return this;
			double half = 0.5 * range2;
			double ds = when2 - Number.Modulo(seconds, range2);
			if (ds <= -half) ds += range2;
			if (ds >  half) ds -= range2;

			return new GPSTime(week, seconds + ds);
		}
		
        public GPSTime GetClosest(double toResolve) {
            // toResolve is a seconds-of-week value with an unknown week: it is placed in this
            // week, then moved one week when more than half a week away. For this at week 100, 10
            // s and toResolve 600000, the difference is -599990 s, so the result falls in week 99.
            GPSTime   time = new GPSTime(week, toResolve);
            TimeSpan dif = (this - time);
            if      (dif.TotalSeconds < -HalfSecsInWeek) time.week--;
            else if (dif.TotalSeconds >  HalfSecsInWeek) time.week++;

            return time;
        }

		public void Round(int prec) {
			seconds = Number.Round(seconds, prec);

			// If rounding reaches a full week, the value rolls to the next week at 0 s.
			if (seconds >= SecsInWeek) {
				seconds -= SecsInWeek;
				week++;
			}
		}
		
		public void Truncate(int prec) {
			seconds = Number.Truncate(seconds, prec);
		}
		
		public string PrintTrunc(int prec) {
			return Print(prec, true);
		}

		public string PrintRound(int prec) {
			return Print(prec, false);
		}

        public string Print(int prec, bool isTruncate) {
            // Works on a copy because Round and Truncate change the struct they are called on.
            GPSTime gpsTime = this.Clone();

            if (isTruncate) gpsTime.Truncate(prec);
            else            gpsTime.Round(prec);

            // Day is 0 to 6 for normalized seconds, and the cast shows it as the matching
            // DayOfWeek name, starting from Sunday.
            return string.Format("{0:0000} {1} {2}", gpsTime.Week, (DayOfWeek) gpsTime.Day, gpsTime.TimeOfDay.PrintRound(prec));
        }

		public int BytesRequired {
			get {
				// An Int16 week plus an 8-byte double, matching WriteTo.
				return 10;
			}
		}
		
		public bool Decode(Bytes bytes) {
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

			return ReadFrom(reader);
		}
		
		public Bytes Encode() {
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;

			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

			WriteTo(writer);

			return bytes;
		}
		
		public void WriteTo(BinaryWriter writer) {
			// The week is narrowed to Int16.
			writer.Write((Int16)	week);
			writer.Write(seconds);
		}
		
		public bool ReadFrom(BinaryReader input) {
			int    rWeek = 0;
			double rSecs = 0.0;

			// Reads go into locals first, so a failed read returns false and leaves the time
			// unchanged; decoded values are stored as read, without SetTo normalization.
			try {
				rWeek = input.ReadInt16();
				rSecs = input.ReadDouble();
			} catch (Exception ) {
				return false;
			}

			week    = rWeek;
			seconds = rSecs;
			return true;
		}

		/// <summary>
		/// Time offset, typically helpful but not necessary.
		/// </summary>
		public static TimeSpan LocalToUTC {
			get { return localToUTC; }
			set { SetUTCOffset(value); }
		}

		public static void SetUTCOffset(TimeSpan _localToUTC) {
			localToUTC = _localToUTC;
		}
	
		public static void SetUTCParam(GPSTime change, int nLeapBefore, int nLeapAfter) {
			// Replaces the shared converter that every later static conversion and the UTC
			// property use.
			UTCConverter standard = new UTCConverter(change, nLeapBefore, nLeapAfter);
			Standard = standard;
		}
		public override string ToString() {
			// Shows the plain GPS calendar time from DateTime, with no leap seconds removed,
			// unlike UTC.
			return String.Format("{0} {1}  {2:00}:{3:00}:{4:00}",
				week,
				Day,
				DateTime.Hour,
				DateTime.Minute,
				DateTime.Second);
		}
		public int Week {
			get { return week; }
			set { week = value; }
		}
		public int Day {
			get {
				// Whole days into the week by truncation, 0 to 6 when seconds are normalized.
				return (int) (seconds / SecsInDay);
			}
		}

		public double Seconds {
			get { return seconds; }
			set { seconds = value; }
		}

		public DateTime DateTime {
            get {
				// Epoch plus weeks and seconds with no leap-second correction; UTC is the property
				// that applies it.
				DateTime start = Start.AsDateTime;
				start += TimeSpan.FromDays(week * 7);
				start += TimeSpan.FromSeconds(seconds);
				return start;
			}
		}
		
		public DateTime Local {
			get {
				// Reverses FromLocal: UTC minus the stored offset.
				return this.UTC - LocalToUTC;
			}
		}

		public DateTime UTC {
            get {
                return Standard.Convert(this);
            }
        }
		
		public Date Date {
			get {
				Date date = Start.Clone();
				date.Add(week * 7 + Day);
				return date;
			}
		}

        public TimeOfDay TimeOfDay {
            get {
                return new TimeOfDay(Number.Modulo(seconds, SecsInDay));
            }
        }

        /// <summary>
        /// Converts between GPS time and UTC with one leap-second step: leapBefore applies before
        /// leapChange, and leapAfter from it on.
        /// </summary>
        private class UTCConverter : IGPSTimer {
            private GPSTime			leapChange;
            private TimeSpan		leapBefore;
            private TimeSpan		leapAfter;
            private TimeSpan		dLeap;

            public UTCConverter(GPSTime change, int nLeapBefore, int nLeapAfter) {
                Set(change, nLeapBefore, nLeapAfter);
            }
            public void Set(GPSTime change, int nLeapBefore, int nLeapAfter) {
                leapBefore    = new TimeSpan(0, 0, nLeapBefore);
                leapAfter     = new TimeSpan(0, 0, nLeapAfter);
                // The change point is kept on the GPS scale by adding the newer leap count to the
                // given time.
                leapChange    = new GPSTime(change.week, change.seconds + leapAfter.TotalSeconds);
                dLeap = leapAfter - leapBefore;
            }
            public DateTime Convert(GPSTime when) {
                double  secs = when.seconds;
                // diff at or below zero means when is at or after the change point, so the newer
                // count is removed; the other branches remove the earlier count. With counts 16
                // and 17, a time past the change loses 17 s.
                TimeSpan diff = leapChange - when;

                if       (diff.TotalSeconds <= 0.0  ) {	//                  leapChange <= when
                    secs -= leapAfter.TotalSeconds;

                } else if (diff.Seconds >  dLeap.Seconds) {	//   leapChange - dLeap > when
                    secs -= leapBefore.TotalSeconds;

                } else {									//   leapChange - dLeap ... leapChange > when
                    secs += dLeap.TotalSeconds - leapAfter.TotalSeconds;
                }

				// Seconds are added to the epoch plus whole weeks, so secs outside one week simply
				// shift the DateTime.
				DateTime result = GPSTime.Start.AsDateTime;
                result += TimeSpan.FromDays(when.Week * 7);
                result += TimeSpan.FromSeconds(secs);
                return result;
            }
			public GPSTime Reverse(DateTime utc) {
                TimeSpan diff     = utc - GPSTime.Start.AsDateTime;
                // Splits the day count into weeks and day-of-week: 10 days and 3600 s into the day
                // give week 1 and 262800 s, before the leap count is added.
                int  totalDay = diff.Days;			// total days since start of GPS

                int  week     = totalDay / 7;
                double nSecs    = (totalDay % 7) * SecsInDay + utc.TimeOfDay.TotalSeconds;

                // The leap count is chosen by day, not by second: any UTC on or after the change
                // point's day gets the newer count.
                int  leapDay  = (leapChange.week * 7 + leapChange.Day) - totalDay;
                if       (leapDay <= 0) nSecs += leapAfter.TotalSeconds;
                else                    nSecs += leapBefore.TotalSeconds;

                // The constructor normalizes, so leap seconds added near the end of a week roll
                // into the next week.
                return new GPSTime(week, nSecs);
            }

            public GPSTime Now { get { return Reverse(IXMETRA.Timer.Now); } }
        }
        
		private class DefaultTimer : IGPSTimer {
            public GPSTime Now {
				// Delegates to GPSTime.Now, so the result follows LocalToUTC and whichever
				// converter is current.
				get { return GPSTime.Now; }
			}
        }
    }
}
