/*
 * Holds a satellite's validity flag with its elevation and azimuth, and converts them to and from
 * a compact binary form. Encode sizes a buffer from BytesRequired and then calls WriteTo. Decode
 * wraps the bytes in a reader and calls ReadFrom. Both use ByteOrder.PC. The angles are written
 * only when the flag is set, so an entry takes either one byte or nine.
 */
using System;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
   public struct GalileoMeasSVInfo : IFlattenable, IRegularClass<GalileoMeasSVInfo>, ICloneable
   {
      public bool IsValid
      {
         get { return this.isValid; }
         set { this.isValid = value; }
      }

      public SAngle Elev
      {
         get { return this.elev; }
         set { this.elev = value; }
      }

      public SAngle Azi
      {
         get { return this.azi; }
         set { this.azi = value; }
      }

      public GalileoMeasSVInfo(bool _isValid, SAngle _elev, SAngle _azi)
      {
         this.isValid = _isValid;
         this.elev = _elev;
         this.azi = _azi;
      }

      /// <summary>
      /// Every field is assigned before Copy is called because a struct constructor must definitely
      /// assign all fields before it can call an instance method on this.
      /// </summary>
      public GalileoMeasSVInfo(GalileoMeasSVInfo info)
      {
         this.isValid = false;
         this.elev = SAngle.Zero;
         this.azi = SAngle.Zero;
         this.Copy(info);
      }

      public void Copy(GalileoMeasSVInfo info)
      {
         this.isValid = info.isValid;
         this.elev = info.elev;
         this.azi = info.azi;
      }

      public GalileoMeasSVInfo Clone()
      {
         return new GalileoMeasSVInfo(this);
      }

      // ICloneable
      object ICloneable.Clone()
      {
         return this.Clone();
      }

      public void SetToDefault()
      {
         this.Reset();
      }

      // IRegularClass implementation
      public GalileoMeasSVInfo CreateDefault()
      {
         return new GalileoMeasSVInfo();
      }

      // IFlattenable implementation
      public int BytesRequired
      {
         // One byte for the flag plus two 4-byte floats when valid: 9 for a valid entry, 1
         // otherwise.
         get { return 1 + (this.isValid ? 8 : 0 ); }
      }

      public bool Decode(Bytes bytes)
      {
         Stream stream = new BytesReader(bytes);
         OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);
         return this.ReadFrom(reader);
      }

      public Bytes Encode()
      {
         Bytes bytes = new Bytes();
         bytes.Capacity = this.BytesRequired;
         Stream stream = new BytesWriter(bytes);
         OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);
         this.WriteTo(writer);
         return bytes;
      }

      public void WriteTo(BinaryWriter writer)
      {
         writer.Write(this.isValid);
         if (this.isValid)
         {
            // Angles are narrowed to single-precision radians, so a round trip through Encode and
            // Decode can lose precision.
            writer.Write((float) this.elev.AsRadian.Value);
            writer.Write((float) this.azi.AsRadian.Value);
         }
      }

      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            // Fields are read into a temporary so that a read that throws part way, for example on
            // a truncated buffer, leaves this instance unchanged and returns false.
            GalileoMeasSVInfo cache = new GalileoMeasSVInfo();
            cache.isValid = reader.ReadBoolean();
            // When the flag is false no angles follow, and the temporary keeps its default angles.
            if (cache.isValid)
            {
               cache.elev = (SAngle) new Radian(reader.ReadSingle());
               cache.azi = (SAngle)new Radian(reader.ReadSingle());
            }

            this.Copy(cache);
            return true;
         }
         catch (Exception)
         { }

         return false;
      }
      
      public void Reset()
      {
         this.isValid = false;
         this.elev = SAngle.Zero;
         this.azi = SAngle.Zero;
      }

      public void Set(SAngle _elev, SAngle _azi)
      {
         this.isValid = true;
         this.elev = _elev;
         this.azi = _azi;
      }

      bool isValid;
      SAngle elev;
      SAngle azi;
   }
}
