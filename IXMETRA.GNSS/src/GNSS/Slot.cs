/*
 * Holds a satellite slot as one byte, where 1 to 24 are real slots and 0 is the null slot. Every
 * path that takes an int goes through Set, which turns any out-of-range value into null rather
 * than throwing. Equality and ordering rest on Compare, so null sorts below slot 1. The value is
 * written and read as a single byte through either Bytes or binary streams. The static constructor
 * fills the shared All list once, before first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// Slot number limited to 1..24; 0 is the null slot.
   /// </summary>
   public struct Slot : IEquatable<Slot>, IComparable<Slot>, IFlattenable, IRegularClass<Slot>, ICloneable
   {
      public Slot(int _slot)
      {
         // Must assign the field before calling Set, as struct constructors require.
         this.slot = 0;
         this.Set(_slot);
      }

      /// <summary>
      /// All six operators delegate to Compare, so for example Slot 3 &lt; Slot 7 holds, and Null
      /// &lt; Slot 1.
      /// </summary>
      public static bool operator == (Slot slot1, Slot slot2)
      {
         return slot1.Compare(slot2) == 0;
      }

      public static bool operator != (Slot slot1, Slot slot2)
      {
         return slot1.Compare(slot2) != 0;
      }

      public static bool operator <= (Slot slot1, Slot slot2)
      {
         return slot1.Compare(slot2) <= 0;
      }

      public static bool operator < (Slot slot1, Slot slot2)
      {
         return slot1.Compare(slot2) < 0;
      }

      public static bool operator >= (Slot slot1, Slot slot2)
      {
         return slot1.Compare(slot2) >= 0;
      }

      public static bool operator > (Slot slot1, Slot slot2)
      {
         return slot1.Compare(slot2) > 0;
      }

      public override bool Equals(object obj)
      {
         // Only a boxed Slot passes this check; null or any other type is unequal.
         if (obj == null || typeof(Slot) != obj.GetType())
            return false;

         Slot toCompare = (Slot) obj;
         return this.slot == toCompare.slot;
      }

      public override int GetHashCode()
      {
         return this.slot.GetHashCode();
      }

      public int Compare(Slot toCompare)
      {
         // Byte difference, which cannot overflow; the sign is what matters.
         return slot - toCompare.slot;
      }

      public void Reset()
      {
         slot = 0;
      }

      public void Set(int _slot)
      {
         // Out-of-range input becomes the null slot instead of throwing, so Next past 24 or Prev
         // below 1 gives null.
         if (_slot < Min || _slot > Max)
        {
           slot = 0;
           return;
        }

         // The cast cannot lose data, because the value was just checked to lie in 1..24.
         slot = (byte) _slot;
      }

      public bool IsNull()
      {
         return slot == 0;
      }

      public bool IsValid()
      {
         return slot != 0;
      }

      public void Prev()
      {
         // From slot 1 or from null, slot - 1 is 0 or -1, so the result is null.
         this.Set(slot - 1);
      }

      public void Next()
      {
         // From null, 0 + 1 gives slot 1; from slot 24, 25 is out of range and gives null.
         this.Set(slot + 1);
      }

      public string Print()
      {
         int which = (int) slot;
         // Zero-padded to two digits, so slot 5 prints "05" and null prints "00".
         return String.Format("{0:00}", which);
      }

      public int BytesRequired
      {
         get { return 1; }
      }

      public int Value
      {
         get { return (int) this.slot; }
      }

      /// <summary>
      /// Only the first byte is read; an out-of-range byte decodes to null but still returns true.
      /// </summary>
      public bool Decode(Bytes bytes)
      {
         // An empty buffer is the only case that returns false.
         if (bytes.Length < 1)
            return false;

         int which = (int) bytes[0];
         this.Set(which);
         return true;
      }

      public Bytes Encode()
      {
         Bytes bytes = new Bytes();
         // The raw byte is written, so null encodes as 0 and decodes back to null.
         bytes.Add(this.slot);
         return bytes;
      }

      public bool ReadFrom(BinaryReader reader)
      {
         try
         {
            // ReadByte throws at the end of the stream, and the catch turns that into false; the
            // slot is then left unchanged because Set is never reached.
            byte cache = reader.ReadByte();
            this.Set((int) cache);
            return true;
         }
         catch (Exception)
         { }

         return false;
      }

      public void WriteTo(BinaryWriter writer)
      {
         writer.Write(this.slot);
      }

      // min and max values
      public const int Min = 1;
      public const int Max = 24;

      // definition of a null slot
      public static Slot Null;

      // all space vehicles
      public static IEnumerable<Slot> All
      {
         get { return Slot.all; }
      }

      public override string ToString()
      {
         return String.Format("{0:00}", (int)slot);
      }

      public bool Equals(Slot other)
      {
          return this.Compare(other) == 0;
      }

      int IComparable<Slot>.CompareTo(Slot other)
      {
          return this.Compare(other);
      }

      public Slot CreateDefault()
      {
          // The default struct value has slot 0, so this is the null slot without going through
          // Set.
          return new Slot();
      }

      public Slot Clone()
      {
         // The byte goes back through Set, which accepts it because a stored value is always 0 or
         // in 1..24.
         return new Slot(this.slot);
      }

      public void SetToDefault()
      {
         this.slot = 0;
      }

      public void Copy(Slot t)
      {
         this.slot = t.slot;
      }

      object ICloneable.Clone()
      {
         return this.Clone();
      }

      bool IEquatable<Slot>.Equals(Slot other)
      {
         return this.Equals(other);
      }

      private byte slot;
      private static List<Slot> all;

      static Slot()
      {
         // All lists slots 1..24 in order and leaves out Null.
         Null = new Slot();

         all = new List<Slot>();
         for (int n = Min; n <= Max; ++n)
         {
            // Each value is built through the validating constructor, so the list holds slots 01
            // to 24 in ascending order.
            all.Add(new Slot(n));
         }
      }
   }
}
