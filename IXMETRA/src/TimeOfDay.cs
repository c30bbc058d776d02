/*
 * Holds a time of day as seconds since midnight in a double and converts it to and from
 * hours-minutes-seconds, DateTime, text and binary. Adding a TimeSpan wraps around midnight and
 * reports how many days were crossed. Differences, and resolution against a DateTime, take the
 * nearest match within half a day. The IEditable members let generic editors format and parse it.
 */
using System;
using System.Text;

namespace IXMETRA
{
/// <summary>
/// Represents time of day in insecs. Absolute, not related to a day of week, year etc.
/// </summary>
public struct TimeOfDay : IEditable
{
    /// <summary>
    /// HMS struct.
    /// </summary>

    public struct HMS
    {
        public int Hour;
        public int Minute;
        public double Second;

        public HMS(int hour, int minute, double second)
        {
            Hour   = hour;
            Minute = minute;
            Second = second;
        }
    }

    /// <summary>
    /// Same value as MaxSeconds, 86400.
    /// </summary>
    public const double SecondsInDay = 3600.0 * 24.0;

    /// <summary>
    /// Not range-checked: constructors and Set accept values outside a day, so Set(25,0,0) gives
    /// 90000.
    /// </summary>
    public double Seconds;

    public TimeOfDay(double seconds) { Seconds = seconds; }

    public TimeOfDay(int hours, int mins, double secs)
    {
        // A struct constructor must assign every field before it calls an instance method, hence
        // the zero before Set.
        Seconds = 0.0;
        Set(hours,mins,secs);
    }

    public TimeOfDay(HMS hms)
    {
        Seconds = 0.0;
        Set(hms);
    }

    public TimeOfDay(DateTime when)
    {
        Seconds = 0.0;
        Set(when);
    }

    public static TimeOfDay Now { get { return new TimeOfDay(Timer.Now); } }


    //
    //  operators
    //

    override
    public bool Equals(object obj)
    {
        TimeOfDay tod = (TimeOfDay)obj;
        return Seconds == tod.Seconds;
    }

    override
    public int GetHashCode()
    {
        // The hash follows Seconds, matching Equals and ==.
        return Seconds.GetHashCode();
    }

    public static
    bool operator ==(TimeOfDay time1, TimeOfDay time2) { return time1.Seconds == time2.Seconds; }

    public static
    bool operator !=(TimeOfDay time1, TimeOfDay time2) { return time1.Seconds != time2.Seconds; }

    public static
    bool operator <=(TimeOfDay time1, TimeOfDay time2) { return time1.Seconds <= time2.Seconds; }

    public static
    bool operator < (TimeOfDay time1, TimeOfDay time2) { return time1.Seconds <  time2.Seconds; }

    public static
    bool operator >=(TimeOfDay time1, TimeOfDay time2) { return time1.Seconds >= time2.Seconds; }

    public static
    bool operator > (TimeOfDay time1, TimeOfDay time2) { return time1.Seconds >  time2.Seconds; }

    public static TimeOfDay operator +(TimeOfDay timeOfDay, TimeSpan time)
    {
        // timeDay is a copy of the struct, so the operand is unchanged. The day count that Add
        // returns is dropped, so 23:00 + 2h gives 01:00.
        TimeOfDay timeDay = timeOfDay;
        timeDay.Add(time);
        return timeDay;
    }

    public static TimeOfDay operator -(TimeOfDay timeOfDay, TimeSpan time)
    {
        TimeOfDay timeDay = timeOfDay;
        timeDay.Add(-time);
        return timeDay;
    }

    /// <summary>
    /// Uses the nearest-way difference from Take: 00:30 - 23:30 gives +1h, not -23h.
    /// </summary>
    public static TimeSpan operator -(TimeOfDay tod1, TimeOfDay tod2)
    {
        return tod1.Take(tod2);
    }

    //
    //-------------- setting functions

    public void Set(double _seconds)
    {
        Seconds = _seconds;
    }

    public void Set(int hours, int mins, double secs)
    {
        // For 1, 30, 15: 15 + 60 * (30 + 60 * 1) = 5415 seconds.
        Seconds = secs + 60.0 * (mins + 60.0 * hours);
    }

    public void Set(HMS hms)
    {
        Set(hms.Hour, hms.Minute, hms.Second);
    }

    public void Set(DateTime when)
    {
        TimeSpan clock = when.TimeOfDay;
        // Whole milliseconds are kept and finer ticks are dropped: 13:45:30.250 gives 49530.25.
        Seconds = clock.Seconds + 60.0 * (clock.Minutes + 60.0 * clock.Hours) + (0.001 * when.TimeOfDay.Milliseconds);
    }

    public static double MaxSeconds = 24.0 * 60.0 * 60.0;
    public static double HalfDay    =        12.0 * 60.0 * 60.0;

