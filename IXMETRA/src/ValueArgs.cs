/*
 * Carries one read-only value with an event, and lets a handler pull it out of plain EventArgs.
 */
using System;

namespace IXMETRA
{
	public class ValueArgs<T>: EventArgs
	{
		#region Construct

		public ValueArgs(T _value)
		{
			value = _value;
		}
		#endregion

		/// <summary>
		/// The carried value
		/// </summary>
		public T Value { get { return value; } }

		public static bool TryGetValue(EventArgs args, out T value)
		{
			// Null, or args of any other type, give false and default(T).
			ValueArgs<T> x = args as ValueArgs<T>;
			if (x == null)
			{
				value = default(T);
				return false;
			}
			value = x.Value;
			return true;
		}

		#region Fields

		T value;

		#endregion
	}
}
