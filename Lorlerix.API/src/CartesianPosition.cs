/*
 * Holds a point as three double coordinates and converts it to and from a fixed 24-byte binary
 * form. Encode and Decode wrap the bytes in an IXMETRA stream with PC byte order and hand off to
 * WriteTo and ReadFrom, which move X, Y and Z in that order, so both sides must keep the same
 * sequence. Reset puts double.MaxValue into every coordinate; the default constructor,
 * SetToDefault and a failed read all end in that state.
 */
using System;
using System.IO;	
using IXMETRA;
using IXMETRA.IO;

namespace Lorlerix.API
{
    /*==============================================================================*\
    |   CartesianPosition
    |	
    |   Contains information for Cartesian Coordinates (XYZ).
    |	        
    |==============================================================================*/
    public class CartesianPosition : IRegularClass<CartesianPosition>, ICloneable, IFlattenable
    {
        //Units are in meters.
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public CartesianPosition()
        {
            Reset();
        }
        public CartesianPosition(CartesianPosition info)
        {
            CopyI(info);
        }

        public void Reset()
        {
            this.X = double.MaxValue;
            this.Y = double.MaxValue;
            this.Z = double.MaxValue;
        }

        public CartesianPosition CreateDefault()
        {
            return new CartesianPosition();
        }

        public CartesianPosition Clone()
        {
            return new CartesianPosition(this);
        }

        Object ICloneable.Clone()
        {
            return this.Clone();
        }

        public void SetToDefault()
        {
            this.Reset();
        }

        public void Copy(CartesianPosition info)
        {
            // Copy dereferences its argument directly; CopyI is the variant that skips a null
            // source and leaves the current coordinates as they are.
            this.X = info.X;
            this.Y = info.Y;
            this.Z = info.Z;
        }

        public void CopyI(CartesianPosition info)
        {
            if (info != null)
            {
                this.Copy(info);
            }
        }

        #region IFlattenable methods

        public int BytesRequired  
        {
            get 
            {
                // Three doubles of 8 bytes each give 24 bytes; Encode uses this to preset the
                // buffer capacity.
                return 3 * sizeof(double);
            }
        }

        public bool Decode(Bytes bytes)
        {
            Stream source = new BytesReader(bytes);
            OrderedBinaryReader reader = new OrderedBinaryReader(source, ByteOrder.PC);
            return ReadFrom(reader);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            Stream dest = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(dest, ByteOrder.PC);
            WriteTo(writer);
            return bytes;
        }

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Resetting before the reads and again on failure means a stream that ends part
                // way, say after X, never leaves a half-decoded point: the coordinates fall back
                // to double.MaxValue and the call returns false instead of throwing.
                Reset();

                this.X = reader.ReadDouble();
                this.Y = reader.ReadDouble();
                this.Z = reader.ReadDouble();
            }
            catch(Exception)
            {
                Reset();
                return false;
            }
            return true;
        }

        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(this.X);
            writer.Write(this.Y);
            writer.Write(this.Z);
        }

        #endregion  // IFlattenable methods

    } // End of class CartesianPosition
} // End of namespace Lorlerix.API
