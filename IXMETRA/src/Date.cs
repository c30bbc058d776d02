/*
 * Represents a calendar date as separate day, month and year fields, and converts them to and from
 * a serial day number. Adding days, differences, weekday, day of year, the hash code and binary
 * storage all work through that day number, while comparisons work field by field, year first. The
 * default and three-argument constructors shift a year below 100 into a century, so 0–99 land in
 * 1976–2075; Copy, Set(DateTime) and the copy constructor keep the year as given. IEditable
 * parsing goes through DateTime.Parse into a temporary Date and then copies it into this one.
 */
using System;
using System.Text;
using System.IO;

namespace IXMETRA
{
/// <summary>
/// A simple Date class
/// </summary>

public class Date :
    IComparable<Date>,
    IEquatable<Date>,
    IRegularClass<Date>,
    ICloneable,
    IEditable
{

    // Default date is the DateOfAcclaimedRegularClass: 23-2-2004
    public static Date Acclaimed = new Date(23, Month.February, 2004);

    // Start of GPS time: 6-1-1980
    public static Date GPSZero = new Date(6, Month.January, 1980);

    public int Day;
    public Month Month;
    public int Year;

    public Date()
    {
       // Uses literal values equal to Acclaimed rather than reading the field.
       Set(23, Month.February, 2004, true);
    }

    /// <summary>
    /// Copies the fields exactly as stored, with no year adjustment and no validation.
    /// </summary>
    public Date(Date d)
    {
        Day = d.Day;
        Month = d.Month;
        Year = d.Year;
    }

    public Date(int day, Month month, int year, bool adjustYear)
    {
        Set(day, month, year, adjustYear);
    }

    public Date(int day, Month month, int year)
    {
        Set(day, month, year, true);
    }

    public Date(DateTime dt)
    {
        Set(dt);
    }

    /// <summary>
    /// Fills the fields from a serial day number, as SetFromJulianDayNumber does.
    /// </summary>
    public Date(int jd)
    {
        SetFromJulianDayNumber(jd);
    }

    public static implicit operator Date (DateTime dt)
    {
        return new Date(dt);
    }

    public Date CreateDefault()
    {
        return new Date();
    }

    public Date Clone()
    {
        return new Date(Day, Month, Year);
    }

    public static bool operator == (Date date1, Date date2)
    {
        // Two null references are equal, a null and a non-null never are, and otherwise equality
        // is by day, month and year.
        if (ReferenceEquals(date1, null)) {
            return ReferenceEquals(date2, null);
        }
        else if (ReferenceEquals(date2, null)) {
            return ReferenceEquals(date1, null);
        }
        return ( date1.Compare(date2) == 0 );
    }

    public static bool operator != (Date date1, Date date2)
    {
        if (ReferenceEquals(date1, null)) {
            return !ReferenceEquals(date2, null);
        }
        else if (ReferenceEquals(date2, null)) {
            return !ReferenceEquals(date1, null);
        }
        return ( date1.Compare(date2) != 0 );
    }

    public static bool operator <= (Date date1, Date date2)
    {
       // Each ordering operator returns false when either side is null, so with a null operand
       // both a <= b and a > b are false.
       if (ReferenceEquals(date1, null) || ReferenceEquals(date2, null)) {
          return false;
       }
       return ( date1.Compare(date2) <= 0 );
    }

    public static bool operator < (Date date1, Date date2)
    {
       if (ReferenceEquals(date1, null) || ReferenceEquals(date2, null)) {
          return false;
       }
       return ( date1.Compare(date2) < 0 );
    }

    public static bool operator >= (Date date1, Date date2)
    {
       if (ReferenceEquals(date1, null) || ReferenceEquals(date2, null)) {
          return false;
       }
       return ( date1.Compare(date2) >= 0 );
    }

    public static bool operator > (Date date1, Date date2)
    {
       if (ReferenceEquals(date1, null) || ReferenceEquals(date2, null)) {
          return false;
       }
       return ( date1.Compare(date2) > 0 );
    }

    /// <summary>
    /// Returns a signed gap rather than -1/0/1: the year gap if the years differ, else the month
    /// gap using the Month values as integers, else the day gap. For example, 1 March 2004 against
    /// 23 February 2004 gives 1, from the months.
    /// </summary>
    public int Compare(Date date)
    {
        if (Year != date.Year) {
            return Year - date.Year;
        }
        else {
            if (Month != date.Month) {
                return (int)Month - (int)date.Month;
            }
            else {
                return Day - date.Day;
            }
        }
    }

    int IComparable<Date>.CompareTo(Date other)
    {
        return Compare(other);
    }

    bool IEquatable<Date>.Equals(Date other)
    {
        return ( Compare(other) == 0 );
    }

    public void SetToDefault()
    {
        Set(Acclaimed.AsDateTime);
    }

    public void Copy(Date t)
    {
        Set(t.Day, t.Month, t.Year, false);
    }

    object ICloneable.Clone() 
    {
        return new Date(Day, Month, Year);
    }

    public static int operator - (Date date1, Date date2)
    {
        // Days from date2 to date1 through the day numbers; 1 March 2004 minus 23 February 2004 is
        // 7, since 2004 has 29 February.
        return date1.Difference(date2);
    }

    public static Date operator + (Date date, int days)
    {
        // Works on a copy, so the left operand is left unchanged.
        Date d = new Date(date);
        d.Add(days);
        return d;
    }

    public static Date operator - (Date date, int days)
    {
        Date d = new Date(date);
        d.Add(-days);
        return d;
    }

    public override bool Equals(object obj)
    {
       Date oth = (Date)obj;
       if (oth == null) return false;
       return ( Compare(oth) == 0 );
    }

    public override int GetHashCode()
    {
       // Equal fields give equal day numbers, so this stays consistent with Equals.
       return GetJulianDayNumber();
    }

    // difference in days
    public int Difference(Date date)
    {
        return GetJulianDayNumber() - date.GetJulianDayNumber();
    }

    public void Add(int days)
    {
        // The round trip through the day number rolls month and year over; an out-of-range day
        // such as 31 April comes back normalized to a real date.
        SetFromJulianDayNumber(GetJulianDayNumber() + days);
    }

    public void Set(DateTime dt)
    {
        Set(dt.Day, (Month)dt.Month, dt.Year, false);
    }

    public bool Set(int day, Month month, int year, bool adjustYear)
    {
        // Stores the fields unchecked (see IsValid). With adjustYear a year below 100 is moved
        // into a century: 80 becomes 1980, 5 becomes 2005 and 75 becomes 2075. Always returns
        // true.
        Day = day;
        Month = month;
        Year = year;
        if (adjustYear && year < 100) {
            Year += year > 75 ? 1900 : 2000;
        }
        return true;
    }


    // From Wikipedia

    public void SetFromJulianDayNumber(int dayNmr)
    {
        // Inverse of GetJulianDayNumber. Years are counted from March, so m comes out as 3 to 14,
        // where 13 and 14 are January and February of the next year; m_term holds each month's
        // offset from 1 March. Trace for 2451544: r = 730426, a = 19, c = 1999, d = 307, m = 13,
        // term = 306, giving 1 January 2000.
        int[] m_term = new int[] { 0, 31, 61, 92, 122, 153, 184, 214, 245, 275, 306, 337 };

        int r = dayNmr - 1721118;
        int a = (int)((r - 0.25) / 36524.25);
        double g = (r - 0.25 + a - a/4);
        int c = (int)(g / 365.25);
        int d = r + a - a / 4 - (int)(365.25*c);
        int m = (5*d + 456)/153;
        int term = m_term[m-3];
        Day = d - term;
        Year = m > 12 ? c + 1 : c;
        Month = (Month)(m > 12 ? m - 12 : m);
    }

    public static Date Now
    {
        get {
            return new Date(Timer.Now);
        }
    }

    // 0 = Sunday, 1 = Monday, ...
    public DayOfWeek GetDayOfWeek()
    {
        // For 1 January 2000 the day number 2451544 plus 2 leaves 6 after division by 7, which is
        // Saturday.
        return (DayOfWeek)((GetJulianDayNumber() + 2) % 7);
    }

    public string Print()
    {
        StringBuilder sb = new StringBuilder();
        sb.Capacity = 17;
        sb.AppendFormat("{0} ", Day);
        sb.Append(Month.ToString());
        sb.AppendFormat(" {0}", Year);
        return sb.ToString();
    }

    public string PrintShort()
    {
       // Two digits each, e.g. 23/02/04 for 23 February 2004.
       return String.Format("{0:00}/{1:00}/{2:00}",
                      Day, (int)Month, Year % 100);
    }

    public int GetDayOfYear()
    {
        // Both numbers share one base, so the result is 1-based: 1 January 2000 gives 2451544 -
        // 2451543 = 1.
        return GetJulianDayNumber() - GetYearDayNumber();
    }

    // From Wikipedia

    public int JulianDay
    {
        get { return GetJulianDayNumber(); }
        set { SetFromJulianDayNumber(value); }
    }

    public int YearDay
    {
        get { return GetYearDayNumber(); }
    }

    /// <summary>
    /// January and February count as months 13 and 14 of the previous year (y_), so the leap day
    /// ends a counting year and the year term needs only the 4/100/400 rules. m_term is indexed by
    /// the real month, and entries 1 and 2 hold the offsets 306 and 337 from 1 March. For 1 January
    /// 2000: y_ = 1999, y = 730119, d = 1 + 306 + 730119 = 730426, result 2451544.
    /// </summary>
    public int GetJulianDayNumber()
    {
        int[] m_term = new int[] { 0, 306, 337,
            0, 31, 61, 92, 122, 153, 184, 214, 245, 275 };

        int m = (int)Month;
        int y_ = m < 3 ? Year - 1 : Year;
        int y = 365*y_ + y_/4 - y_/100 + y_/400;
        int d = Day + m_term[m] + y;

        return d + 1721118;
    }

    /// <summary>
    /// Day number of the day before 1 January of Year, what GetJulianDayNumber gives for day 0 of
    /// January; for 2000 it is 2451543.
    /// </summary>
    public int GetYearDayNumber()
    {
        int y_ = Year - 1;
        int y = 365*y_ + y_/4 - y_/100 + y_/400;
        int d = 306 + y;

        return d + 1721118;
    }

    // Stored as the Julian day number

    public void ReadFrom(BinaryReader reader)
    {
        try {
            // Only the day number is stored, as a 32-bit integer, and the JulianDay setter
            // rebuilds the fields from it.
            int jd = reader.ReadInt32();
            JulianDay = jd;
        }
        catch (Exception) {
            throw;
        }
    }

    public void WriteTo(BinaryWriter writer)
    {
        try {
            writer.Write(JulianDay);
        }
        catch (Exception) {
            throw;
        }
    }

    /// <summary>
    /// Any exception from DateTime.Parse, including one for null text, yields false with result
    /// null. The time of day is dropped, and the three-argument constructor shifts a year below
    /// 100.
    /// </summary>
    public static bool TryParse(string text, out Date result)
    {
        result = null;
        DateTime dt;
        try {
            dt = DateTime.Parse(text);
        }
        catch (Exception) {
            return false;
        }
        Date date = new Date(dt.Date.Day,
                       (Month)dt.Date.Month,
                       dt.Date.Year);
        result = date;
        return true;
    }

    public override string ToString()
    {
        return String.Format("{0} {1} {2}", Day, Month, Year);
    }

    public static bool IsValid(int day, Month month, int year)
    {
        // Valid when the fields survive a round trip through the day number: 31 April comes back
        // as 1 May, and 29 February 2003 as 1 March, so both fail.
        Date d1 = new Date(day, month, year);
        int jd = d1.GetJulianDayNumber();
        Date d2 = new Date(jd);
        return d1 == d2;
    }

    public DateTime AsDateTime
    {
        // The DateTime constructor throws for fields that IsValid rejects.
        get { return new DateTime(Year, (int)Month, Day); }
    }

    string IEditable.Format(string format)
    {
        // The format argument is ignored.
        return ToString();
    }

    object IEditable.Parse(string format, string text)
    {
        // On a parse failure this returns null and leaves the date unchanged; on success it copies
        // the parsed fields in and returns this instance.
        Date result = new Date();
        if (!TryParse(text, out result)) return null;
        Copy(result);
        return this;
    }
}
}
