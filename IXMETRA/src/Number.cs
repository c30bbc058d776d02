using System;

namespace IXMETRA
{
	/// <summary>
	/// Numeric helper functions.
	/// </summary>
	public static class Number
	{
		#region Constructors

		/// <summary>
		/// Root2 is assigned first because InvRoot2 is derived from it; both are readonly, so this
		/// static constructor is the only place they can be set.
		/// </summary>
		static Number()
		{
			Root2 = Number.Root(2);
			InvRoot2 = 1 / Root2;
		}

		#endregion

		#region Statics

		/// <summary>
		/// Root 2 (to save repeated recalculation of it)
		/// </summary>
		public readonly static double Root2;

		/// <summary>
		/// 1.0 / Root-2
		/// </summary>
		public readonly static double InvRoot2;
		/// <summary>
		/// Mantissa levels used by Bigger10Std, Smaller10Std and Range10Std. The scans assume
		/// ascending values within [1, 10); the order must stay ascending.
		/// </summary>
		internal readonly static double[] StdLevels = { 1, 2, 4, 5 };

		#endregion

		#region Double handling

		/// <summary>
		/// Division remainder modulo range, but not negative.
		/// </summary>
		/// <param name="x">numerator</param>
		/// <param name="range">divisor</param>
		/// <returns>remainder</returns>
		public static double Modulo(double x, double range)
		{
			// IEEERemainder rounds the quotient to nearest, so its result lies in [-range/2,
			// range/2] and can be negative. Adding range moves it into [0, range]. For example,
			// Modulo(-1, 360) gives -1 then 359, and Modulo(190, 360) gives -170 then 190. A zero
			// range yields NaN, which passes through unchanged.
			double ans = Math.IEEERemainder(x, range);
			if (ans < 0)
				ans += range;
			return ans;
		}

		/// <summary>
		/// Find the safe square root of a value that may be unsafe.
		/// If it's negative but bigger than the given tolarance
		/// then a zero is returned. 
		/// </summary>
		/// <param name="x">The value to test</param>
		/// <param name="tol">The negative value tolerance</param>
		/// <returns>
		/// If x is non-negative,  Math.Sqrt(x) is returned;
		/// if x is negative but larger than -tol, zero is returned;
		/// otherwise minus one is returned.
		/// </returns>
		public static double Root(double x, double tol)
		{
			// -1 can never come from Math.Sqrt, so callers can test for it as the error result.
			// NaN fails both comparisons and also returns -1.
			if (x >= 0)
				return Math.Sqrt(x);
			if (x > -tol)
				return 0;
			return -1;
		}
		/// <summary>
		/// Find the safe square root of a value that may be unsafe,
		/// negative up to tolerance 1e-10 due to rounding errors,
		/// but otherwise returns a -ve value that indicates error.
		/// </summary>
		/// <param name="x">The value to test</param>
		/// <returns>
		/// If x is non-negative,  Math.Sqrt(x) is returned;
		/// otherwise a value for zero or minus one is returned,
		/// depending on the magnitude of the negative value.
		/// </returns>
		public static double Root(double x)
		{
			// 1e-10 absorbs cancellation noise, such as a sum of squares that comes out at -1e-13
			// instead of 0.
			return Root(x, 1e-10);
		}

		/// <summary>
		/// positive value of 'x'
		/// </summary>
		/// <param name="x">The value</param>
		/// <returns>: Math.Abs(x)</returns>
		public static double Pythag(double x)
		{
			return (x < 0) ? -x : x;
		}

		/// <summary>
		/// Calculate the hypotenuse length of a triangle.
		/// </summary>
		/// <param name="x">First leg length</param>
		/// <param name="y">Second leg length</param>
		/// <returns>Hypotenuse length</returns>
		public static double Pythag(double x, double y)
		{
			// The sum of squares is never negative, so only NaN input gives -1. Overflow gives
			// infinity.
			return Root(x * x + y * y);
		}

		/// <summary>
		/// Diagonal of an orthogonal triple
		/// </summary>
		/// <param name="x">x of entity</param>
		/// <param name="y">y of entity</param>
		/// <param name="z">z of entity</param>
		/// <returns>diagonal</returns>
		public static double Pythag(double x, double y, double z)
		{
			return Root(x * x + y * y + z * z);
		}

		/// <summary>
		/// Pythagoras from a list of 1 to 3 values, missing values
		/// being assumed to be zero.
		/// </summary>
		/// <param name="list">list of 1 to 3 values</param>
		/// <returns>Pythagoras result</returns>
		public static double Pythag(double[] list)
		{
			double sum = 0.0;
			// Any number of values is accepted, not only 1 to 3. An empty array gives 0, and a
			// null array throws on the foreach.
			foreach (double f in list)
			{
				double d = (double)f;
				sum += d * d;
			}
			return Root(sum);
		}
		/// <summary>
		/// Calculates height or width of a triangle from its
		/// hypotenuse and other side
		/// </summary>
		/// <param name="big">Hypotenuse length</param>
		/// <param name="toTake">Other side length</param>
		/// <returns>Remaining length</returns>
		public static double PythagDiff(double big, double toTake)
		{
			// Swapping the arguments keeps the value under the root non-negative, so the result is
			// the root of the absolute difference of the squares. Both (5, 3) and (3, 5) give 4.
			// Equal arguments do not recurse.
			return big < toTake
				? PythagDiff(toTake, big)
				: Root(big * big - toTake * toTake);
		}

