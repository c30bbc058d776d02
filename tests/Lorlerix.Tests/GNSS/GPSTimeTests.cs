/*
 * Tests GPS time arithmetic and the GNSS types built on it. They cover conversion between UTC and
 * week plus seconds of week, carrying seconds into the week number, and UTC from leap-second
 * parameters both directly and through an almanac. They also cover ephemeris validity across a
 * week rollover, Glonass ephemeris cloning and calculation, dual-frequency ionospheric delay for
 * five systems, and decoding of a truncated measurement list. Each test builds its own objects,
 * and the only shared piece is the helper at the end that makes a slot 1 Glonass ephemeris in week
 * 2000. The two theories pick one switch branch per system name.
 */
using System;
using IXMETRA;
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
            // 1 January 2013 is a Tuesday, so it is day 2 of a week that starts on Sunday, giving
            // 2 × 86400 + 16 = 172816 seconds into week 1721.
            DateTime utc = new DateTime(2013, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            GPSTime time = GPSTime.FromUTC(utc);
            Assert.Equal(1721, time.Week);
            // The comparison is to six decimal places, so the 16 leap seconds must be added
            // exactly and not rounded to whole minutes.
            Assert.Equal(2 * GPSTime.SecsInDay + 16.0, time.Seconds, 6);
            Assert.Equal(2, time.Day);
            // The way back to UTC has to take off the same 16 seconds, or the result lands 16 s
            // late.
            Assert.Equal(utc, time.UTC);
        }

        // Seconds outside the week carry into the week number, both ways.
        [Fact]
        public void NormalisesSecondsIntoTheWeek()
        {
            // SecsInWeek + 5 overflows the week by 5 s, so the week goes from 1721 to 1722 and
            // only 5 s remain.
            GPSTime late = new GPSTime(1721, GPSTime.SecsInWeek + 5.0);
            Assert.Equal(1722, late.Week);
            Assert.Equal(5.0, late.Seconds, 9);

            // A negative second count borrows one week: week 5 with -10 s becomes week 4 with
            // SecsInWeek - 10 s.
            GPSTime early = new GPSTime(5, -10.0);
            Assert.Equal(4, early.Week);
            Assert.Equal(GPSTime.SecsInWeek - 10.0, early.Seconds, 9);

            // The difference is (1722 - 4) weeks + 5 s - (SecsInWeek - 10 s), which is (1722 - 4 -
            // 1) weeks + 15 s. Taking off the whole weeks therefore leaves 15.
            Assert.Equal(15.0, (late - early).TotalSeconds - (1722 - 4 - 1) * GPSTime.SecsInWeek, 6);
        }

        // Leap second at the end of day 4 of week 1929, 17 s before and 18 s after: an hour
        // before it falls on the leap-second day, and ten weeks later the new count applies.
        [Fact]
        public void CalcUTCAroundALeapSecond()
        {
            // With A0 and A1 at zero, the only offset is the whole leap-second count, so each
            // expected time is just the GPS time less 17 or 18 s.
            UTC utc = new UTC();
            utc.A0 = 0.0;
            utc.A1 = 0.0;
            utc.DtLS = 17;
            utc.DtLSF = 18;
            utc.WnLSF = 1929;
            utc.Dn = 4;

            // 4 × 86400 - 3600 = 342000 s, so the old count of 17 gives an expected 341983 s in
            // the same week.
            GPSTime before = new GPSTime(1929, 4 * GPSTime.SecsInDay - 3600.0);
            Assert.Equal(new GPSTime(1929, 4 * GPSTime.SecsInDay - 3600.0 - 17.0).DateTime, utc.CalcUTC(before));

            // Week 1939 is ten weeks past WnLSF 1929, so the new count of 18 applies: 100000 - 18
            // = 99982 s.
            GPSTime later = new GPSTime(1939, 100000.0);
            Assert.Equal(new GPSTime(1939, 100000.0 - 18.0).DateTime, utc.CalcUTC(later));

            // The almanac hands the same times back through its parameter.
            Almanac almanac = new Almanac();
            // ToI is set after Copy, so the copied leap-second values stay as they are and only
            // the time of issue is changed to week 1930.
            almanac.UTC.Copy(utc);
            almanac.UTC.ToI = new GPSTime(1930, 0.0);
            // The out value is reset before each almanac call, so each assertion sees what that
            // call wrote and not a value left by the call before.
            DateTime utcTime = DateTime.MinValue;
            Assert.True(almanac.CalcUTC(later, ref utcTime));
            Assert.Equal(utc.CalcUTC(later), utcTime);
            utcTime = DateTime.MinValue;
            Assert.True(almanac.CalcUTCShort(later, ref utcTime));
            Assert.Equal(utc.CalcUTCShort(later), utcTime);
        }

        // An ephemeris whose clock epoch is 25 minutes before a week rollover is still valid
        // 5 minutes after it.
        [Fact]
        public void EphemerisStaysValidAcrossWeekRollover()
        {
            // Only PRN, both epochs and RootA are set, and every other orbit term keeps its
            // default.
            GPSEphemeride orb = new GPSEphemeride();
            orb.PRN = new PRN(3);
            // 603000 s is 1800 s before the end of the week (604800 s). The check time, 300 s into
            // week 1186, is 2100 s after this epoch, so the age has to be counted across the week
            // boundary.
            orb.ToC = new GPSTime(1185, 603000.0);
            orb.ToE = new GPSTime(1185, 603000.0);
            orb.RootA = 5153.710401535034;
            // A fresh Result is passed in, and only the return value is checked.
            Assert.True(orb.CalculatePosn(new GPSTime(1186, 300.0), new GPSEphemeride.Result()));
        }

        // A newer block given to a cloned Glonass ephemeris leaves the original untouched.
        [Fact]
        public void GlonassEphemerisCloneUpdatesOnItsOwn()
        {
            // The original holds one block, with Tb 900 and time of issue 1000 s.
            GlonassEphemeris original = new GlonassEphemeris();
            original.Update(MakeGlonassEphemeride(900.0, 1000.0));
            GlonassEphemeris clone = (GlonassEphemeris)original.Clone();
            // The second block has a later Tb (2700) and a later time of issue (3000 s), and
            // Update reports that it took it.
            Assert.True(clone.Update(MakeGlonassEphemeride(2700.0, 3000.0)));
            // The clone counts two ephemerides while the original still counts one, so the clone's
            // satellite data is separate from the original's.
            Assert.Equal(2, clone.GetSV(0).NmrEphem);
            Assert.Equal(1, original.GetSV(0).NmrEphem);
        }

        // The calculator over an ephemeris of slot 1 hands the healthy position back to the caller.
        [Fact]
        public void GlonassEphemerisCalcHandsBackTheHealthyPosition()
        {
            GlonassEphemeris ephemeris = new GlonassEphemeris();
            ephemeris.Update(MakeGlonassEphemeride(900.0, 1000.0));
            GlonassEphemerisCalc calc = new GlonassEphemerisCalc(ephemeris);
            // The result starts null and is filled through the ref parameter, so IsValid can only
            // be read after a call that returned true.
            GlonassEphemeride.Result result = null;
            // The requested time, 1000 s in week 2000, is the same as the block's time of issue.
            Assert.True(calc.CalculateHealthyPosn(new Slot(1), new GPSTime(2000, 1000.0), ref result));
            Assert.True(result.IsValid);
        }

        // Smoothed ranges of 100 m on the first band and 101 m on L2 put a delay of the band
        // factor times that 1 m on the first band, and the caller gets it back.
        [Theory]
        [InlineData("GPS", 1.54572778)]
        [InlineData("Galileo", 1.54572778)]
        [InlineData("Beidou", 1.54572778)]
        [InlineData("QZSS", 1.54572778)]
        [InlineData("Glonass", 49.0 / 32.0)]
        public void CalcIonoDelayHandsBackTheDelay(string system, double expected)
        {
            // done starts false, so a name that matches no case fails the Assert.True below.
            QValue delay = QValue.Default;
            bool done = false;
            switch (system)
            {
                case "GPS":
                {
                    // The smoothed ranges differ by 1 m, so the expected delay equals the band
                    // factor f2²/(f1² - f2²). For GPS L1 and L2 with the ratio 154/120 this is
                    // 1.54572778.
                    GPSMeasSV sv = new GPSMeasSV(new PRN(5));
                    GPSMeas l1 = new GPSMeas(GPSFreqy.L1); l1.SetSmoothRange(100.0); sv.AddMeas(l1);
                    GPSMeas l2 = new GPSMeas(GPSFreqy.L2); l2.SetSmoothRange(101.0); sv.AddMeas(l2);
                    done = sv.CalcIonoDelay(ref delay);
                    break;
                }
                case "Galileo":
                {
                    // Galileo, Beidou and QZSS use the same GPSFreqy L1 and L2 bands as GPS, so
                    // they expect the same factor.
                    GalileoMeasSV sv = new GalileoMeasSV(new PRN(5));
                    GalileoMeas l1 = new GalileoMeas(GPSFreqy.L1); l1.SetSmoothRange(100.0); sv.AddMeas(l1);
                    GalileoMeas l2 = new GalileoMeas(GPSFreqy.L2); l2.SetSmoothRange(101.0); sv.AddMeas(l2);
                    done = sv.CalcIonoDelay(ref delay);
                    break;
                }
                case "Beidou":
                {
                    BeidouMeasSV sv = new BeidouMeasSV(new PRN(5));
                    BeidouMeas l1 = new BeidouMeas(GPSFreqy.L1); l1.SetSmoothRange(100.0); sv.AddMeas(l1);
                    BeidouMeas l2 = new BeidouMeas(GPSFreqy.L2); l2.SetSmoothRange(101.0); sv.AddMeas(l2);
                    done = sv.CalcIonoDelay(ref delay);
                    break;
                }
                case "QZSS":
                {
                    QZSSMeasSV sv = new QZSSMeasSV(new PRN(5));
                    QZSSMeas l1 = new QZSSMeas(GPSFreqy.L1); l1.SetSmoothRange(100.0); sv.AddMeas(l1);
                    QZSSMeas l2 = new QZSSMeas(GPSFreqy.L2); l2.SetSmoothRange(101.0); sv.AddMeas(l2);
                    done = sv.CalcIonoDelay(ref delay);
                    break;
                }
                case "Glonass":
                {
                    // With the Glonass ratio 9/7, the factor is 49/(81 - 49) = 49/32 = 1.53125.
                    GlonassMeasSV sv = new GlonassMeasSV(new Slot(5));
                    GlonassMeas l1 = new GlonassMeas(GlonassFrequency.L1); l1.SetSmoothRange(100.0); sv.AddMeas(l1);
                    GlonassMeas l2 = new GlonassMeas(GlonassFrequency.L2); l2.SetSmoothRange(101.0); sv.AddMeas(l2);
                    done = sv.CalcIonoDelay(ref delay);
                    break;
                }
            }
            Assert.True(done);
            Assert.Equal(expected, delay.Value, 6);
        }

        // A measurement list whose buffer lost its last byte does not decode, while the whole
        // buffer does.
        [Theory]
        [InlineData("GPS")]
        [InlineData("Galileo")]
        [InlineData("Beidou")]
        [InlineData("QZSS")]
        [InlineData("Glonass")]
        public void TruncatedMeasSVListFailsToDecode(string system)
        {
            // The switch sets both the filled list and a factory for empty lists of the same type.
            IFlattenable list = null;
            System.Func<IFlattenable> fresh = null;
            switch (system)
            {
                case "GPS":
                {
                    GPSMeasSVList gps = new GPSMeasSVList();
                    gps.AddFreq(new PRN(5), GPSFreqy.L1).SetRange(100.0);
                    list = gps; fresh = () => new GPSMeasSVList();
                    break;
                }
                case "Galileo":
                {
                    GalileoMeasSVList gal = new GalileoMeasSVList();
                    gal.AddFreq(new PRN(5), GPSFreqy.L1).SetRange(100.0);
                    list = gal; fresh = () => new GalileoMeasSVList();
                    break;
                }
                case "Beidou":
                {
                    BeidouMeasSVList bds = new BeidouMeasSVList();
                    bds.AddFreq(new PRN(5), GPSFreqy.L1).SetRange(100.0);
                    list = bds; fresh = () => new BeidouMeasSVList();
                    break;
                }
                case "QZSS":
                {
                    QZSSMeasSVList qzss = new QZSSMeasSVList();
                    qzss.AddFreq(new PRN(5), GPSFreqy.L1).SetRange(100.0);
                    list = qzss; fresh = () => new QZSSMeasSVList();
                    break;
                }
                case "Glonass":
                {
                    GlonassMeasSVList glo = new GlonassMeasSVList();
                    glo.AddFreq(new Slot(5), GlonassFrequency.L1, 1).SetRange(100.0);
                    list = glo; fresh = () => new GlonassMeasSVList();
                    break;
                }
            }
            // The list is encoded once, and each decode goes into a new empty list, so the failed
            // decode depends only on the shorter buffer.
            IXMETRA.IO.Bytes bytes = list.Encode();
            Assert.True(fresh().Decode(bytes));
            bytes.ShortenBy(1);
            Assert.False(fresh().Decode(bytes));
        }

        /// <summary>
        /// Makes a slot 1 Glonass ephemeris at the given seconds in week 2000, with day number 100
        /// and the given Tb.
        /// </summary>
        private static GlonassEphemeride MakeGlonassEphemeride(double tb, double toiSeconds)
        {
            GlonassEphemeride ephem = new GlonassEphemeride();
            ephem.SetSlot(new Slot(1));
            ephem.SetGPSTime(new GPSTime(2000, toiSeconds));
            GlonassPosn posn = new GlonassPosn();
            posn.DayNo = 100;
            posn.Tb = tb;
            ephem.SetPosn(posn);
            return ephem;
        }
    }
}
