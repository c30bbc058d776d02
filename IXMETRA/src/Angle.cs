/*
 * Represents an angle as a mutable reference object holding one Radian value, converting degrees,
 * headings and semicircles to or from radians whenever they are set or read. Constructors,
 * arithmetic operators and the inverse trig creators build fresh Angle objects from Radian
 * results, while Set, Copy, SetToDefault and the As* setters change the stored value in place.
 * Ordering compares the raw radian difference, exactly or within a tolerance, so 0° and 360° are
 * not equal. Serialization carries the value as one eight-byte double in radians. Named constants
 * are handed out as clones.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
  public class Angle : IFormattable, System.IComparable<Angle>, System.IEquatable<Angle>, IRegularClass<Angle>, System.ICloneable, IFlattenable
  {
    //++++++++++++++++++++++++++++++++++++++++++ CONSTRUCTORS ++++++++++++++++++++++++++++++++++++++++//
    public Angle() { radian = new Radian(0); }
    /// <summary>
    /// Radian is a struct, so the argument is copied; later changes to the caller's variable do not
    /// reach this angle.
    /// </summary>
    public Angle(Radian _radian) { radian = _radian; }
    public Angle(Degree degree) { radian = new Radian(degree); }
    public Angle(Heading heading) { radian = new Radian(heading); }
    /// <summary>
    /// Copies the Radian value rather than sharing it, so the new Angle and the source can be
    /// changed independently; Clone depends on this.
    /// </summary>
    public Angle(Angle angle) { radian = angle.radian; }  //  copy creator
    public Angle(SemiCircle semi)
    { 
      // The field is zeroed first and then overwritten by the AsSemiCircle setter, which
      // multiplies by π; for example 0.5 semicircles stores π/2 radians.
      this.radian = new Radian(0);
      AsSemiCircle = semi.Value;
    }

    /// <summary>
    /// Builds a new Angle with the same radian value; changing the resulting Angle does not affect
    /// the SAngle it came from.
    /// </summary>
    public static implicit operator Angle(SAngle angle) { return new Angle(angle.AsRadian); }

    //++++++++++++++++++++++++++++++++++++ REGULAR INTERFACE ++++++++++++++++++++++++++++++++++++++++++//
    public Angle CreateDefault() { return new Angle(); }
    public Angle Clone() { return new Angle(this); }
    /// <summary>
    /// Calls SetToDefault directly on the Radian field, not on a copy, so this angle really becomes
    /// zero radians.
    /// </summary>
    public void SetToDefault() { radian.SetToDefault(); }
    public void Copy(Angle _angle) { radian = _angle.radian; }

    //++++++++++++++++++++++++++ IMPLEMENT System.ICloneable INTERFACE ++++++++++++++++++++++++++++++//
    object System.ICloneable.Clone() { return Clone(); }

    //++++++++++++++++++++++++++++++++++++++++++ CONVENTIONAL CREATORS +++++++++++++++++++++++++++++++//
    public static Angle FromRadians(double radians) { return new Angle(new Radian(radians)); }
    /// <summary>
    /// Each creator wraps the number in its unit type and lets the matching constructor turn it
    /// into radians; FromDegrees(180) stores about π.
    /// </summary>
    public static Angle FromDegrees(double degrees) { return new Angle(new Degree(degrees)); }
    public static Angle FromHeading(double degrees) { return new Angle(new Heading(degrees)); }
    /// <summary>
    /// One semicircle is π radians, so FromSemiCircles(1) stores π and FromSemiCircles(-0.5) stores
    /// -π/2.
    /// </summary>
    public static Angle FromSemiCircles(double semiCircles) { return new Angle(new SemiCircle(semiCircles)); }

    //++++++++++++++++++++++++++++++++++++++ COMPARISON METHODS ++++++++++++++++++++++++++++++++++++++++//
    public override int GetHashCode() { return (int) (radian.Value * 10000); }
    public override bool Equals(Object obj) // override derived from System.Object
    {
      if (base.Equals(obj)) // overload, i.e. test if they are the same object
        return true;
      return false;
    }
    public static bool operator == (Angle one, Angle two)
    {
      // If either side is null the result is true only when both are, so a null never reaches
      // Compare. Otherwise equality is Compare with zero tolerance, meaning exactly equal radian
      // values.
      if (Object.ReferenceEquals(one, null) || Object.ReferenceEquals(two, null)) return Object.ReferenceEquals(one, two);
      return Angle.Compare(one, two) == 0;
    }
    public static bool operator != (Angle one, Angle two)
    {
      if (Object.ReferenceEquals(one, null) || Object.ReferenceEquals(two, null)) return !Object.ReferenceEquals(one, two);
      return Angle.Compare(one, two) != 0;
    }
    /// <summary>
    /// The ordering operators have no null check; a null operand makes Compare read its radian
    /// field and throw NullReferenceException.
    /// </summary>
    public static bool operator <= (Angle one, Angle two) { return Angle.Compare(one, two) <= 0; }
    public static bool operator <  (Angle one, Angle two) { return Angle.Compare(one, two) < 0; }
    public static bool operator >= (Angle one, Angle two) { return Angle.Compare(one, two) >= 0; }
    public static bool operator >  (Angle one, Angle two) { return Angle.Compare(one, two) > 0; }

    ///<summary>
    ///Returns 0, if they are the same
    ///Returns -1, if the first objec is `smaller' than the second one
    ///Returns 1, if the first objec is `bigger' than the second one 
    ///</summary>
    public static int Compare(Angle one, Angle two) { return Compare(one, two, 0.0); }
    /// <summary>
    /// Works on the difference a = one - two in radians. With tol 0 only an exact zero counts as
    /// equal; otherwise any a strictly inside (-tol, tol) does. Example: 1.00 vs 1.05 gives a =
    /// -0.05, so tol 0.1 returns 0 while tol 0.01 returns -1. A NaN difference fails every test and
    /// returns 1. Nothing is wrapped, so 350° compares greater than 10°.
    /// </summary>
    public static int Compare(Angle one, Angle two, double tol)
    {
      double a = one.radian.Value - two.radian.Value;
      if (tol == 0.0) { if (a == 0.0) return 0; }
      else { if (a > -tol && a < tol) return 0; } 
      if (a < 0) return -1;
      return 1; 
    }
    /// <summary>
    /// Sorting through IComparable uses the same exact comparison; a null argument throws.
    /// </summary>
    int IComparable<Angle>.CompareTo(Angle angle) { return Compare(this, angle); }

    //+++++++++++++++++++++++++++ IMPLMENENT System.IEquatable<> INTERFACE +++++++++++++++++++++++++//
    bool IEquatable<Angle>.Equals(Angle angle) { return Compare(this, angle) == 0; }

    //+++++++++++++++++++++++++++++++++ COMMON PUBLIC METHODS ++++++++++++++++++++++++++++++++++++++++++++//
    public Radian AsRadian { get { return radian; } set { radian = value; } }
    /// <summary>
    /// Reading builds a new Degree from the stored radians; writing replaces the stored value with
    /// the degree count converted to radians.
    /// </summary>
    public Degree AsDegree { get { return radian.AsDegree; } set { radian = new Radian(value); } }
    /// <summary>
    /// Headings use the same conversion factor as degrees, with no offset or wrapping.
    /// </summary>
    public Heading AsHeading { get { return radian.AsHeading; } set { radian = new Radian(value); } }
    public double AsSemiCircle 
    { 
      // Reads in half-turns: π radians gives 1, -π/2 gives -0.5.
      get { return radian.Value / Math.PI; } 
      // Assigns through the Radian field itself, so the change stays in this object.
      set { radian.Value = value * Math.PI; } 
    }

    //++++++++++++++++++++++++++++++++++++++ ARITHMETICS ++++++++++++++++++++++++++++++++++++++++++++++++//
    public static Angle operator -(Angle one) { return new Angle(-one.radian); }
    /// <summary>
    /// Every arithmetic operator returns a new Angle and leaves both operands unchanged; results
    /// are not wrapped into one turn, so 270° + 180° gives 450°.
    /// </summary>
    public static Angle operator +(Angle one, Angle two) { return new Angle(one.radian + two.radian); }
    public static Angle operator -(Angle one, Angle two) { return new Angle(one.radian - two.radian); }
    public static Angle operator *(Angle one, double factor) { return new Angle(new Radian(one.radian.Value * factor)); }
    /// <summary>
    /// Follows double rules: dividing by zero yields an infinite angle, or NaN for a zero angle.
    /// </summary>
    public static Angle operator /(Angle one, double factor) { return new Angle(new Radian(one.radian.Value / factor)); }
    public static Angle operator *(double factor, Angle one) { return new Angle(new Radian(one.radian.Value * factor)); }
    /// <summary>
    /// Returns a plain ratio, not an angle: 90° / 45° gives 2. A zero divisor gives infinity or
    /// NaN.
    /// </summary>
    public static double operator /(Angle one, Angle two) { Radian rad = one.AsRadian; return rad.Value / two.AsRadian.Value; }

    //+++++++++++++++++++++++++++ SOME COMMON INSTANCE METHODS +++++++++++++++++++++++++++++++++++++++++++//
    public bool IsZero { get { return radian.Value == 0.0; } }
    public void Set(Angle angle) { radian = angle.radian; }
    /// <summary>
    /// Equals sin a·sin b + cos a·cos b, which is cos(a − b): 1 for equal angles, 0 for 0° and 90°,
    /// -1 for opposite directions.
    /// </summary>
    public double Dot(Angle angle) { return this.Sin * angle.Sin + this.Cos * angle.Cos; }

    /// <summary>
    /// Sine/Cosine/Tangent and Sin/Cos/Tan are two names for the same Radian calculations.
    /// </summary>
    public double Sine { get { return radian.Sine; } }
    public double Cosine { get { return radian.Cosine; } }
    public double Tangent { get { return radian.Tangent; } }

    public double Sin { get { return radian.Sin; } }
    public double Cos { get { return radian.Cos; } }
    public double Tan { get { return radian.Tan; } }

    /// <summary>
    /// Text comes from the Degree type, so angles print in degrees although they are stored in
    /// radians.
    /// </summary>
    public override string ToString() { return AsDegree.ToString(); }
    public virtual string ToString(string format, IFormatProvider formatProvider)
    { return AsDegree.ToString(format, formatProvider); }

    public int BytesRequired { get { return sizeof(Double); } }

    public bool Decode(Bytes bytes)
    {
      // Reads with ByteOrder.PC, the same order Encode writes, so Decode(Encode()) restores the
      // value.
      Stream memStream = new BytesReader(bytes);
      OrderedBinaryReader reader = new OrderedBinaryReader(memStream, ByteOrder.PC);
      return ReadFrom(reader);
    }
    public Bytes Encode()
    {
      Bytes bytes = new Bytes();
      // Presizing to BytesRequired fits exactly one double.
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
        // The double is read before the field is touched, so a failed read, such as a stream with
        // fewer than eight bytes left, returns false and leaves the current angle unchanged.
        double value = reader.ReadDouble();
        radian = new Radian(value);
      }
      catch (Exception) { return false; }
      return true;
    }
    /// <summary>
    /// The value is written in radians, whatever unit created the angle.
    /// </summary>
    public void WriteTo(BinaryWriter writer) { writer.Write(radian.Value); }

    ///<summary>The function computes ArcTan (opposite/adjacent)</summary>
    public static Angle ArcTangent(double opposite, double adjacent) { return new Angle(Radian.ArcTangent(opposite, adjacent)); }
    /// <summary>
    /// Atan2 uses the signs of both arguments to pick the quadrant, giving results in (-π, π];
    /// ArcTan(1, -1) is 3π/4.
    /// </summary>
    public static Angle ArcTan(double opposite, double adjacent) { return new Angle(Radian.ArcTan(opposite, adjacent)); }
    public static Angle ArcTangent(double tangent) { return new Angle(Radian.ArcTangent(tangent)); }
    /// <summary>
    /// The single-argument form cannot tell quadrants apart and returns values in (-π/2, π/2);
    /// ArcTan(-1) is -π/4.
    /// </summary>
    public static Angle ArcTan(double tangent) { return new Angle(Radian.ArcTan(tangent)); }
    /// <summary>
    /// Math.Asin and Math.Acos return NaN for inputs outside [-1, 1].
    /// </summary>
    public static Angle ArcSin(double value) { return new Angle(Radian.ArcSin(value)); }
    public static Angle ArcCos(double value) { return new Angle(Radian.ArcCos(value)); }

    /// <summary>
    /// Each getter returns a fresh clone because Angle is mutable; handing out the shared instance
    /// would let a caller's Set change the constant for everyone.
    /// </summary>
    public static Angle Zero { get { return zero.Clone(); } }
    public static Angle D30 { get { return d30.Clone(); } }
    public static Angle D45 { get { return d45.Clone(); } }
    public static Angle D60 { get { return d60.Clone(); } }
    public static Angle D90 { get { return d90.Clone(); } }
    public static Angle D180 { get { return d180.Clone(); } }
    public static Angle D270 { get { return d270.Clone(); } }
    public static Angle D360 { get { return d360.Clone(); } }
    public static Angle North { get { return north.Clone(); } }
    public static Angle East { get { return east.Clone(); } }
    public static Angle South { get { return south.Clone(); } }
    public static Angle West { get { return west.Clone(); } }
    public static Angle Pi { get { return pi.Clone(); } }
    public static Angle PiByTwo { get { return piByTwo.Clone(); } }
    public static Angle TwoPi { get { return twoPi.Clone(); } }

    ///////////////////  P R I V A T E    A R E A /////////////////
    private Radian radian;
    /// <summary>
    /// Shared instances built once at type initialisation; callers only ever receive clones of
    /// them.
    /// </summary>
    private static Angle north = new Angle(Heading.North);
    private static Angle east = new Angle(Heading.East);
    private static Angle south = new Angle(Heading.South);
    private static Angle west = new Angle(Heading.West);
    private static Angle pi = new Angle(new Radian(Math.PI));
    private static Angle piByTwo = new Angle(new Radian(Math.PI / 2));
    private static Angle twoPi = new Angle(new Radian(2 * Math.PI));
    private static Angle zero = new Angle();
    private static Angle d30 = new Angle(new Degree(30));
    private static Angle d45 = new Angle(new Degree(45));
    private static Angle d60 = new Angle(new Degree(60));
    private static Angle d90 = new Angle(new Degree(90));
    private static Angle d180 = new Angle(new Degree(180));
    private static Angle d270 = new Angle(new Degree(270));
    private static Angle d360 = new Angle(new Degree(360));
  }
}