		/// <summary>
		/// Rounds number. prec specifies how many decimal points to keep
		/// </summary>
		/// <param name="x">Value to round</param>
		/// <param name="prec">Decimal precision</param>
		/// <returns>rounded value</returns>
		public static double Round(double x, int prec)
		{
			// Adding 0.5 before Floor rounds halves toward positive infinity: Round(2.5, 0) is 3
			// but Round(-2.5, 0) is -2. A negative prec rounds to tens, hundreds and so on:
			// Round(1234, -2) is 1200.
			double tenTimes = Math.Pow(10.0, prec);
			double oneUp = x * tenTimes + 0.5;
			return Math.Floor(oneUp) / tenTimes;
		}

		/// <summary>
		/// Truncates number to prec decimal points.
		/// </summary>
		/// <param name="x">Value to round</param>
		/// <param name="prec">Decimal precision</param>
		/// <returns>rounded value</returns>
		public static double Truncate(double x, int prec)
		{
			// Floor moves negative values away from zero, so Truncate(-1.25, 1) gives -1.3, not
			// -1.2.
			double tenTimes = Math.Pow(10.0, prec);
			double trunc = x * tenTimes;
			return Math.Floor(trunc) / tenTimes;
		}

		#endregion

		#region double limiters

		/// <summary>
		/// Constrain a number to within a range.
		/// </summary>
		/// <param name="value">Value to constrain</param>
		/// <param name="min">minimum allowed value</param>
		/// <param name="max">maximum allowed value</param>
		/// <returns>constrained value</returns>
		public static double Constrain(double value, double min, double max)
		{
			// max is tested first, so when min > max the result is max. NaN fails both tests and
			// is returned unchanged.
			if (value >= max)
				return max;
			if (value <= min)
				return min;
			return value;
		}

