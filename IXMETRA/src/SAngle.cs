/*
 * Provides the same angle behaviour as Angle in a value type holding one Radian, so assignments,
 * arguments and the shared constants are copied rather than shared. Implicit conversions accept an
 * Angle, Degree, Heading, Radian or SemiCircle wherever an SAngle is expected, and Angle converts
 * back implicitly. Arithmetic builds new values from the Radian operators, mixed operators with
 * Angle yield an SAngle, and trig properties forward to Radian. Comparison uses the raw radian
 * difference with an optional tolerance, and serialization writes one eight-byte double in
 * radians.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
  public struct SAngle : System.IFormattable, IFlattenable
  {
    public SAngle(Radian _radian) { radian = _radian; }
    public SAngle(Degree degree) { radian = new Radian(degree); }
    public SAngle(Heading heading) { radian = new Radian(heading); }
    public SAngle(SAngle angle) { radian = angle.radian; }  //  copy creator
    public SAngle(SemiCircle semi)
    {
      // A struct constructor must assign the field before a property setter can run, so it starts
      // at zero and AsSemiCircle then stores value × π; 2 semicircles gives 2π.
      this.radian = Radian.Zero;
      AsSemiCircle = semi.Value;
    }

    /// <summary>
    /// Lets methods taking an SAngle accept these types directly; the Angle conversion copies the
    /// radian value, so later changes to the Angle do not reach the SAngle.
    /// </summary>
    public static implicit operator SAngle(Angle angle) { return new SAngle(angle.AsRadian); }
    public static implicit operator SAngle(Degree degree) { return new SAngle(degree); }
    public static implicit operator SAngle(Heading heading) { return new SAngle(heading); }
    public static implicit operator SAngle(Radian _radian) { return new SAngle(_radian); }
    public static implicit operator SAngle(SemiCircle semi) { return new SAngle(semi); }

    //++++++++++++++++++++++++++++++++++++++++++ CONVENTIONAL CREATORS +++++++++++++++++++++++++++++++//
    public static SAngle FromRadians(double radians) { return new SAngle(new Radian(radians)); }
    /// <summary>
    /// Each creator wraps the number in its unit type and converts through the matching
    /// constructor; FromDegrees(90) stores about π/2.
    /// </summary>
    public static SAngle FromDegrees(double degrees) { return new SAngle(new Degree(degrees)); }
    public static SAngle FromHeading(double degrees) { return new SAngle(new Heading(degrees)); }
    public static SAngle FromSemiCircles(double semiCircles) { return new SAngle(new SemiCircle(semiCircles)); }

    //++++++++++++++++++++++++++++++++++++++ COMPARISON METHODS ++++++++++++++++++++++++++++++++++++++++//
    public override int GetHashCode() { return radian.GetHashCode(); }
    public override bool Equals(Object obj) // override derived from System.Object
    {
      if (base.Equals(obj))
        return true;
      return false;
    }
    /// <summary>
    /// No null case is needed because SAngle is a value type; equality is exact radian equality.
    /// </summary>
    public static bool operator == (SAngle one, SAngle two) { return SAngle.Compare(one, two) == 0; }
    public static bool operator != (SAngle one, SAngle two) { return SAngle.Compare(one, two) != 0; }
    public static bool operator <= (SAngle one, SAngle two) { return SAngle.Compare(one, two) <= 0; }
    public static bool operator <  (SAngle one, SAngle two) { return SAngle.Compare(one, two) < 0; }
    public static bool operator >= (SAngle one, SAngle two) { return SAngle.Compare(one, two) >= 0; }
    public static bool operator >  (SAngle one, SAngle two) { return SAngle.Compare(one, two) > 0; }

    ///<summary>
    ///Returns 0, if they are the same
    ///Returns -1, if the first objec is `smaller' than the second one
    ///Returns 1, if the first objec is `bigger' than the second one 
    ///</summary>
    public static int Compare(SAngle one, SAngle two) { return SAngle.Compare(one, two, 0.0); }
    /// <summary>
    /// Equal when the difference a = one - two is exactly zero (tol 0) or strictly inside (-tol,
    /// tol). Example: 0.50 vs 0.45 gives a = 0.05, so tol 0.1 returns 0 and tol 0.01 returns 1. A
    /// NaN difference returns 1, and 10° compares less than 370° since nothing is wrapped.
    /// </summary>
    public static int Compare(SAngle one, SAngle two, double tol)
    {
      double a = one.radian.Value - two.radian.Value;
      if (tol == 0.0) { if (a == 0.0) return 0; }
      else { if (a > -tol && a < tol) return 0; } 
      if (a < 0) return -1;
      return 1; 
    }

    //+++++++++++++++++++++++++++++++++ COMMON PUBLIC METHODS ++++++++++++++++++++++++++++++++++++++++++++//
    public Radian AsRadian { get { return radian; } set { radian = value; } }
    /// <summary>
    /// Reading converts the stored radians to a new Degree; writing replaces the stored value.
    /// </summary>
    public Degree AsDegree { get { return radian.AsDegree; } set { radian = new Radian(value); } }
    public Heading AsHeading { get { return radian.AsHeading; } set { radian = new Radian(value); } }
    public double AsSemiCircle 
    { 
      // Half-turns: π radians reads as 1.
      get { return radian.Value / Math.PI; } 
      // Changes only this copy; setting it on a value returned from another property or method
      // does not reach the source.
      set { radian.Value = value * Math.PI; } 
    }

    //++++++++++++++++++++++++++++++++++++++ ARITHMETICS ++++++++++++++++++++++++++++++++++++++++++++++++//
    public static SAngle operator -(SAngle one) { return new SAngle(-one.radian); }
    public static SAngle operator +(SAngle one, SAngle two) { return new SAngle(one.radian + two.radian); }
    public static SAngle operator -(SAngle one, SAngle two) { return new SAngle(one.radian - two.radian); }
    /// <summary>
    /// Mixed operators with an Angle operand produce an SAngle, whichever side the Angle is on.
    /// </summary>
    public static SAngle operator +(Angle one, SAngle two) { return new SAngle(one.AsRadian + two.radian); }
    public static SAngle operator +(SAngle one, Angle two) { return new SAngle(one.radian + two.AsRadian); }
    public static SAngle operator -(Angle one, SAngle two) { return new SAngle(one.AsRadian - two.radian); }
    public static SAngle operator -(SAngle one, Angle two) { return new SAngle(one.radian - two.AsRadian); }
    public static SAngle operator *(SAngle one, double factor) { return new SAngle(new Radian(one.radian.Value * factor)); }
    /// <summary>
    /// Dividing by zero follows double rules, giving an infinite angle or NaN.
    /// </summary>
    public static SAngle operator /(SAngle one, double factor) { return new SAngle(new Radian(one.radian.Value / factor)); }
    public static SAngle operator *(double factor, SAngle one) { return new SAngle(new Radian(one.radian.Value * factor)); }
    /// <summary>
    /// Returns a ratio, not an angle: 90° / 30° gives 3.
    /// </summary>
    public static double operator /(SAngle one, SAngle two) { Radian rad = one.AsRadian; return rad.Value / two.AsRadian.Value; }

    //+++++++++++++++++++++++++++ SOME COMMON INSTANCE METHODS +++++++++++++++++++++++++++++++++++++++++++//
    public bool IsZero { get { return radian.Value == 0.0; } }
    /// <summary>
    /// Overwrites this value with the other's radians; done on a temporary copy, the change is
    /// lost.
    /// </summary>
    public void Set(SAngle angle) { radian = angle.radian; }
    /// <summary>
    /// Equals cos(a − b): 1 for equal angles, 0 for perpendicular ones.
    /// </summary>
    public double Dot(SAngle angle) { return this.Sin * angle.Sin + this.Cos * angle.Cos; }

    public double Sine { get { return radian.Sine; } }
    public double Cosine { get { return radian.Cosine; } }
    public double Tangent { get { return radian.Tangent; } }

    public double Sin { get { return radian.Sin; } }
    public double Cos { get { return radian.Cos; } }
    public double Tan { get { return radian.Tan; } }

    /// <summary>
    /// Radian scales the angle by factor before applying the function.
    /// </summary>
    public double SinXF(double factor)  { return radian.SinXF(factor); }
    public double CosXF(double factor)  { return radian.CosXF(factor); }
    public double TanXF(double factor)  { return radian.TanXF(factor); }

    /// <summary>
    /// Radian raises the function's result to power.
    /// </summary>
    public double SinPowN(double power) { return radian.SinPowN(power); }
    public double CosPowN(double power) { return radian.CosPowN(power); }
    public double TanPowN(double power) { return radian.TanPowN(power); }

    /// <summary>
    /// Prints in degrees through the Degree type, though the value is stored in radians.
    /// </summary>
    public override string ToString() { return AsDegree.ToString(); }
    public string ToString(string format, IFormatProvider formatProvider)
    { return AsDegree.ToString(format, formatProvider); }

    public int BytesRequired { get { return sizeof(Double); } }

    public bool Decode(Bytes bytes)
    {
      Stream memStream = new BytesReader(bytes);
      // Uses ByteOrder.PC like Encode, so Decode(Encode()) restores the value.
      OrderedBinaryReader reader = new OrderedBinaryReader(memStream, ByteOrder.PC);
      return ReadFrom(reader);
    }
    public Bytes Encode()
    {
      Bytes bytes = new Bytes();
      bytes.Capacity = BytesRequired;
      Stream memStream = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(memStream, ByteOrder.PC);
      WriteTo(writer);
      return bytes;
    }
    public bool ReadFrom(BinaryReader reader)
    {
      try 
      { 
        // The double is read before the field changes, so a failed read returns false and keeps
        // the current value.
        double value = reader.ReadDouble();
        radian = new Radian(value);
      }
      catch (Exception) { return false; }
      return true;
    }
    /// <summary>
    /// Always written in radians.
    /// </summary>
    public void WriteTo(BinaryWriter writer) { writer.Write(radian.Value); }

    ///<summary>The function computes ArcTan (opposite/adjacent)</summary>
    public static SAngle ArcTangent(double opposite, double adjacent) { return new SAngle(Radian.ArcTangent(opposite, adjacent)); }
    /// <summary>
    /// Atan2 picks the quadrant from both signs, giving (-π, π].
    /// </summary>
    public static SAngle ArcTan(double opposite, double adjacent) { return new SAngle(Radian.ArcTan(opposite, adjacent)); }
    public static SAngle ArcTangent(double tangent) { return new SAngle(Radian.ArcTangent(tangent)); }
    public static SAngle ArcTan(double tangent) { return new SAngle(Radian.ArcTan(tangent)); }
    public static SAngle ArcSin(double value) { return new SAngle(Radian.ArcSin(value)); }
    public static SAngle ArcCos(double value) { return new SAngle(Radian.ArcCos(value)); }

    /// <summary>
    /// Each getter returns a copy of the shared struct, so callers can modify the result without
    /// changing the constant.
    /// </summary>
    public static SAngle Zero { get { return zero; } }
    public static SAngle D30 { get { return d30; } }
    public static SAngle D45 { get { return d45; } }
    public static SAngle D60 { get { return d60; } }
    public static SAngle D90 { get { return d90; } }
    public static SAngle D180 { get { return d180; } }
    public static SAngle D270 { get { return d270; } }
    public static SAngle D360 { get { return d360; } }
    public static SAngle North { get { return north; } }
    public static SAngle East { get { return east; } }
    public static SAngle South { get { return south; } }
    public static SAngle West { get { return west; } }
    public static SAngle Pi { get { return pi; } }
    public static SAngle PiByTwo { get { return piByTwo; } }
    public static SAngle TwoPi { get { return twoPi; } }

    ///////////////////  P R I V A T E    A R E A /////////////////
    private Radian radian;
    private static SAngle north = new SAngle(Heading.North);
    private static SAngle east = new SAngle(Heading.East);
    private static SAngle south = new SAngle(Heading.South);
    private static SAngle west = new SAngle(Heading.West);
    private static SAngle pi = new SAngle(new Radian(Math.PI));
    private static SAngle piByTwo = new SAngle(new Radian(Math.PI / 2));
    private static SAngle twoPi = new SAngle(new Radian(2 * Math.PI));
    /// <summary>
    /// The parameterless struct constructor zeroes the field, so this is zero radians.
    /// </summary>
    private static SAngle zero = new SAngle();
    private static SAngle d30 = new SAngle(new Degree(30));
    private static SAngle d45 = new SAngle(new Degree(45));
    private static SAngle d60 = new SAngle(new Degree(60));
    private static SAngle d90 = new SAngle(new Degree(90));
    private static SAngle d180 = new SAngle(new Degree(180));
    private static SAngle d270 = new SAngle(new Degree(270));
    private static SAngle d360 = new SAngle(new Degree(360));
  }
}