    /// <summary>
    /// Rounds through Number.Round at precision prec. If the result reaches a full day it wraps to
    /// the next day and returns 1 as a carry; otherwise it returns 0.
    /// </summary>
    public int Round(int prec)
    {
        Seconds = Number.Round(Seconds, prec);
        if (Seconds < MaxSeconds)
            return 0;

        // If rounding takes 86399.6 to 86400, Seconds becomes 0 and the carry is 1.
        Seconds -= MaxSeconds;
        return 1;
    }

    public void Truncate(int prec)
    {
        Seconds = Number.Truncate(Seconds, prec);
    }

    public int    Round()            { return Round(0); }
    public void Truncate()           { Truncate(0); }

    /// <summary>
    /// Adds time, wraps the result into [0, 86400) and returns the number of days crossed, negative
    /// when going back.
    /// </summary>
    public int Add(TimeSpan time)
    {
        Seconds += time.TotalSeconds;

        // The cast truncates toward zero, so a negative total needs the correction below. 3600 -
        // 7200 = -3600 gives dDay 0, then Seconds 82800 and dDay -1. 82800 + 7200 = 90000 gives
        // dDay 1 and Seconds 3600.
        int dDay = (int)(Seconds/MaxSeconds);
        Seconds -= dDay * MaxSeconds;

        if (Seconds < 0.0)
        {
            Seconds += MaxSeconds;
            --dDay;
        }

        return dDay;
    }

    public TimeSpan Take(TimeOfDay tod)
    {
        // Folds the raw difference into [-12h, 12h] so the result is the shorter way round
        // midnight: 1800 - 84600 = -82800 becomes 3600.
        double sec = Seconds - tod.Seconds;

        if (sec > HalfDay)
            sec -= MaxSeconds;
        else
        if (sec < -HalfDay)
            sec += MaxSeconds;

        return TimeSpan.FromSeconds(sec);
    }

    //
    //  LookAt functions
    //

    public void GetHMS(ref HMS hms)
    {
        // Clamping hour and minute keeps those fields valid for a full day or more, with the
        // excess left in Second: 86400 reads as 23:59:60.
        hms.Hour = (int)(Seconds / 3600.0);
        if (hms.Hour >= 24)
            hms.Hour = 23;
        double remainder = Seconds - hms.Hour * 3600.0;
        hms.Minute = (int)(remainder / 60.0);
        if (hms.Minute >= 60)
            hms.Minute = 59;
        hms.Second = remainder - hms.Minute * 60.0;
    }

    public HMS GetHMS()
    {
        HMS hms = new HMS();
        GetHMS(ref hms);
        return hms;
    }

    /// <summary>
    /// Finds the time that matches input modulo range and lies nearest to this one, writes it to
    /// tod, and writes the day shift to _dDay. With this at 86390 (23:59:50), input 5 and range 60:
    /// 86385 mod 60 is 45, folded to -15, giving 86405, which wraps to 5 with _dDay 1.
    /// </summary>
    public void   ResolveTo(double input, double range, ref TimeOfDay tod, ref int _dDay)
    {
        double diff = Number.Modulo(Seconds - input, range);

        double half = range * 0.5;
        // Brings diff into (-half, half] whatever the sign from Number.Modulo, so an exact tie
        // resolves to the earlier time.
        if (diff <= -half)
          diff += range;
        if (diff > half)
          diff -= range;

        int dDay = 0;
        double TOD = Seconds - diff;
        if (TOD < 0.0)
        {
            TOD += MaxSeconds;
            dDay--;
        }
        if (TOD >= MaxSeconds)
        {
            TOD -= MaxSeconds;
            dDay++;
        }

        _dDay = dDay;
        tod.Set(TOD); //adjust the time so that it is in range
    }

    /// <summary>
    /// Same resolution, with the day shift dropped.
    /// </summary>
    public TimeOfDay ResolveTo(double input, double range)
    {
      TimeOfDay tod = new TimeOfDay();
      int dDay = 0;
      ResolveTo(input, range, ref tod, ref dDay);
      return tod;
    }

    /// <summary>
    /// Print to string at given precision, either truncating or rounding.
    /// </summary>

    public string PrintTrunc(int prec) { return Print(prec,true ); }
    public string PrintRound(int prec) { return Print(prec,false); }

    public string PrintTrunc() { return PrintTrunc(0); }
    public string PrintRound() { return PrintRound(0); }

    /// <summary>
    /// prec &gt; 0 gives that many fixed decimals (3 makes the seconds format 00.000), prec &lt; 0
    /// gives up to eight optional decimals, and 0 gives whole seconds.
    /// </summary>
    public
    string Print(int prec, bool isTruncate)
    {
        string point = string.Empty;
        if (prec > 0) {
            string front = new string('0', prec);
            point = "." + front;
        }
        else
        if (prec < 0)
            point = ".########";

        // Works on a copy, so printing leaves this unchanged. The day carry from Round is ignored,
        // so a value that rounds up to a full day prints as 00:00:00.
        TimeOfDay time = this;
        if (isTruncate)
            time.Truncate(prec);
        else
            time.Round(prec);
        HMS   x = time.GetHMS();

        StringBuilder buffer = new StringBuilder();
        buffer.Capacity = 20;
        buffer.AppendFormat("{0:00}", x.Hour);
        buffer.Append(":");
        buffer.AppendFormat("{0:00}", x.Minute);
        buffer.Append(":");
        buffer.AppendFormat("{0:00" + point + "}", x.Second);

        return buffer.ToString();
    }

