// Stand-in for the unit's clock and time zone (device only): the settings are recorded, this machine's clock is never set.
using System;

namespace Lorlerix.Mmi
{
    /// <summary>
    /// Keeps the unit's clock on UTC and in step with the receiver's time.
    /// </summary>
    public static class Time
    {
        /// <summary>
        /// A clock further than this from the receiver's time is set again.
        /// </summary>
        public static readonly TimeSpan MaxDifference = TimeSpan.FromSeconds(2);

        public static bool TimeZoneIsUTC { get; private set; }

        /// <summary>
        /// The receiver time the clock was last set to, or null.
        /// </summary>
        public static DateTime? LastClockSet { get; private set; }

        public static void SetTimeZoneToUTC()
        {
            TimeZoneIsUTC = true;
        }

        /// <summary>
        /// Sets the clock to the receiver's UTC time when they differ by more than MaxDifference.
        /// </summary>
        public static void CheckTime(DateTime utcTime)
        {
            if (utcTime == DateTime.MinValue)
            {
                return;
            }
            TimeSpan difference = DateTime.UtcNow - utcTime;
            if (difference.Duration() > MaxDifference)
            {
                LastClockSet = utcTime;
            }
        }
    }
}
