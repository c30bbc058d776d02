/*
 * Converts strings to int, double or an enum and returns false instead of throwing, leaving output
 * at its prior value on failure.
 */
using System;
using System.Globalization;

namespace Lorlerix.API.Tools
{
	public static class StringTo
	{
		public static bool Int(string input, ref int output)
		{
			bool success = true;

			
			try
			{
				// Null or empty input returns false before any parsing is tried.
				if(string.IsNullOrEmpty(input))
					return false;

				// An overflow or a bad format throws, and the catch turns that into false.
				output = int.Parse(input);
			}
			catch
			{
				success = false;
			}
			return success;
		}

		public static bool Int(string input, NumberStyles styles, IFormatProvider provider, ref int output)
		{
			bool success = true;
			try
			{
				if (string.IsNullOrEmpty(input))
					return false;
				
				output = int.Parse(input, styles, provider);
			}
			catch
			{
				success = false;
			}
			return success;
		}

		public static bool Double(string input, ref double output)
		{
			bool success = true;
			try
			{
				if(string.IsNullOrEmpty(input))
					return false;

				output = double.Parse(input);
			}
			catch
			{
				success = false;
			}

			return success;
		}

		public static bool Enumeration<EnumType>(string input, ref EnumType output)
		{
			bool success = true;
			try
			{
				// The enum type comes from output's current value, and case is ignored, so "red"
				// matches Red; null or empty input throws and yields false.
				output = (EnumType)(Enum.Parse(output.GetType(), input, true));
			}
			catch
			{
				success = false;
			}

			return success;
		}
	}
}