    /// <summary>
    /// Convert the object to a string representation of itself. Obligatory.
    /// </summary>

    override
    public string ToString() { return PrintTrunc(0); }

    public DateTime ResolveToNow()
    {
        return ResolveTo(Timer.Now);
    }

    /// <summary>
    /// Returns the DateTime nearest to when, within half a day either way, whose time of day equals
    /// this. With when at 00:10 and this at 23:50, the difference is +20 minutes and the result is
    /// 23:50 on the previous day.
    /// </summary>
    public DateTime ResolveTo(DateTime when)
    {
        TimeSpan  day = TimeSpan.FromDays(1.0);
        TimeSpan sod = new TimeOfDay(when) - this;
        TimeSpan half = TimeSpan.FromSeconds(day.TotalSeconds * 0.5);

        // Keeps sod in [-12h, 12h), so a gap of exactly half a day resolves to the later date.
        if (sod < -half)
            sod += day;
        else
        if (sod >= half)
            sod -= day;

        return when - sod;
    }

    //
    //  BinaryReader and Writer
    //

    public void ReadFrom(System.IO.BinaryReader reader)
    {
        // Reads the one double that WriteTo writes; exceptions pass to the caller unchanged.
        try
        {
            Seconds = reader.ReadDouble();
        }
        catch
        {
            throw;
        }
    }

    public void WriteTo(System.IO.BinaryWriter writer)
    {
        try
        {
            writer.Write(Seconds);
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Requires the whole text to be used up apart from whitespace.
    /// </summary>
    public static bool TryParse(string text, out TimeOfDay result)
    {
        return TryParse(text, true, out result);
    }

    /// <summary>
    /// Accepts either four digits HHMM with zero seconds, so "0930" gives 34200, or HH:MM:SS with
    /// optional decimals on the seconds, after skipping leading whitespace. result stays zero
    /// whenever false is returned.
    /// </summary>
    public static bool TryParse(string text, bool close, out TimeOfDay result)
    {
        result = new TimeOfDay();
        HMS hms = new HMS();

        Sharp.Scanner scan = new Sharp.Scanner(text);
        scan.SkipWS();

        int hhmm;
        if (scan.ScanNDigits(4, out hhmm))
        {
            hms.Hour = hhmm / 100;
            hms.Minute = hhmm % 100;
            hms.Second = 0.0;
        }
        else
        {
            if (!scan.ScanNDigits(2, out hms.Hour))
                return false;
            if (!scan.SkipFixedChar(':'))
                return false;
            if (!scan.ScanNDigits(2, out hms.Minute))
                return false;
            if (!scan.SkipFixedChar(':'))
                return false;
            if (!scan.ScanRealDigits(out hms.Second, 2))
                return false;
        }

        // Hour 24 is allowed only as exactly the end of the day, so "24:00:00" or "2400" yields
        // 86400, a full day.
        if (hms.Hour == 24)
        {
            if (hms.Minute != 0 || hms.Second != 0.0)
                return false;
        }
        else
        if (hms.Hour > 24)
            return false;

        if (hms.Minute > 59)
            return false;

        if (hms.Second >= 60.0)
            return false;

        // With close false, trailing text after the time is allowed.
        if (close)
        {
            scan.SkipWS();
            if (!scan.IsDone)
                return false;
        }

        result.Set(hms);

        return true;
    }

    /// <summary>
    /// Fractional: 5400 seconds gives Hours 1.5.
    /// </summary>
    public double Hours { get { return Seconds / 3600.0; } }
    public double Minutes { get { return Seconds / 60.0; } }

    /// <summary>
    /// A leading R or r rounds and T or t truncates, and the rest of the format is the precision,
    /// so "R3" prints like 12:34:56.789. An empty format, or a precision that fails to parse,
    /// truncates to whole seconds.
    /// </summary>
    string IEditable.Format(string format)
    {
        int dP = 0; // default precision
        bool isTrunc = true;

        if (!string.IsNullOrEmpty(format))
        {
            switch (format[0])
            {
                case 'R':
                case 'r':   format = format.Substring(1);
                            isTrunc = false;
                            break;
                case 'T':
                case 't':   format = format.Substring(1);
                            isTrunc = true;
                            break;
                case 'S':
                case 's':   break;
            }

            if (format.Length>0)
                try { dP = int.Parse(format); } catch (Exception) { }
        }

        return Print(dP,isTrunc);
    }

    /// <summary>
    /// format is ignored. On failure this returns null and leaves Seconds unchanged; otherwise it
    /// stores the parsed value and returns this boxed.
    /// </summary>
    object IEditable.Parse(string format, string text)
    {
        TimeOfDay tod = new TimeOfDay();
        if (!TryParse(text, out tod))
            return null;
        Seconds = tod.Seconds;
        return this;
    }
}

}
