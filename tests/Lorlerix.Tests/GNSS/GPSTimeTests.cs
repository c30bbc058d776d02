using System;
using IXMETRA.GNSS;
using Xunit;

namespace Lorlerix.Tests
{
    public class GPSTimeTests
    {
        // 2013-01-01 00:00:00 UTC is GPS week 1721, Tuesday, with the 16 leap seconds of that time.
        [Fact]
        public void ConvertsUTCToWeekAndSecondsAndBack()
        {
            DateTime utc = new DateTime(2013, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            GPSTime time = GPSTime.FromUTC(utc);
            Assert.Equal(1721, time.Week);
            Assert.Equal(2 * GPSTime.SecsInDay + 16.0, time.Seconds, 6);
            Assert.Equal(2, time.Day);
            Assert.Equal(utc, time.UTC);
        }

        // Seconds outside the week carry into the week number, both ways.
        [Fact]
        public void NormalisesSecondsIntoTheWeek()
        {
            GPSTime late = new GPSTime(1721, GPSTime.SecsInWeek + 5.0);
            Assert.Equal(1722, late.Week);
            Assert.Equal(5.0, late.Seconds, 9);

            GPSTime early = new GPSTime(5, -10.0);
            Assert.Equal(4, early.Week);
            Assert.Equal(GPSTime.SecsInWeek - 10.0, early.Seconds, 9);

            Assert.Equal(15.0, (late - early).TotalSeconds - (1722 - 4 - 1) * GPSTime.SecsInWeek, 6);
        }
    }
}
