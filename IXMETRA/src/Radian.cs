/*
 * Stores an angle as a bare count of radians in a small value type, so every assignment or
 * argument pass copies it. Degrees and headings are converted by multiplying by fixed factors on
 * the way in and out, and the trig functions, inverse trig creators and arithmetic that Angle and
 * SAngle forward to are computed here with System.Math. It serializes as one eight-byte double in
 * radians.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
  public struct Radian : System.IComparable<Radian>, System.IEquatable<Radian>, IRegularClass<Radian>, System.ICloneable, IFlattenable // 'struct' type chosen since it is a light-weight class with regular semantics
  {//++++++++++++++++++++++++++++++++++++++++++ CONSTRUCTORS ++++++++++++++++++++++++++++++++++++++++//
    public Radian(double radians) // creator
    {
      radian = radians;
    }
    public Radian(Degree deg) // creator from Degree
    {
      // A struct constructor must assign every field before calling a member on this, so the field
      // is zeroed before the AsDegree setter replaces it; 180 degrees becomes about π.
      radian = 0.0;
      AsDegree = deg;
    }
    public Radian(Heading head) // creator from Heading
    {
      // Same pattern for headings, which use the degree factor unchanged.
      radian = 0.0;
      AsHeading = head;
    }
    public Radian(Radian rad) // copy creator
    {
      radian = rad.radian;
    }

    //++++++++++++++++++++++++++++++++++++ REGULAR INTERFACE ++++++++++++++++++++++++++++++++++++++++++//
    public Radian CreateDefault() { return new Radian(); }
    public Radian Clone() { return new Radian(this); }
    public void SetToDefault() { radian = 0.0; }
    public void Copy(Radian _rad) { radian = _rad.radian; }

    //++++++++++++++++++++++++++ IMPLEMENT System.ICloneable INTERFACE ++++++++++++++++++++++++++++++//
    object System.ICloneable.Clone() { return Clone(); }

    //++++++++++++++++++++++++ IMPLEMENT System.IComparable<> INTERFACE ++++++++++++++++++++++++++++//
    int IComparable<Radian>.CompareTo(Radian rad) { return Compare(rad); }

    //+++++++++++++++++++++++++++ IMPLMENENT System.IEquatable<> INTERFACE +++++++++++++++++++++++++//
    bool IEquatable<Radian>.Equals(Radian rad) { return Compare(rad) == 0; }

    //++++++++++++++++++++++++++++++++++++ COMPARISON METHODS ++++++++++++++++++++++++++++++++++++++++//
    public int Compare(Radian rad)
    {
      // Exact comparison with no tolerance; if either value is NaN both tests fail and the result
      // is 1.
      if (radian == rad.radian) return 0;
      if (radian < rad.radian) return -1;
      return 1;
    }

    //++++++++++++++++++++++++++++++++++++++ ARITHMETICS ++++++++++++++++++++++++++++++++++++++++++++++++//
    public static Radian operator - (Radian rad) { return new Radian(-rad.radian); }
    public static Radian operator + (Radian radOne, Radian radTwo) { return new Radian(radOne.radian + radTwo.radian); }
    public static Radian operator - (Radian radOne, Radian radTwo) { return new Radian(radOne.radian - radTwo.radian); }
    public static Radian operator * (double factor, Radian rad) { return new Radian(rad.radian * factor); }
    public static Radian operator * (Radian rad, double factor) { return new Radian(rad.radian * factor); }
    /// <summary>
    /// Returns the bare ratio, e.g. π / (π/2) gives 2; dividing by zero radians gives infinity or
    /// NaN.
    /// </summary>
    public static double operator / (Radian radOne, Radian radTwo) { return radOne.radian / radTwo.radian; }

    //+++++++++++++++++++++++++++++++++ COMMON PUBLIC METHODS ++++++++++++++++++++++++++++++++++++++++++++//
    public double Value { get { return radian; } set { radian = value; } }

    /// <summary>
    /// Multiplying radians by this factor yields degrees (π gives 180); FromDegrees is its
    /// reciprocal, so a round trip returns the start value up to rounding.
    /// </summary>
    public static double ToDegrees { get { return 57.29577951308232; } }
    public static double FromDegrees { get { return 0.017453292519943295; } }

    public Degree AsDegree
    {
      get { return new Degree(radian * ToDegrees); }
      set { Value = value.Value * FromDegrees; }
    }

    public Heading AsHeading
    {
      get { return new Heading(radian * ToDegrees); }
      // Headings convert exactly like degrees; no offset or wrapping is applied.
      set { Value = value.Value * FromDegrees; }
    }

    public override string ToString() { return radian.ToString(); }

    public int BytesRequired { get { return sizeof(Double); } }

    public bool Decode(Bytes bytes)
    {
      Stream memStream = new BytesReader(bytes);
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
      // If ReadDouble throws, the assignment never happens, so the value stays as it was and false
      // is returned.
      try { radian = reader.ReadDouble(); }
      catch (Exception)
      {
        return false;
      }
      return true;
    }
    public void WriteTo(BinaryWriter writer) { writer.Write(radian); }

    public double Sine { get { return Math.Sin(radian); } }
    public double Cosine { get { return Math.Cos(radian); } }
    public double Tangent { get { return Math.Tan(radian); } }

    public double Sin { get { return Math.Sin(radian); } }
    public double Cos { get { return Math.Cos(radian); } }
    public double Tan { get { return Math.Tan(radian); } }

    /// <summary>
    /// Scales the angle before taking the function: π/6 with factor 3 gives sin(π/2) = 1.
    /// </summary>
    public double SinXF(double factor) { return Math.Sin(radian * factor); }
    public double CosXF(double factor) { return Math.Cos(radian * factor); }
    public double TanXF(double factor) { return Math.Tan(radian * factor); }

    /// <summary>
    /// Raises the function's result to the power: SinPowN(2) on π/6 gives 0.25. Math.Pow returns
    /// NaN for a negative base with a non-integer power.
    /// </summary>
    public double SinPowN(double power) { return Math.Pow(Math.Sin(radian), power); }
    public double CosPowN(double power) { return Math.Pow(Math.Cos(radian), power); }
    public double TanPowN(double power) { return Math.Pow(Math.Tan(radian), power); }

    ///<summary>The function computes ArcTan (opposite/adjacent)</summary>
    public static Radian ArcTangent(double opposite, double adjacent) { return new Radian(Math.Atan2(opposite, adjacent)); }
    /// <summary>
    /// Math.Atan2 chooses the quadrant from both signs and returns (-π, π]; the one-argument forms
    /// use Math.Atan and stay within (-π/2, π/2).
    /// </summary>
    public static Radian ArcTan(double opposite, double adjacent) { return new Radian(Math.Atan2(opposite, adjacent)); }
    public static Radian ArcTangent(double tangent) { return new Radian(Math.Atan(tangent)); }
    public static Radian ArcTan(double tangent) { return new Radian(Math.Atan(tangent)); }
    /// <summary>
    /// Inputs outside [-1, 1] give NaN.
    /// </summary>
    public static Radian ArcSin(double value) { return new Radian(Math.Asin(value)); }
    public static Radian ArcCos(double value) { return new Radian(Math.Acos(value)); }

    /// <summary>
    /// Returning a struct hands out a copy, so callers cannot change the shared value.
    /// </summary>
    public static Radian PI { get { return pi; } }
    public static Radian Zero { get { return zero; } }

    ///////////////////  P R I V A T E    A R E A /////////////////
    private double radian;
    private static Radian pi = new Radian(Math.PI);
    private static Radian zero = new Radian(0);
  }
}