		/// <summary>
		/// Constrain a number to within a range.
		/// The parameter value is limited to range, and true is returned if limiting occurs.
		/// </summary>
		/// <param name="value">Value to constrain</param>
		/// <param name="min">minimum allowed value</param>
		/// <param name="max">maximum allowed value</param>
		/// <returns>true iff limiting occurs</returns>
		public static bool TryConstrain(ref double value, double min, double max)
		{
			// Strict comparisons mean a value already equal to a bound is not reported as limited.
			if (value > max)
			{
				value = max;
				return true;
			}
			if (value < min)
			{
				value = min;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Constrain a number to within a range.
		/// </summary>
		/// <param name="value">Value to constrain</param>
		/// <param name="min">minimum allowed value</param>
		/// <param name="max">maximum allowed value</param>
		/// <returns>constrained value</returns>
		public static int Constrain(int value, int min, int max)
		{
			// As the double version: max is tested first, so when min > max the result is max.
			if (value >= max)
				return max;
			if (value <= min)
				return min;
			return value;
		}

		/// <summary>
		/// Constrain an integer to within a range.
		/// The parameter value is limited to range, and true is returned if limiting occurs.
		/// </summary>
		/// <param name="value">Value to constrain (cannot be read-only,
		/// e.g., not a getter-only property)</param>
		/// <param name="min">minimum allowed value</param>
		/// <param name="max">maximum allowed value</param>
		/// <returns>true iff limiting occurs</returns>
		public static bool TryConstrain(ref int value, int min, int max)
		{
			if (value > max)
			{
				value = max;
				return true;
			}
			if (value < min)
			{
				value = min;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Safe extension of an existing range.
		/// If an extended range value is supplied,
		/// the range is updated, and true is returned.
		/// </summary>
		/// <param name="theMax">maximum range value to update</param>
		/// <param name="value">value to extend the range to, if needed</param>
		/// <returns>true iff the variable was updated</returns>
		public static bool UpdateMax(ref double theMax, double value)
		{
			// An equal value is not an update, and NaN never updates. Seeding theMax with
			// double.NegativeInfinity makes the first value always take effect.
			if (value <= theMax)
				return false;
			theMax = value;
			return true;
		}

		/// <summary>
		/// Safe extension of an existing range.
		/// If an extended range value is supplied, the range is updated, and true is returned.
		/// </summary>
		/// <param name="theMin">minimum range value to update</param>
		/// <param name="value">value to extend the range to, if needed</param>
		/// <returns>true iff the variable was updated</returns>
		public static bool UpdateMin(ref double theMin, double value)
		{
			if (value >= theMin)
				return false;
			theMin = value;
			return true;
		}

		/// <summary>
		/// Safe extension of an existing range.
		/// If an extended range value is supplied, the range is updated, and true is returned.
		/// </summary>
		/// <param name="theMin">minimum range value to update</param>
		/// <param name="theMax">maximum range value to update</param>
		/// <param name="value">value to extend the range to, if needed</param>
		/// <returns>true iff one or both variables were updated</returns>
		public static bool UpdateRange(ref double theMin, ref double theMax, double value)
		{
			// Both updates run unconditionally. With || the min update would be skipped whenever
			// max changed, and a range seeded as (+inf, -inf) would keep its infinite minimum
			// after the first value.
			bool ret = false;
			if (Number.UpdateMax(ref theMax, value))
				ret = true;
			if (Number.UpdateMin(ref theMin, value))
				ret = true;
			return ret;
		}

		#endregion

		#region Comparisons

		/// <summary>
		/// Finds how many decimal points to show a number
		/// </summary>
		/// <param name="x">The number to neaten</param>
		/// <param name="prec">The number of decimal points to show</param>
		/// <returns>The neatened number</returns>
		public static double Neaten(double x, out int prec)
		{
			return Neaten(x, out prec, 12);
		}
		/// <summary>
		/// Finds how many decimal points to show a number
		/// </summary>
		/// <param name="x">The number to neaten</param>
		/// <param name="prec">The number of decimal points to show</param>
		/// <param name="maxPrec">Maximum decimal digits to use</param>
		/// <returns>The neatened number</returns>
		public static double Neaten(double x, out int prec, int maxPrec)
		{
			// Starting at maxPrec, one decimal is dropped each time rounding to one fewer place
			// moves the value by less than 10^-prec. For 2.5 the loop reaches prec 1. There
			// Round(2.5, 0) = 3 differs by 0.5, which is at least 0.1, so it stops with prec = 1
			// and returns 2.5.
			prec = maxPrec;
			double tryPrec = Round(x, prec);
			while (prec > 0)
			{
				double okPrec = Round(x, prec - 1);
				double small = Math.Pow(10.0, -prec);
				int cmpp = Number.Compare(okPrec, tryPrec, small);
				if (cmpp == 0)
				{
					prec--;
					tryPrec = okPrec;
				}
				else
					return tryPrec;
			}
			// Reached only when every decimal dropped out, so prec is 0 here and the value is
			// rounded to a whole number.
			return Round(x, prec);
		}

		#region Print functions

		/// <summary>
		/// Create a string that shows a double using a specific number of decimal points.
		/// </summary>
		/// <param name="x">Number to print</param>
		/// <returns>string representing floating point number to 'dp' decimal points.</returns>
		public static string Print(double x)
		{
			// A dp of -1 makes Print choose the decimals through Neaten. A front of -1 means no
			// zero padding.
			return Print(x, -1, -1);
		}
		
		/// <summary>
		/// Create a string that shows a double using a specific number of decimal points.
		/// </summary>
		/// <param name="x">Number to print</param>
		/// <param name="dp">Number of decimal points to show</param>
		/// <returns>string representing floating point number to 'dp' decimal points.</returns>
		public static string Print(double x, int dp)
		{
			return Print(x, dp, -1);
		}

		/// <summary>
		/// Create a string that shows a double using a specific number of decimal points
		/// and a minmum number of characters in front of the decimal point
		/// Uses Utility.PointDisplayEnd to check for decimal point terminator.
		/// </summary>
		/// <param name="x">Number to print</param>
		/// <param name="dp">Number of decimal points to show</param>
		/// <param name="front">Minimum characters before the point</param>
		/// <returns>string representing floating point number to 'dp' decimal points.</returns>
		public static string Print(double x, int dp, int front)
		{
			// The sign is removed before rounding so that Round's half-up rule acts on the
			// magnitude: -2.5 at dp 0 prints "-3", not "-2". Zero padding therefore goes after the
			// minus: Print(-7, 0, 3) gives "-007".
			bool plus = x >= 0;
			if (!plus)
				x = -x;
			if (dp >= 0)
				x = Number.Round(x, dp);
			else
				x = Number.Neaten(x, out dp);
			string fmt;
			if (dp > 0)
			{
				// string.Format without a provider uses the current culture, so the decimal
				// separator follows the user's locale.
				fmt = "{0:f" + dp.ToString() + "}";
				fmt = string.Format(fmt, x);
				if (front > 0)
				{
					int val = Utility.PointDisplayEnd(fmt);
					if (val < front)
					{
						string z = new string('0', front - val);
						fmt = z + fmt;
					}
				}
			}
			else
			{
				// dp is 0 on this path. A negative dp was replaced by Neaten's precision, which
				// never goes below 0.
				fmt = string.Format("{0:f0}", x);
				if (front > 0)
				{
					int len = fmt.Length;
					if (len < front)
					{
						string z = new string('0', front - len);
						fmt = z + fmt;
					}
				}
			}
			return plus ? fmt : "-" + fmt;
		}

		/// <summary>
		/// Create a string that shows a integer with a minmum number of characters
		/// </summary>
		/// <param name="x">Number to print</param>
		/// <param name="front">Minimum characters</param>
		/// <returns>string representing integer with minmum chars</returns>
		public static string IntPrint(int x, int front)
		{
			bool plus = x >= 0;
			if (!plus)
				x = -x;
			string fmt = x.ToString();
			if (front > 0)
			{
				int len = fmt.Length;
				if (len < front)
				{
					string z = new string('0', front - len);
					fmt = z + fmt;
				}
			}
			return plus ? fmt : "-" + fmt;
		}

		#endregion

		/// <summary>
		/// Returns +ve if one is greater than two;
		/// returns -ve if two is greater than one;
		/// else returns zero if within the value of 'tol'
		/// </summary>
		/// <param name="one">First value</param>
		/// <param name="two">second value</param>
		/// <param name="tol">tolarence value</param>
		public static int Compare(double one, double two, double tol)
		{
			// The bounds are asymmetric. A difference of exactly -tol counts as equal, while
			// exactly +tol counts as greater: Compare(0, 0.5, 0.5) is 0, but Compare(0.5, 0, 0.5)
			// is 1.
			double diff = one - two;
			if (diff < -tol)
				return -1;
			if (diff >= tol)
				return 1;
			return 0;
		}

		/// <summary>
		/// Returns +ve if one is greater than two;
		/// returns -ve if two is greater than one;
		/// else returns zero if within the value of 'prec'
		/// </summary>
		/// <param name="one">First value</param>
		/// <param name="two">second value</param>
		/// <param name="prec">precision term</param>
		public static int ComparePrec(double one, double two, int prec)
		{
			// Here prec is a power-of-ten exponent, not a count of decimal places: prec = -2 gives
			// a tolerance of 0.005.
			double p = Math.Pow(10.0, prec);
			return Compare(one, two, 0.5 * p);
		}

		/// <summary>
		/// Reduces an integer that is synchronised modulo
		/// a range to the range, but continuing synchronised.
		/// A full value is supplied, modulo range defines a local
		/// value synchronised to the full value, and this function
		/// returns a nearby integer (by adding or subracting range)
		/// that matches the local modulo value and is nearish the
		/// full value
		/// </summary>
		/// <param name="full">The full value supplied</param>
		/// <param name="local">The local only known value</param>
		/// <param name="range">Range to assume</param>
		/// <returns>a value that approximately equals full but which,
		/// modulo 'range' equals 'local'</returns>
		public static int ModuloSynchInt(int full, int local, int range)
		{
			// Shifts full by a local correction of at most about half a range. With full 1005,
			// local 3 and range 10, dval is -2 and the result is 1003. With full 1009 and local 1,
			// dval is -8, becomes 2, and the result is 1011. This holds for non-negative full and
			// local in [0, range). C#'s % keeps the dividend's sign, so a negative full behaves
			// differently.
			int half = range / 2;
			int dval = local - full % range;
			if (dval > half)
				dval -= range;
			else if (dval <= -half)
				dval += range;
			return full + dval;
		}

		/// <summary>
		/// Closest integer to a floating point number, range as action of rounding
		/// </summary>
		/// <param name="x">Value to convert to integer</param>
		/// <returns>+/- 0.5 added, then cast to integer</returns>
		public static int ClosestInt(double x)
		{
			// The int cast truncates toward zero, so the 0.5 is subtracted for negatives to round
			// halves away from zero: 2.5 gives 3 and -2.5 gives -3.
			return (x >= 0) ? (int)(x + 0.5) : (int)(x - 0.5);
		}

		#endregion

		#region Normal distribution functions

		/// <summary>
		/// Commonly required normal SDs from the 'NormalSD' function
		/// </summary>
		public enum NormPercent
		{
			/// <summary>
			/// The value normally returned if NormalSD is called with a zero pcent value
			/// </summary>
			N1SD,
			/// <summary>
			/// The value returned if NormSD is called with a 95.x% value
			/// </summary>
			N95,
			/// <summary>
			/// As N95, with 99.x%
			/// </summary>
			N99,
			/// <summary>
			/// As N95, with 99.9%
			/// </summary>
			N99_9,
			/// <summary>
			/// As N95, with 99.99%
			/// </summary>
			N99_99,
			/// <summary>
			/// As N95, with 99.999%
			/// </summary>
			N99_999
		}

		/// <summary>
		/// Normal Distribution Function Table of Contents
		/// 0 1SD
		/// 1 +/- 95%
		/// 2 +/- 99%
		/// 3 +/- 99.9%
		/// 4 +/- 99.99%
		/// 5 +/- 99.999%
		/// </summary>
		/// <param name="pcent">Index to required value</param>
		/// <param name="twoTailed">whether the tail end values are both considered</param>
		public static double NormalSDs(NormPercent pcent, bool twoTailed)
		{
			// Two-tailed values are z-scores enclosing the central percentage; one-tailed values
			// are the one-sided quantiles. N1SD ignores twoTailed. An undefined enum value gives
			// 0, which makes PercentRangeToSD divide by zero.
			switch (pcent)
			{
				case NormPercent.N1SD:
					return 1.0;     // 1 Standard Deviation
				case NormPercent.N95:
					return twoTailed ? 1.96 : 1.6449;      // 95.0%
				case NormPercent.N99:
					return twoTailed ? 2.5758 : 2.3263;     // 99.0%
				case NormPercent.N99_9:
					return twoTailed ? 3.2905 : 3.0902;     // 99.9%
				case NormPercent.N99_99:
					return twoTailed ? 3.8906 : 3.719;      // 99.99%
				case NormPercent.N99_999:
					return twoTailed ? 4.4172 : 4.2649;     // 99.999%
				default:
					return 0.0;
			}
		}

		/// <summary>
		/// Normal Distribution Function Table of Contents
		/// 0 1SD
		/// 1 +/- 95%
		/// 2 +/- 99%
		/// 3 +/- 99.9%
		/// 4 +/- 99.99%
		/// 5 +/- 99.999%
		/// </summary>
		/// <param name="pcent">Index to required value</param>
		public static double NormalSDs(NormPercent pcent)
		{
			// Defaults to two-tailed, so the conversions below use 1.96 for N95.
			return NormalSDs(pcent, true);
		}

		/// <summary>
		/// Converts a standard deviation to the range of the given percent level
		/// </summary>
		/// <param name="sd">Standard deviation</param>
		/// <param name="pcent">Percent level</param>
		/// <returns>Percent range</returns>
		public static double SDToPercentRange(double sd, NormPercent pcent)
		{
			// For example, sd 2 at N95 gives 3.92.
			return sd * Number.NormalSDs(pcent);
		}

		/// <summary>
		/// Converts the range of the given percent level to a standard deviation
		/// </summary>
		/// <param name="range">Percent range</param>
		/// <param name="pcent">Percent level</param>
		/// <returns>Standard deviation</returns>
		public static double PercentRangeToSD(double range, NormPercent pcent)
		{
			return range / Number.NormalSDs(pcent);
		}
		/// <summary>
		/// Converts the standard deviation to a 95% level
		/// </summary>
		/// <param name="sd">Standard deviation</param>
		/// <returns>95-level</returns>
		public static double SDTo95(double sd)
		{
			return sd * Number.NormalSDs(NormPercent.N95);
		}

		/// <summary>
		/// Converts the 95% level to standard deviation
		/// </summary>
		/// <param name="range">95-level</param>
		/// <returns>Standard deviation</returns>
		public static double P95ToSD(double range)
		{
			return range / Number.NormalSDs(NormPercent.N95);
		}
		#endregion

		#region level10 numbers
		/// <summary>
		/// Get mantissa and exponent of floating point number
		/// </summary>
		public static void Get10(double value, out double mantissa, out int exponent)
		{
			// Zero is handled separately because Log10(0) is negative infinity.
			if (value == 0)
				mantissa = exponent = 0;
			else
			{
				double sgn = value < 0 ? -1 : 1;
				double log = Math.Log10(value * sgn);
				// The int cast truncates toward zero, so logs below 0 are floored explicitly.
				// 250 gives exponent 2 and mantissa 2.5; 0.05 gives exponent -2 and
				// mantissa 5. The mantissa keeps the sign of value.
				exponent = (log < 0 ? (int)Math.Floor(log) : (int)log);
				mantissa = value * Math.Pow(10, -exponent);
			}
		}

		/// <summary>
		/// Recombine mantissa and exponent to floating point value
		/// </summary>
		public static double Set10(double mantissa, int exponent)
		{
			return mantissa * Math.Pow(10, exponent);
		}

		/// <summary>
		/// Get next mantissa level up with the specified levels.
		/// Standard levels are {1,2,4,5}
		/// </summary>
		public static double Bigger10(double value, double[] levels)
		{
			// The comparison is strict, so a mantissa equal to a level moves to the next one. With
			// the standard levels, 320 gives 400, 4 gives 5, and 700 gives 1000. Negative values
			// grow in magnitude: -320 gives -400.
			if (value == 0)
				return 0;
			double mant;
			int expo;
			Get10(value, out mant, out expo);
			double abs = mant < 0 ? -mant : mant;
			bool fit = false;
			int n = levels.Length;
			for (int i = 0; !fit && i < n; i++)
				if (abs < levels[i])
				{
					abs = levels[i];
					fit = true;
				}
			if (!fit)
				abs = 10;
			mant = mant < 0 ? -abs : abs;
			return Set10(mant, expo);
		}

		/// <summary>
		/// Get next mantissa level with standard level values
		/// </summary>
		public static double Bigger10Std(double value)
		{
			return Bigger10(value, StdLevels);
		}

		/// <summary>
		/// Largest item in {levels * 10^x}
		/// that is smaller than value
		/// </summary>
		public static double Smaller10(double value, double[] levels)
		{
			// Levels are scanned from the top for the largest one strictly below the mantissa.
			// When none is below, a tenth of the top level is used. With the standard levels, 300
			// gives 200, 200 gives 100, and 100 gives 50.
			if (value == 0)
				return 0;
			double mant;
			int expo;
			Get10(value, out mant, out expo);
			double abs = mant < 0 ? -mant : mant;
			bool fit = false;
			int n = levels.Length;
			for (int i = 0; !fit && i < n; i++)
			{
				int j = n - i - 1;
				if (abs > levels[j])
				{
					abs = levels[j];
					fit = true;
				}
			}
			if (!fit)
				abs = 0.1 * levels[n - 1];
			mant = mant < 0 ? -abs : abs;
			return Set10(mant, expo);
		}

		/// <summary>
		/// Get next mantissa level down with standard level values
		/// </summary>
		public static double Smaller10Std(double value)
		{
			return Smaller10(value, StdLevels);
		}

		/// <summary>
		/// Produces a range of number that are integer multiples of
		/// the next mantissa level with standard level values.
		/// </summary>
		public static void Range10(ref double start, ref double end, double[] levels)
		{
			// Swapping the arguments guarantees start <= end on return.
			if (end < start)
			{
				Range10(ref end, ref start, levels);
				return;
			}
			double gap = end - start;
			double ans;
			// A near-zero gap would make Get10 meaningless, so a step of 1 is used and the ends
			// snap to whole numbers.
			if (gap < 1e-5)
				ans = 1;
			else
			{
				double mant;
				int expo;
				Get10(gap, out mant, out expo);
				bool fit = false;
				int n = levels.Length;
				for (int i = 0; !fit && i < n; i++)
					if (mant < levels[i])
					{
						mant = levels[i];
						fit = true;
					}
				if (!fit)
				{
					expo++;
					mant = 1;
				}
				// The step is derived from the gap's bumped mantissa. A gap of 44 bumps to 5,
				// giving step 10, so (3, 47) becomes (0, 50). A gap of 0.3 bumps to 4, giving step
				// 0.05. A gap of 70 overflows to 1 at exponent 2, giving step 10.
				double cm;
				if (mant >= 5)
					cm = 1;
				else if (mant >= 2)
					cm = 0.5;
				else
					cm = 0.1;
				ans = Set10(cm, expo);
			}
			// end rounds up and start rounds down, so the snapped range always contains the
			// original one.
			end = ans * Math.Ceiling(end / ans);
			start = ans * Math.Floor(start / ans);
		}

		/// <summary>
		/// Produces a range of number that are integer multiples of
		/// the next mantissa level with standard level values.
		/// </summary>
		public static void Range10Std(ref double start, ref double end)
		{
			Range10(ref start, ref end, StdLevels);
		}

		#endregion

		#region Statistical constants

		/// <summary>
		/// Calculates sample variance
		/// 
		///		       n                        n      2
		///		      ___                      ___   /
		///		      \                        \    /
		///		    n *  >   items[i] ^ 2     -  >   items[i]
		///		      /__                      /__ \   /__
		///		      i = 1                    i = 1    i = 1
		///		Result = -----------------------------------------
		///		                   2
		///		                  n * (n - 1)
		/// </summary>
		/// <param name="count">Number of items in sample</param>
		/// <param name="sigmaX">Sum total of each item in sample</param>
		/// <param name="sigmaX2">Sum total of square of each item in sample</param>
		/// <returns>Sample variance</returns>
		public static double CalcSampleVar(int count, double sigmaX, double sigmaX2)
		{
			// Fewer than two items return 0; at count 1 the denominator would be zero. For items
			// 1, 2, 3 (count 3, sigmaX 6, sigmaX2 14) the result is (42 - 36) / 6 = 1.
			// Cancellation can leave a tiny negative result, which Root tolerates.
			if (count < 2)
				return 0.0;
			double rat = 1.0 / ((double)count * (count - 1));
			return rat * (count * sigmaX2 - sigmaX * sigmaX);
		}

		/// <summary>
		/// Returns the covariance from sigmaXY for the given sigmaX and sigmaY over a
		/// certain number of variates.
		/// </summary>
		/// <param name="count">Number of items in sample</param>
		/// <param name="sigmaX">Sum total of each 'x' item in sample</param>
		/// <param name="sigmaY">Sum total of each 'y' counterpart item in sample</param>
		/// <param name="sigmaXY">Sum total of product of 'x' and 'y' for each item in sample</param>
		public static double CalcSampleCovar(int count, double sigmaX, double sigmaY, double sigmaXY)
		{
			if (count < 2)
				return 0.0;
			double rat = 1.0 / ((double)count * (count - 1));
			return rat * (count * sigmaXY - sigmaX * sigmaY);
		}

		/// <summary>
		/// Calculate correlation from covariance of items X and Y,
		/// and their standard deviations.
		/// </summary>
		/// <param name="covarXY">Covariance of XY; use CalcCovar</param>
		/// <param name="sdX">Standard deviation of items X over a sample</param>
		/// <param name="sdY">SD of items Y over a sample</param>
		public static double CalcCorrelation(double covarXY, double sdX, double sdY)
		{
			// A zero SD divides by zero and gives infinity or NaN.
			return covarXY / (sdX * sdY);
		}

		/// <summary>
		/// Returns the covariance of two series calculated from correlation and SDs
		/// </summary>
		public static double CalcCovarFromCorrel(double correlXY, double sdX, double sdY)
		{
			return correlXY * sdX * sdY;
		}

		/// <summary>
		/// Calculates sample standard deviation from the square root
		/// of the variance, multiplied by 'n' standard deviations
		/// deduced from the percent value supplied 
		/// </summary>
		/// <param name="count">Number of items in sample</param>
		/// <param name="sigmaX">Sum total of each item in sample</param>
		/// <param name="sigmaX2">Sum total of square of each item in sample</param>
		/// <param name="pcent">Percent for SD deviation measure</param>
		/// <returns>Sample variance</returns>
		public static double CalcSampleSD(int count, double sigmaX,
			double sigmaX2, NormPercent pcent)
		{
			// The result is a multiple of the SD, not the SD itself. With the default N95, items
			// 1, 2, 3 give 1.96.
			if (count < 2)
				return 0.0;
			double vr = CalcSampleVar(count, sigmaX, sigmaX2);
			return Number.NormalSDs(pcent) * Number.Root(vr);
		}

		/// <summary>
		/// Calculates sample standard deviation from the square root
		/// of the variance, multiplied by two, about the 95% part
		/// of the standard normal distribution.
		/// </summary>
		/// <param name="count">Number of items in sample</param>
		/// <param name="sigmaX">Sum total of each item in sample</param>
		/// <param name="sigmaX2">Sum total of square of each item in sample</param>
		/// <returns>Sample variance</returns>
		public static double CalcSampleSD(int count, double sigmaX, double sigmaX2)
		{
			return CalcSampleSD(count, sigmaX, sigmaX2, NormPercent.N95);
		}
		#endregion

		#region Randoms
		/// <summary>
		/// The draw lies in [0, 100). A percent of 100 is therefore never exceeded, and
		/// RandomBelowPercent(100) is always true.
		/// </summary>
		public static bool RandomAbovePercent(double percent)
		{
			return Number.RandomLinear(0, 100) > percent;
		}
		public static bool RandomAbovePercent(Random random, double percent)
		{
			return Number.RandomLinear(random, 0, 100) > percent;
		}
		public static bool RandomBelowPercent(double percent)
		{
			// A percent of 0 is never true, since the draw is at least 0.
			return Number.RandomLinear(0, 100) < percent;
		}
		public static bool RandomBelowPercent(Random random, double percent)
		{
			return Number.RandomLinear(random, 0, 100) < percent;
		}
		public static int RandomInt(int min, int max)
		{
			// Random.Next excludes its upper bound, so max + 1 makes max itself reachable. Next
			// throws when min exceeds max + 1.
			return DefRandom.Next(min, max + 1);
		}

		public static int RandomInt(Random random, int min, int max)
		{
			return random.Next(min, max + 1);
		}

		public static double RandomLinear(Random random, double min, double max)
		{
			// NextDouble lies in [0, 1), so the result lies in [min, max) and never equals max.
			return min + random.NextDouble() * (max - min);
		}

		/// <summary>
		/// Uniform distribution of values from min to max
		/// </summary>
		/// <param name="min">minimum value to return</param>
		/// <param name="max">maximum value to return</param>
		/// <returns>random value</returns>
		public static double RandomLinear(double min, double max)
		{
			return RandomLinear(DefRandom, min, max);
		}

		/// <summary>
		/// Returns pseudo normal distribution
		/// </summary>
		/// <param name="random">Pseudo random source</param>
		/// <param name="sd">Standard deviation</param>
		/// <returns>pseudo random value</returns>
		public static double RandomNormal(Random random, double sd)
		{
			return RandomNormal(random, sd, 0.0, 10);
		}

		/// <summary>
		/// Returns pseudo normal distribution with central mean
		/// </summary>
		/// <param name="random">Pseudo random source</param>
		/// <param name="sd">Standard deviation</param>
		/// <param name="mean">central mean value</param>
		/// <returns>pseudo random value</returns>
		public static double RandomNormal(Random random, double sd, double mean)
		{
			return RandomNormal(random, sd, mean, 10);
		}

		/// <summary>
		/// Returns pseudo normal distribution with central mean
		/// </summary>
		/// <param name="random">Pseudo random source</param>
		/// <param name="sd">Standard deviation</param>
		/// <param name="mean">central mean value</param>
		/// <param name="nCount">number of samples to sum</param>
		/// <returns>pseudo random value</returns>
		public static double RandomNormal(Random random, double sd,
			double mean, int nCount)
		{
			// Each term has variance 1/12, so the sum is scaled by sqrt(12/nCount) to standard
			// deviation 1 before scaling by sd. The result always stays within mean
			// ± sd*sqrt(3*nCount), so there are no unbounded tails.
			double sum = 0.0;
			for (int n = 0; n < nCount; ++n)
				sum += RandomLinear(random, -0.5, 0.5);
			return mean + sd * sum * Root(12.0 / nCount);
		}

		/// <summary>
		/// Returns pseudo normal distribution
		/// </summary>
		/// <param name="sd">Standard deviation</param>
		/// <returns>pseudo random value</returns>
		public static double RandomNormal(double sd)
		{
			return RandomNormal(DefRandom, sd, 0.0, 10);
		}

		/// <summary>
		/// Returns pseudo normal distribution with central mean
		/// </summary>
		/// <param name="sd">Standard deviation</param>
		/// <param name="mean">central mean value</param>
		/// <returns>pseudo random value</returns>
		public static double RandomNormal(double sd, double mean)
		{
			return RandomNormal(DefRandom, sd, mean, 10);
		}

		/// <summary>
		/// Returns pseudo normal distribution with central mean
		/// </summary>
		/// <param name="sd">Standard deviation</param>
		/// <param name="mean">central mean value</param>
		/// <param name="nCount">number of samples to sum</param>
		/// <returns>pseudo random value</returns>
		public static double RandomNormal(double sd, double mean, int nCount)
		{
			return RandomNormal(DefRandom, sd, mean, nCount);
		}

		/// <summary>
		/// Returns 2-d 'bivariate' normal distribution as a
		/// non-negative radial offset from a central origin.
		/// Lots of outliers where sd is big compared to 1.
		/// Statistically, it has the Lebesgue measure of
		/// an un-normalised chi squared distribution with
		/// two degrees of freedom, which also has an expected
		/// value that is the square root of two times sd.
		/// </summary>
		/// <param name="random">Pseudo random source</param>
		/// <param name="sd">Standard deviation</param>
		/// <returns>pseudo random value</returns>
		public static double RandomFish(Random random, double sd)
		{
			return RandomFish(random, sd, 0.0, 10);
		}

		/// <summary>
		/// Returns 2-d 'bivariate' normal distribution as a
		/// non-negative radial offset from an offset origin.
		/// Lots of outliers where sd is big compared to 1.
		/// That sd is assumed the same in x and y directions.
		/// Statistically, it has the Lebesgue measure of
		/// an un-normalised non-central chi squared distribution
		/// with two degrees of freedom, which also has an
		/// expected value that is the square root of two times sd
		/// plus the central mean.
		/// </summary>
		/// <param name="random">Pseudo random source</param>
		/// <param name="sd">Standard deviation</param>
		/// <param name="mean">central mean value</param>
		/// <returns>pseudo random value</returns>
		public static double RandomFish(Random random, double sd, double mean)
		{
			return RandomFish(random, sd, mean, 10);
		}

		/// <summary>
		/// Returns 2-d 'bivariate' normal distribution as a
		/// non-negative radial offset from an offset origin.
		/// Lots of outliers where sd is big compared to 1.
		/// That sd is assumed the same in x and y directions.
		/// </summary>
		/// <param name="random">Pseudo random source</param>
		/// <param name="sd">Standard deviation</param>
		/// <param name="mean">central mean value</param>
		/// <param name="nCount">number of samples to sum</param>
		/// <returns>pseudo random value</returns>
		public static double RandomFish(Random random, double sd, double mean, int nCount)
		{
			// mean offsets both coordinates, so the distance is measured from the origin to a
			// cloud centred on (mean, mean). The result is never negative.
			double x = RandomNormal(random, sd, mean, nCount);
			double y = RandomNormal(random, sd, mean, nCount);
			return Number.Pythag(x, y);
		}

		/// <summary>
		/// Returns 2-d 'bivariate' normal distribution as a
		/// non-negative radial offset from a central origin.
		/// Lots of outliers where sd is big compared to 1.
		/// </summary>
		/// <param name="sd">Standard deviation</param>
		/// <returns>pseudo random value</returns>
		public static double RandomFish(double sd)
		{
			return RandomFish(DefRandom, sd, 0.0, 10);
		}

		/// <summary>
		/// Returns 2-d 'bivariate' normal distribution as a
		/// non-negative radial offset from an offset origin.
		/// Lots of outliers where sd is big compared to 1.
		/// That sd is assumed the same in x and y directions.
		/// </summary>
		/// <param name="sd">Standard deviation</param>
		/// <param name="mean">central mean value</param>
		/// <returns>pseudo random value</returns>
		public static double RandomFish(double sd, double mean)
		{
			return RandomFish(DefRandom, sd, mean, 10);
		}

		/// <summary>
		/// Returns 2-d 'bivariate' normal distribution as a
		/// non-negative radial offset from an offset origin.
		/// Lots of outliers where sd is big compared to 1.
		/// That sd is assumed the same in x and y directions.
		/// </summary>
		/// <param name="sd">Standard deviation</param>
		/// <param name="mean">central mean value</param>
		/// <param name="nCount">number of samples to sum</param>
		/// <returns>pseudo random value</returns>
		public static double RandomFish(double sd, double mean, int nCount)
		{
			return RandomFish(DefRandom, sd, mean, nCount);
		}

		/// <summary>
		/// Shared by every overload that takes no Random. System.Random is not built for concurrent
		/// use, so threads drawing at the same time should pass their own instance.
		/// </summary>
		private static Random DefRandom = new Random();

		#endregion

	}
}
