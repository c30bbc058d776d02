/*
 * Wraps a plain double measured in semicircles, half-turns, and holds no conversion of its own;
 * Angle and SAngle turn it into radians by multiplying by π. As a value type it is copied on every
 * assignment. Comparison is exact on the stored number, and serialization writes that number as
 * one eight-byte double.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA
{
  public struct SemiCircle : System.IComparable<SemiCircle>, System.IEquatable<SemiCircle>, IRegularClass<SemiCircle>, System.ICloneable, IFlattenable // 'struct' chosen since it is a light-weight class
  { //++++++++++++++++++++++++++++++++++++++++++ CONSTRUCTORS ++++++++++++++++++++++++++++++++++++++++//
    public SemiCircle(double value) // creator
    {
      semi = value;
    }
    public SemiCircle(SemiCircle _semi) // copy creator
    {
      semi = _semi.semi;
    }

    //++++++++++++++++++++++++++++++++++++ REGULAR INTERFACE ++++++++++++++++++++++++++++++++++++++++++//
    public SemiCircle CreateDefault() { return new SemiCircle(); }
    public SemiCircle Clone() { return new SemiCircle(this); }
    public void SetToDefault() { semi = 0; }
    public void Copy(SemiCircle _semi) { semi = _semi.semi; }

    //++++++++++++++++++++++++++ IMPLEMENT System.ICloneable INTERFACE ++++++++++++++++++++++++++++++//
    object System.ICloneable.Clone() { return Clone(); }

    //+++++++++++++++++++++++++++++++++++ CAST OPERATORS +++++++++++++++++++++++++++++++++++++++++++++++++//
    public static explicit operator double(SemiCircle value) { return value.Value; }
    /// <summary>
    /// Any double converts to a SemiCircle implicitly, but getting the double back needs an
    /// explicit cast or Value.
    /// </summary>
    public static implicit operator SemiCircle(double value) { return new SemiCircle(value); }

    //++++++++++++++++++++++++++++++ IMPLEMENT ICOMPARABLE INTERFACE ++++++++++++++++++++++++++++++++++++++++++//
    int System.IComparable<SemiCircle>.CompareTo(SemiCircle semi) { return Compare(semi); }

    //+++++++++++++++++++++++++++ IMPLMENENT System.IEquatable<> INTERFACE +++++++++++++++++++++++++//
    bool System.IEquatable<SemiCircle>.Equals(SemiCircle semi) { return Compare(semi) == 0; }

    public int BytesRequired { get { return sizeof(Double); } }

    public bool Decode(Bytes bytes)
    {
      Stream memStream = new BytesReader(bytes);
      // Reads with ByteOrder.PC, the order Encode writes, so the two round-trip.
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
      // The field changes only if ReadDouble succeeds, so a short or failing stream returns false
      // and keeps the old value.
      try { semi = reader.ReadDouble(); return true; }
      catch (Exception) { return false; }
    }
    public void WriteTo(BinaryWriter writer) { writer.Write(semi); }

    public int Compare(SemiCircle _semi)
    {
      // Exact test with no tolerance; a NaN value fails both comparisons and yields 1.
      if (semi == _semi.Value) return 0;
      if (semi < _semi.Value) return -1;
      return 1;
    }

    //++++++++++++++++++++++++++++++++++ COMMON PUBLIC METHODS ++++++++++++++++++++++++++++++++++++++++++++//
    public double Value { get { return semi; } set { semi = value; } }

    private double semi;
  }
}
