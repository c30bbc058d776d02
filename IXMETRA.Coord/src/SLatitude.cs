/*
 * Value-type latitude over an SAngle, mirroring the class version: N/S construction, comparison,
 * offset arithmetic, printing, parsing, binary encoding and XML. Because it is a struct,
 * assignment copies the whole value, and CreateDefault and Zero both return a cached
 * default-constructed instance. TryParse accepts the same three text layouts as the class but
 * stores parsed values without the class's range tests, and its seconds layout requires the end of
 * text.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Schema;
using System.Xml.Serialization;
using IXMETRA.IO;

namespace IXMETRA.Coord
{
  public struct SLatitude : IRegularClass<SLatitude>, ICloneable, IFormattable, IXmlSerializable, IEditable, IFlattenable
  {
    /// <summary>
    /// Only 'N' or 'n' means north. Every other character builds a southern value.
    /// </summary>
    public SLatitude(Int32 deg, Double min, Char ns)
    {
      Boolean isN = ns == 'N' || ns == 'n';
      angle = (SAngle)new Degree(isN, deg, min);
    }
    public SLatitude(Int32 deg, Int32 min, Double sec, Char ns)
    {
      Boolean isN = ns == 'N' || ns == 'n';
      angle = (SAngle)new Degree(isN, deg, min, sec);
    }
    public SLatitude(SAngle a)
    {
      angle = a;
    }
    
    public SLatitude(SLatitude lat)
    {
      angle = lat.angle;
    }
    
	  public SLatitude CreateDefault()
	  {
		  return Zero;
	  }public static SLatitude FromDegrees(Double degrees) {
      // Example: FromDegrees(-33.9) gives a value that Print shows with S.
      return new SLatitude(new SAngle(new Degree(degrees)));  
  }
  
	  public void SetToDefault()
	  {
		  angle = SAngle.Zero;
	  }
	  public void Copy(SLatitude t)
	  {
		  angle = t.angle;
	  }
	  public SLatitude Clone()
	  {
		  return new SLatitude(this);
	  }
	  Object ICloneable.Clone()
	  {
		  return Clone();
	  }
    /// <summary>
    /// A struct cannot be null, so equality and ordering all reduce to Compare.
    /// </summary>
    public static Boolean operator ==(SLatitude one, SLatitude two) { return Compare(one, two) == 0; }
    public static Boolean operator !=(SLatitude one, SLatitude two) { return Compare(one, two) != 0; }
    public static Boolean operator <=(SLatitude one, SLatitude two) { return Compare(one, two) <= 0; }
    public static Boolean operator < (SLatitude one, SLatitude two) { return Compare(one, two) <  0; }
    public static Boolean operator >=(SLatitude one, SLatitude two) { return Compare(one, two) >= 0; }
    public static Boolean operator > (SLatitude one, SLatitude two) { return Compare(one, two) >  0; }
    public override Boolean Equals(Object obj)
    {
      // Any boxed value of another type, or null, gives false.
      if(!(obj is SLatitude)) { return false; }

      SLatitude other = (SLatitude)obj;
      
      return Compare(this, other) == 0;
    }public override Int32 GetHashCode()
    {
      return angle.GetHashCode();
    }
    public static Int32 Compare(SLatitude one, SLatitude two)
    {
      return Compare(one, two, 0.0);
    }
    public static Int32 Compare(SLatitude one, SLatitude two, Double tol)
    {
      // Uses SAngle.Compare alone. tol does not affect the result.
      return SAngle.Compare(one.angle, two.angle);
    }
    public static SLatitude operator -(SLatitude one)
    {
      // Negation mirrors across the equator. Sums and differences carry no ±90° test.
      return new SLatitude(-one.angle);
    }public static SLatitude operator +(SLatitude one, SAngle two)
    {
      return new SLatitude(one.angle + two);
    }
    public static SLatitude operator -(SLatitude one, SAngle two)
    {
      return new SLatitude(one.angle - two);
    }
    public static SAngle operator -(SLatitude one, SLatitude two)
    {
      return new SAngle(one.angle - two.angle);
    }
    
    public Double Sin
    {
      get { return angle.Sin; }
    }
    public Double Cos
    {
      get { return angle.Cos; }
    }
    public SAngle AsAngle
    {
      // Get and set work on the SAngle field directly, with no extra wrapping.
      get { return angle; }
      set { angle = value; }
    }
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
    public enum PrintMode { DMS, DM, D }
    public String Print()
    {
      return Print(-1, PrintMode.DMS);
    }public String Print(Int32 dp, PrintMode mode)
    {
      // dp goes by reference to CalcDM or CalcDMS, and the letter is N for zero or above, S below.
      // D mode prints the magnitude, e.g. -12.5 gives 12.5 S.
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
    }public override String ToString()
    {
      return Print();
    }
    /// <summary>
    /// Uses the same grammar as the class: 'dms1' gives DMS with 1 decimal, 'DM' gives DM, and a
    /// string such as '3' keeps DMS with 3. A failed number parse leaves dp at -1.
    /// </summary>
    public String ToString(String format, IFormatProvider formatProvider)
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
        if(len > 1)
        {
          if(Char.ToUpper(format[1]) == 'M')
          {
            mode = PrintMode.DM;
            if(len > 2)
            {
              if(Char.ToUpper(format[2]) == 'S')
              {
                mode = PrintMode.DMS;
                if(len > 3)
                {
                  try
                  {
                    dp = Int32.Parse(format.Substring(3));
                  }
                  catch(Exception)  {} // ignore
                }
              }
              else
              {
                try
                {
                  dp = Int32.Parse(format.Substring(2));
                }
                catch(Exception)  {} // ignore
              }
            }
          }
          else
          {
            try
            {
              dp = Int32.Parse(format.Substring(1));
            }
            catch(Exception)  {} // ignore
          }
        }
      }
      else
      {
        try
        {
          dp = Int32.Parse(format);
        }
        catch(Exception)  {} // ignore
      }

      return Print(dp, mode);
    }
    /// <summary>
    /// Uses the same layouts and hemisphere rule as Latitude.TryParse, but no path here tests ±90°
    /// or the 0..60 minute and second ranges.
    /// </summary>
    public static Boolean TryParse(String text, out SLatitude result)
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
			// result is set first, so every false return still yields a default value.
			result = new SLatitude();
      
      if(!parser.GetSign(ref isPositive, ref gotSign, '+', '-')) { return false; }
      parser.SkipWhiteSpace();                          // 52d9'15.2" 
    	
			if(!parser.GetValue(ref feet, ref whole, ref isWhole)) { return false; }
      if(isWhole) { isMin = true; }                   //52d
			parser.SkipCharacter("°");
      if(parser.IsEOF || !parser.IsPeekDigit) { isMin = true; }
      
      if(isMin)    // decimal degree form
      {
        if(!gotSign && parser.IsGetValid())
        {
          parser.GetSign(ref isPositive, ref gotSign, 'N', 'S');
        }
        parser.SkipWhiteSpace();
        if(!parser.IsEOF) { return false; }

        Double totalMin = feet + whole;       // whole degrees
        // Example: '33.9 S' reads 33.9, the S sets a negative sign, and -33.9 is stored as is.
        if(gotSign && !isPositive) { totalMin = -totalMin; }
        result.angle = SAngle.FromDegrees(totalMin);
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
        // The hemisphere is a separate flag, so 12°30' S is built as (false, 12, 30.0).
        result.angle = (SAngle)new Degree(isPositive, deg, totalMin);
        return true;
      }
      minutes = feet;

      parser.SkipWhiteSpace();                              // 15.2"
			if(!parser.GetValue(ref feet, ref whole, ref isWhole)) { return false; } //15.2"

      if(!gotSign && parser.IsGetValid())
      {
        parser.SkipCharacter("\"");
        parser.GetSign(ref isPositive, ref gotSign, 'N', 'S');
      }
      parser.SkipWhiteSpace();                          // W
      // Unlike the class version, text left after the seconds and hemisphere makes the parse fail.
      if(!parser.IsEOF) { return false; }
      seconds = feet + whole;

      result.angle = (SAngle)new Degree(isPositive, deg, minutes, seconds);
			return true;
		}public static SLatitude Parse(String text)
		{
			// The success flag is not checked, so unparsable text returns the default value preset
			// by TryParse.
			SLatitude lon;
			TryParse(text, out lon);
			return lon;
		}
    
    public Int32 BytesRequired
    {
      get { return angle.BytesRequired; }
    }    public Boolean Decode(Bytes bytes)
    {
      Stream bReader = new BytesReader(bytes);
      OrderedBinaryReader oReader = new OrderedBinaryReader(bReader, ByteOrder.PC);
      return ReadFrom(oReader);
    }public Bytes Encode()
    {
      // Capacity comes from BytesRequired, and PC byte order matches Decode so the output reads
      // back.
      Bytes bytes = new Bytes();
      bytes.Capacity = BytesRequired;
      Stream bWriter = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(bWriter, ByteOrder.PC);
      WriteTo(writer);
      return bytes;
    }public Boolean ReadFrom(BinaryReader reader)
    {
      return angle.ReadFrom(reader);
    }public void WriteTo(BinaryWriter writer)
    {
      angle.WriteTo(writer);
    }public static SLatitude Zero
    {
      // Returns the cached static value, which the struct copy semantics keep from being changed
      // through callers.
      get { return zeroLat; }
    }
    
    #region factories
    public String Format(String format)
    {
      return ToString(format,null);
    }public Object Parse(String format, String text)
    {
      // Overwrites this value and returns it boxed. The box is a separate copy, so later changes
      // to it do not reach this struct. Failure returns null and leaves the value unchanged.
      SLatitude lon;
      if(!TryParse(text, out lon)) { return null; }

      angle = lon.angle;
      return this;
    }
    #endregion
    #region IXMLSerializable Members
    public XmlSchema GetSchema()
    {
      return null;
    }public void ReadXml(XmlReader reader)
    {
      // Unparsable element text raises FormatException, and the field is left untouched.
      String text = reader.ReadElementContentAsString();
      SLatitude val;
      if(!TryParse(text, out val))  { throw new FormatException("Unable to decode Latitude"); }
      angle = val.angle;
    }public void WriteXml(XmlWriter writer)
    {
      // Writes Print's default DMS text, a layout that ReadXml parses back.
      writer.WriteValue(Print());
    }
    #endregion
    private static SLatitude zeroLat = new SLatitude();
    /// <summary>
    /// Every member reads or replaces this single SAngle.
    /// </summary>
    private SAngle angle; // latitude >= -90° , <= +90°
  }
}
