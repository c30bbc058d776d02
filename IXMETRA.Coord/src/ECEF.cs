/*
 * ECEF holds a position as three Cartesian doubles, and the nested Delta holds the offset between
 * two positions. Subtracting two positions gives a Delta, and adding or subtracting a Delta gives
 * a new ECEF, so these operators leave their operands unchanged. Encode and Decode wrap WriteTo
 * and ReadFrom with PC byte-order streams over a Bytes buffer of 24 bytes. The equality operators
 * and Equals both go through IsTheSameAs, so they share one per-axis tolerance.
 */
using System;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.Coord
{  public class ECEF : IRegularClass<ECEF>, ICloneable, IFlattenable
  {
    public Double X;
    public Double Y;
    public Double Z;

    public ECEF()
    {
      X = 0.0; Y = 0.0; Z = 0.0;
    }
    public ECEF(ECEF e)
    {
      X = e.X; Y = e.Y; Z = e.Z;
    }
    public ECEF(Double x, Double y, Double z)
    {
      Set(x,y,z);
    }
	  public ECEF CreateDefault()
	  {
		  return new ECEF();
	  }
	  public void SetToDefault()
	  {
		  Reset();
	  }
	  public void Copy(ECEF ecef)
	  {
		  // Reads the fields of ecef directly, so a null argument throws NullReferenceException.
		  Set(ecef.X, ecef.Y, ecef.Z);
	  }
	  public ECEF Clone()
	  {
		  return new ECEF(X, Y, Z);
	  }
	  Object ICloneable.Clone()
	  {
		  return Clone();
	  }
    public Int32 BytesRequired
    {
      // Three 8-byte doubles.
      get { return 8+8+8; }
    }
    public Boolean Decode(Bytes bytes)
    {
      Stream bReader = new BytesReader(bytes);
      OrderedBinaryReader oReader = new OrderedBinaryReader(bReader, ByteOrder.PC);
      return ReadFrom(oReader);
    }
    public Bytes Encode()
    {
      Bytes bytes = new Bytes();
      bytes.Capacity = BytesRequired;
      Stream bWriter = new BytesWriter(bytes);
      OrderedBinaryWriter writer = new OrderedBinaryWriter(bWriter, ByteOrder.PC);
      // Writes X, Y, Z in that order, which must match the order ReadFrom reads them.
      WriteTo(writer);
      return bytes;
    }
    
    /// <summary>
    /// Returns false if the stream runs out. Fields read before the failure keep their new values.
    /// </summary>
    public Boolean ReadFrom(BinaryReader reader)
    {
      try
      {
        // Reads in the same X, Y, Z order that WriteTo writes.
        X = reader.ReadDouble();
        Y = reader.ReadDouble();
        Z = reader.ReadDouble();
        return true;
      }
      catch(Exception) { return false; }
    }public void WriteTo(BinaryWriter writer)
    {
      writer.Write(X);
      writer.Write(Y);
      writer.Write(Z);
    }
    /// <summary>
    /// Equality is tolerant: each coordinate may differ by 0.0001 and still compare equal.
    /// </summary>
    public static Boolean operator ==(ECEF e1, ECEF e2) { return IsTheSameAs(e1, e2); }
    public static Boolean operator !=(ECEF e1, ECEF e2) { return !IsTheSameAs(e1, e2); }
    /// <summary>
    /// The difference of two positions is a Delta. Adding it back to two gives one.
    /// </summary>
    public static Delta operator -(ECEF one, ECEF two) { return new Delta(one.X - two.X, one.Y - two.Y, one.Z - two.Z); }
    public static ECEF operator +(ECEF e, Delta d) { return new ECEF(e.X + d.dX, e.Y + d.dY, e.Z + d.dZ); }
    public static ECEF operator -(ECEF e, Delta d) { return new ECEF(e.X - d.dX, e.Y - d.dY, e.Z - d.dZ); }

    public override Boolean Equals(Object obj)
    {
      if(Object.ReferenceEquals(this, obj))
      {
        return true;
      }
      // Only obj can be null here, because an instance method runs on a non-null this.
      if(Object.ReferenceEquals(this, null) || Object.ReferenceEquals(obj, null))
      {
        return false;
      }
      // An exact type check, so an instance of a subclass never equals an ECEF.
      if(typeof(ECEF) != obj.GetType())
      {
        return false;
      } 
      // The exact type check above guarantees this cast succeeds, so e is never null.
      ECEF e = obj as ECEF;
      return IsTheSameAs(this, e);
    }public override Int32 GetHashCode()
    {
      return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
    }
    /// <summary>
    /// Two null references compare equal and a single null compares unequal. Either way
    /// Number.Compare is never reached, so == and != accept null operands without throwing.
    /// </summary>
    public static Boolean IsTheSameAs(ECEF e1, ECEF e2)
    {
      if(Object.ReferenceEquals(e1, e2))  { return true; }
      if(Object.ReferenceEquals(e1,null) || Object.ReferenceEquals(e2,null)) { return false; }
      // The comparison stops at the first axis outside tolerance. Y and Z are not checked if X
      // already differs.
      if(Number.Compare(e1.X, e2.X, 0.0001) != 0) { return false; }
      if(Number.Compare(e1.Y, e2.Y, 0.0001) != 0) { return false; }
      if(Number.Compare(e1.Z, e2.Z, 0.0001) != 0) { return false; }
      return true;
    }public void Reset()
    {
      Set(0.0,0.0,0.0);
    }
    public void Set(Double x, Double y, Double z)
    {
      X = x; Y = y; Z = z;
    }
    /// <summary>
    /// Offset between two ECEF positions. It is mutable, and Times, Add and Normalise change it in
    /// place.
    /// </summary>
    public class Delta
    {
      public Double dX;
      public Double dY;
      public Double dZ;

      public Delta()
      {
        Set(0.0, 0.0, 0.0);
      }
      public Delta(Double _dX, Double _dY, Double _dZ)
      {
        Set(_dX, _dY, _dZ);
      }
      public Delta(Delta d)
      {
        Set(d.dX, d.dY, d.dZ);
      }
      public Delta Clone()
      {
        return new Delta(dX, dY, dZ);
      }
      /// <summary>
      /// Reverses the direction: (1, -2, 3) becomes (-1, 2, -3).
      /// </summary>
      public static Delta operator -(Delta d) { return new Delta(-d.dX, -d.dY, -d.dZ); }
      public static Delta operator +(Delta one, Delta two) { return new Delta(one.dX+two.dX, one.dY+two.dY, one.dZ+two.dZ); }
      public static Delta operator -(Delta one, Delta two) { return new Delta(one.dX-two.dX, one.dY-two.dY, one.dZ-two.dZ); }
      public static Delta operator *(Delta d, Double factor) { return new Delta(factor*d.dX, factor*d.dY, factor*d.dZ); }
      /// <summary>
      /// A factor of zero follows IEEE division, so the components become infinity or NaN rather
      /// than throwing.
      /// </summary>
      public static Delta operator /(Delta d, Double factor) { return new Delta(d.dX/factor, d.dY/factor, d.dZ/factor); }
      /// <summary>
      /// Multiplication commutes: 2*d equals d*2.
      /// </summary>
      public static Delta operator *(Double factor, Delta delta) { return new Delta(delta*factor); }
      public void Reset() { Set(0.0, 0.0, 0.0); }
      public void Set(Double _dX, Double _dY, Double _dZ)
      {
        dX = _dX; dY = _dY; dZ = _dZ;
      }
      /// <summary>
      /// Example: (1, 2, 3) dotted with (4, 5, 6) gives 4 + 10 + 18 = 32.
      /// </summary>
      public Double Dot(Delta delta) { return dX*delta.dX + dY*delta.dY + dZ*delta.dZ; }
      /// <summary>
      /// Times and Add change this instance, while the * and + operators return new Deltas. Any
      /// other reference to the same Delta sees the change.
      /// </summary>
      public void Times(Double factor) { dX *= factor; dY *= factor; dZ *= factor; }
      public void Add(Delta delta) { dX += delta.dX; dY += delta.dY; dZ += delta.dZ; }
      /// <summary>
      /// Example: (3, 4, 0) has magnitude 5.
      /// </summary>
      public Double Magnitude() { return Number.Root(dX*dX + dY*dY + dZ*dZ); }
      
      public Boolean Normalise()     // turn delta into a 3D unit vector
      {
        // Uses the out overload and discards the magnitude.
        Double _; return Normalise(out _);
      }public Boolean Normalise(out Double magnitude)
      {
        // The magnitude is computed once before any division, so all three components are divided
        // by the same value. Example: (3, 4, 0) becomes (0.6, 0.8, 0) and magnitude is 5.
        magnitude = Magnitude();
        // Only an exact zero vector is rejected. It returns false and the components stay
        // unchanged.
        if(magnitude == 0) { return false; }
        dX /= magnitude;
        dY /= magnitude;
        dZ /= magnitude;
        return true;
      }
    }
  }
}
