/*
 * Represents a geographic latitude as a reference type wrapping a single Angle. Every constructor,
 * operator and accessor reads or replaces that one field. Text enters through TryParse or the XML
 * reader, which accept degrees, degrees-minutes or degrees-minutes-seconds with a sign or an N/S
 * letter. Text leaves through Print, which formats DMS, DM or D with a hemisphere letter, and
 * ToString(format) picks the mode and decimals. Binary encoding delegates to the Angle using PC
 * byte order.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using IXMETRA.IO;

namespace IXMETRA.Coord
{
  public class Latitude : IRegularClass<Latitude>, ICloneable, IFormattable, IXmlSerializable, IEditable, IFlattenable
  {
    /// <summary>
    /// Default value is Angle.Zero, the equator.
    /// </summary>
    public Latitude()
    {
      angle = Angle.Zero;
    }
    /// <summary>
    /// Only 'N' or 'n' selects the north flag. Any other character, including 'S', 's' or a space,
    /// builds a southern value.
    /// </summary>
    public Latitude(Int32 deg, Double min, Char ns)
    {
      Boolean isN = ns == 'N' || ns == 'n';
      angle = new Angle(new Degree(isN, deg, min));
    }
    public Latitude(Int32 deg, Int32 min, Double sec, Char ns)
    {
      Boolean isN = ns == 'N' || ns == 'n';
      angle = new Angle(new Degree(isN, deg, min, sec));
    }
    /// <summary>
    /// No ±90° check is made here, so an angle outside latitude range is stored as given.
    /// </summary>
    public Latitude(Angle a)
    {
      angle = new Angle(a);
    }
    public Latitude(Latitude lat)
    {
      // AsAngle already returns a fresh Angle built from the source, so nothing further is
      // wrapped.
      angle = lat.AsAngle;
    }
	  public Latitude CreateDefault()
	  {
		  return new Latitude();
	  }
	  public void SetToDefault()
	  {
		  angle = new Angle();
	  }
	  public void Copy(Latitude t)
	  {
		  angle = new Angle(t.angle);
	  }
	  public Latitude Clone()
	  {
		  return new Latitude(angle);
	  }
	  Object ICloneable.Clone()
	  {
		  return Clone();
	  }
    /// <summary>
    /// Null operands are settled by reference first, so two nulls are equal and null never equals a
    /// latitude. Only non-null pairs reach Compare.
    /// </summary>
    public static Boolean operator ==(Latitude one, Latitude two) { if((Object) one == null || (Object) two == null) { return (Object) one == (Object) two; } return Compare(one, two) == 0; }
    public static Boolean operator !=(Latitude one, Latitude two) { if((Object) one == null || (Object) two == null) { return (Object) one != (Object) two; } return Compare(one, two) != 0; }
    public static Boolean operator <=(Latitude one, Latitude two) { return Compare(one, two) <= 0; }
    public static Boolean operator < (Latitude one, Latitude two) { return Compare(one, two) <  0; }
    public static Boolean operator >=(Latitude one, Latitude two) { return Compare(one, two) >= 0; }
    public static Boolean operator > (Latitude one, Latitude two) { return Compare(one, two) >  0; }
    /// <summary>
    /// A non-Latitude object or null gives false. Otherwise the result matches the == operator,
    /// because both rely on Compare.
    /// </summary>
    public override Boolean Equals(Object obj)
    {
      Latitude other = obj as Latitude;
      if((Object) null == other) { return false; }
      return Compare(this, other) == 0;
    }
    /// <summary>
    /// Hashes the same Angle that Compare inspects, keeping hash codes in step with Equals.
    /// </summary>
    public override Int32 GetHashCode()
    {
      return angle.GetHashCode();
    }
    public static Int32 Compare(Latitude one, Latitude two)
    {
      return Compare(one, two, 0.0);
    }
    /// <summary>
    /// The result comes from Angle.Compare on the two stored angles alone. The tol argument does
    /// not enter it, so both Compare overloads order latitudes identically.
    /// </summary>
    public static Int32 Compare(Latitude one, Latitude two, Double tol)
    {
      return Angle.Compare(one.angle, two.angle);
    }
    /// <summary>
    /// Mirrors across the equator, e.g. 52° N becomes 52° S.
    /// </summary>
    public static Latitude operator -(Latitude one)
    {
      return new Latitude(-one.angle);
    }
    /// <summary>
    /// Sums and differences are built without a ±90° test.
    /// </summary>
    public static Latitude operator +(Latitude one, Angle two)
    {
      return new Latitude(one.angle + two);
    }
    public static Latitude operator -(Latitude one, Angle two)
    {
      return new Latitude(one.angle - two);
    }
    public static Angle operator -(Latitude one, Latitude two)
    {
      return new Angle(one.angle - two.angle);
    }

    public Double Sin
    {
      get { return angle.Sin; }
    }
    public Double Cos
    {
      get { return angle.Cos; }
    }
    /// <summary>
    /// The getter hands out a new Angle and the setter stores a new one, so the internal instance
    /// is not shared with callers.
    /// </summary>
    public Angle AsAngle
    {
      get { return new Angle(angle); }
      set { angle = new Angle(value); }
    }
    /// <summary>
    /// Unlike AsAngle, the AsRadian and AsDegree setters write into the existing Angle rather than
    /// replacing it.
    /// </summary>
    public Radian AsRadian
    {
      get { return angle.AsRadian; }
      set { angle.AsRadian = value; }
    }
    public Degree AsDegree
    {
      get { return angle.AsDegree; }
      set { angle.AsDegree = value; }
    }
    public String Print()
    {
      return Print(-1, PrintMode.DMS);
    }
    /// <summary>
    /// dp is passed by reference to CalcDM or CalcDMS before it is used to print the minutes or
    /// seconds. The hemisphere letter comes from the sign: N for zero or above, S below.
    /// </summary>
    public String Print(Int32 dp, PrintMode mode)
    {
      switch(mode)
      {
        case PrintMode.DM:
          {
            Degree.DM dm = angle.AsDegree.CalcDM(ref dp);
            String str = dm.IsPositive ? "N" : "S";
            return String.Format("{0}° {1}' {2}", Number.IntPrint(dm.Degree, 2), Number.Print(dm.Minute, dp, 2), str);
          }
        case PrintMode.D:
          {
            // D mode flips a negative value to its magnitude and appends S, e.g. -12.5 degrees
            // prints 12.5 followed by S.
            Double deg = angle.AsDegree.Value;
            Boolean isPositive = deg >= 0;
            if(!isPositive) { deg = -deg; }
            String str  = isPositive ? "N" : "S";
            return String.Format("{0}° {1}", Number.Print(deg, dp, 2), str);
          }
        
        case PrintMode.DMS:
        default:
          {
            Degree.DMS dms = angle.AsDegree.CalcDMS(ref dp);
            String str = dms.IsPositive ? "N" : "S";
            return String.Format("{0}° {1}' {2}\" {3}",
              Number.IntPrint(dms.Degree, 2), Number.IntPrint(dms.Minute, 2), Number.Print(dms.Second, dp, 2), str);
          }
      }
    }
    public override String ToString()
    {
      return Print();
    }
    /// <summary>
    /// Letters are matched case-insensitively as D, DM or DMS prefixes, and any remainder is read
    /// as the decimal count. 'DMS2' gives DMS with 2, 'dm' gives DM with the default -1, and 'D3'
    /// gives D with 3. A string not starting with D keeps DMS and is read whole as dp, so '4' gives
    /// DMS with 4. formatProvider is not consulted.
    /// </summary>
    public virtual String ToString(String format, IFormatProvider formatProvider)
    {
      if(String.IsNullOrEmpty(format))
      {
        return ToString();
      }

      // parse format like "DMS2"
      PrintMode mode = PrintMode.DMS;
      Int32 dp = -1;
      Int32 len = format.Length;
      if(Char.ToUpper(format[0]) == 'D')
      {
        mode = PrintMode.D;
        if(len <=1)
        {
          return Print(dp, mode);
        }
        if(Char.ToUpper(format[1]) == 'M')
        {
          mode = PrintMode.DM;
          if(len <=2)
          {
            return Print(dp, mode);
          }
          if(Char.ToUpper(format[2]) == 'S')
          {
            mode = PrintMode.DMS;
            if(len <=3)
            {
              return Print(dp, mode);
            }
            // A remainder that is not an integer is swallowed, and dp stays at -1.
            try { dp = Int32.Parse(format.Substring(3)); } catch(Exception) {} // ignore
          }
          else
          {
            try { dp = Int32.Parse(format.Substring(2)); } catch(Exception) {} // ignore
          }
        }
        else
        {
          try { dp = Int32.Parse(format.Substring(1)); } catch(Exception) {} // ignore
        }
      }
      else
      {
        try { dp = Int32.Parse(format); } catch(Exception) {} // ignore
      }
      return Print(dp, mode);
    }

		/// <summary>
		/// Three layouts are tried in turn: decimal degrees, degrees with decimal minutes, then
		/// degrees-minutes-seconds. The hemisphere comes from a leading + or -, or from a trailing
		/// N or S when no leading sign was read.
		/// </summary>
		public static Boolean TryParse(String text, out Latitude result)
		{
			Int32 feet = 0;
			Double whole = 0.0;
			Boolean isWhole = false;

			Int32 deg = 0;
			Int32 minutes = 0;
			Double seconds = 0.0;

			bool isPositive = true;
			bool gotSign = false;
			bool isMin = false;

			StringParser parser = new StringParser(text);
			// result is assigned before any early return, so a failed parse still leaves a zero
			// latitude in it.
			result = new Latitude();

			if(!parser.GetSign(ref isPositive, ref gotSign, '+', '-')) { return false; }
			parser.SkipWhiteSpace();                          // 52d9'15.2" 

			if(!parser.GetValue(ref feet, ref whole, ref isWhole)) { return false; }
      if(isWhole) { isMin = true; }                   //52d
			parser.SkipCharacter("°");
      // The degree field is final when GetValue reported isWhole, when the text ends, or when no
      // digit follows.
      if(parser.IsEOF || !parser.IsPeekDigit) { isMin = true; }

      if(isMin)    // decimal degree form
      {
        if(!gotSign && parser.IsGetValid())
        {
          parser.GetSign(ref isPositive, ref gotSign, 'N', 'S');
        }
        parser.SkipWhiteSpace();
        if(!parser.IsEOF) { return false; }

        // Example: '-12.5' sums to 12.5, the leading minus makes it -12.5, and the value passes
        // the range test. '95' fails that test.
        Double totalMin = feet + whole;       // whole degrees
        if(gotSign && !isPositive) { totalMin = -totalMin; }
        if(totalMin < -90.0 || totalMin > 90.0) { return false; }

        result.AsAngle = new Angle(new Degree(totalMin));
        return true;
      }

      deg = feet;                                           // degrees
      parser.SkipWhiteSpace();                              // 9'15.2"
      if(!parser.GetValue(ref feet, ref whole, ref isWhole)) { return false; } //9'15.2" or 9' or 9
      if(isWhole) { isMin = true; }
			parser.SkipCharacter("'");
      if(parser.IsEOF || !parser.IsPeekDigit) { isMin = true; }

      if(isMin)    // degree & decimal minute form
      {
        if(!gotSign && parser.IsGetValid())
        {
          parser.GetSign(ref isPositive, ref gotSign, 'N', 'S');
        }
        parser.SkipWhiteSpace();
        if(!parser.IsEOF) { return false; }

        Double totalMin = feet + whole;       // whole degrees
        // Minutes must lie in 0..60 before the combined deg + min/60 gets the ±90 test. Example:
        // 89°30' S gives -89.5 and passes, while 90°30' gives 90.5 and fails.
        if(totalMin < 0 || totalMin > 60) { return false; }

        Double totalSec = deg  + totalMin*1/60;
        if(!isPositive) { totalSec = -totalSec; }
        if(totalSec < -90.0 || totalSec > 90.0) { return false; }

        // The hemisphere travels as a separate flag alongside the unsigned degree and minute
        // fields.
        result.AsAngle = new Angle(new Degree(isPositive, deg, totalMin));
        return true;
      }
      minutes = feet;
      // In this layout minutes are an integer in 0..60. Any fraction belongs to the seconds field.
      if(minutes < 0 || minutes > 60) { return false; }

      parser.SkipWhiteSpace();                              // 15.2"
			if(!parser.GetValue(ref feet, ref whole, ref isWhole)) { return false; } //15.2"

      if(!gotSign && parser.IsGetValid())
      {
        parser.SkipCharacter("\"");
        parser.GetSign(ref isPositive, ref gotSign, 'N', 'S');
      }
      // Only trailing whitespace is skipped here. This path returns without testing for end of
      // text.
      if(parser.IsGood) { parser.SkipWhiteSpace(); }       // W
      seconds = feet + whole;
      if(seconds < 0 || seconds > 60) { return false; }

      // Example: 52°9'15.2" N gives 52 + 9/60 + 15.2/3600 ≈ 52.1542, which is within ±90.
      Double totalSeconds = deg + minutes*1.0/60 + seconds*1/3600;
      if(!isPositive) { totalSeconds = -totalSeconds; }
      if(totalSeconds < -90.0 || totalSeconds > 90.0) { return false; }

      Double totalMinutes = minutes + seconds*1/60;
      // Example: 60' 30" gives 60.5 minutes and is rejected.
      if(totalMinutes < 0 || totalMinutes > 60) { return false; } // 60s -> 1 minute

      result.AsAngle = new Angle(new Degree(isPositive, deg, minutes, seconds));
			return true;
		}
		/// <summary>
		/// The success flag is not checked, so unparsable text returns the zero latitude that
		/// TryParse preset.
		/// </summary>
		public static Latitude Parse(String text)
		{
			Latitude lon;
			TryParse(text, out lon);
			return lon;
		}
    public Int32 BytesRequired
    {
      get { return angle.BytesRequired; }
    }

    public Boolean Decode(Bytes bytes)
    {
      Stream bReader = new BytesReader(bytes);
      OrderedBinaryReader oReader = new OrderedBinaryReader(bReader, ByteOrder.PC);
      return ReadFrom(oReader);
    }
    /// <summary>
    /// Capacity is preset from BytesRequired. The PC byte order used here matches Decode, so the
    /// output reads back through it.
    /// </summary>
    public Bytes Encode()
    {
      Bytes bytes = new Bytes();
      bytes.Capacity = BytesRequired;
      Stream bWriter = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(bWriter, ByteOrder.PC);
      WriteTo(writer);
      return bytes;
    }
    public Boolean ReadFrom(BinaryReader reader)
    {
      return angle.ReadFrom(reader);
    }
    public void WriteTo(BinaryWriter writer)
    {
      angle.WriteTo(writer);
    }
    public static Latitude Zero
    {
      // Returns a new instance on each call, so changing one does not affect later callers.
      get { return new Latitude(); }
    }
    public enum PrintMode { DMS, DM, D }

    #region Factory
    public virtual String Format(String format)
    {
      return ToString(format,null);
    }
    /// <summary>
    /// Overwrites this value with the parsed one and returns this. On failure it returns null and
    /// leaves this unchanged. format is ignored.
    /// </summary>
    public virtual Object Parse(String format, String text)
    {
      Latitude lon;
      if(!TryParse(text, out lon)) { return null; }

      angle.AsRadian = lon.angle.AsRadian;
      return this;
    }
    #endregion
    #region IXMLSerializable Members
    public virtual XmlSchema GetSchema()
    {
      return null;
    }
    public virtual void ReadXml(XmlReader reader)
    {
      // Reads element text and throws FormatException if it does not parse. Only the radian value
      // is copied into the existing Angle.
      String text = reader.ReadElementContentAsString();
      Latitude val;
      if(!TryParse(text, out val))  { throw new FormatException("Unable to decode Latitude"); }
      angle.AsRadian = val.angle.AsRadian;
    }
    public virtual void WriteXml(XmlWriter writer)
    {
      // Writes the default DMS text from Print, a layout that ReadXml parses back.
      writer.WriteValue(Print());
    }
    #endregion
    private Angle angle; // latitude >= -90° , <= +90°
  }
}
