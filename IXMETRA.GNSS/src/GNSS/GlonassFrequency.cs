/*
 * Describes a frequency band whose carrier shifts by a fixed step per channel, and derives channel
 * frequencies and wavelengths from it. Each GlonassFrequency holds its own copy of one of the
 * shared static Description objects. Equality, hashing and ordering rest only on the integer
 * ident. The constants relate the centre frequencies of the two bands.
 */
using System;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// Frequency band with a per-channel offset: f = hertz + channel * delta.
   /// </summary>
   public class GlonassFrequency
   {
      // static members
      public static GlonassFrequency CA = new GlonassFrequency(Description.CA);
      /// <summary>
      /// CA and L1 share frequency values but carry idents 1 and 2, so their descriptions compare
      /// unequal and Compare puts CA before L1.
      /// </summary>
      public static GlonassFrequency L1 = new GlonassFrequency(Description.L1);
      public static GlonassFrequency L2 = new GlonassFrequency(Description.L2);

      // definition
      public class Description
      {
         /// <summary>
         /// The constructor computes wavelength from this value. A later change therefore reaches
         /// GetChannelWavelength but not wavelength fields that are already stored.
         /// </summary>
         public static double LightSpeed = 2.99792458e8;

         public int      ident;
         public double   hertz;
         public double   delta;
         public double   wavelength;
         public string   name;

         public Description(int _ident, string _name, double _hertz, double _delta)
         {
            this.ident      = _ident;
            this.name       = _name;
            this.hertz      = _hertz;
            this.delta      = _delta;
            // Wavelength of the centre frequency, meaning channel 0.
            this.wavelength = LightSpeed / this.hertz;
         }

         // copy constructor
         public Description(Description desc)
         {
            this.ident = desc.ident;
            this.name = desc.name;
            this.hertz = desc.hertz;
            this.delta = desc.delta;
            this.wavelength = desc.wavelength;
         }

         // more operators
         public static bool operator == (Description desc1, Description desc2)
         {
            // Compares ident only, and a null operand throws.
            return desc1.ident == desc2.ident;
         }

         public static bool operator != (Description desc1, Description desc2)
         {
            return desc1.ident != desc2.ident;
         }

         /// <summary>
         /// Agrees with GetHashCode, which returns the ident, so descriptions work as hash keys by
         /// ident.
         /// </summary>
         public override bool Equals(object obj)
         {
            Description desc = obj as Description;
            if (Object.ReferenceEquals(desc, null))
               return false;

            return desc.ident == this.ident;
         }

         public override int GetHashCode()
         {
            return this.ident;
         }

         // special methods
         public double GetChannelFrequency(int channel)
         {
            // For example L1 channel 1 gives 1.602e9 + 562500 = 1.6025625e9 Hz.
            return this.hertz + channel * this.delta;
         }

         /// <summary>
         /// Example: L1 channel 0 gives 2.99792458e8 / 1.602e9, about 0.18714 m. The channel is not
         /// range-checked.
         /// </summary>
         public double GetChannelWavelength(int channel)
         {
            return LightSpeed / this.GetChannelFrequency(channel);
         }

         // get some objects
         public static Description CA = new Description(1, "CA", 1.602e9, 562500.0);
         public static Description L1 = new Description(2, "L1", 1.602e9, 562500.0);
         public static Description L2 = new Description(3, "L2", 1.246e9, 437500.0);
      }

      public GlonassFrequency()
      {
         // Copies the shared description, so changes to an instance never reach the statics.
         this.desc = new Description(Description.L1);
      }

      /// <summary>
      /// A null _desc throws inside the copy constructor when it reads desc.ident.
      /// </summary>
      public GlonassFrequency(Description _desc)
      {
         this.desc = new Description(_desc);
      }

      /// <summary>
      /// Returns a negative, zero or positive value by ident. For example, CA against L2 gives 1 -
      /// 3 = -2.
      /// </summary>
      public int Compare(GlonassFrequency freqy)
      {
         return this.Ident - freqy.Ident;
      }

      public double GetChannelFrequency(int channel)
      {
         return this.desc.GetChannelFrequency(channel);
      }

      public double GetChannelWavelength(int channel)
      {
         return this.desc.GetChannelWavelength(channel);
      }

      public int Ident
      {
         get { return this.desc.ident; }
      }

      public string Name
      {
         get { return this.desc.name; }
      }

      /// <summary>
      /// Returns the centre frequency only, which is the value for channel 0.
      /// </summary>
      public double Freq
      {
         get { return this.desc.hertz; }
      }

      public double WaveLength
      {
         get { return this.desc.wavelength; }
      }

      public bool IsNull
      {
         get { return Object.ReferenceEquals(this.desc, null); }
      }

      public bool IsValid
      {
         get { return Object.ReferenceEquals(this.desc, null) == false; }
      }

      public override string ToString()
      {
         return this.desc.name;
      }

      // private implementation
      private Description desc;

      // some constants

      // (1602/1246)^2 = 81/49
      public const double Gamma = 81.0 / 49.0;

      /// <summary>
      /// Equals 1 / (1 - Gamma): 1 - 81/49 = -32/49, whose reciprocal is -49/32.
      /// </summary>
      public const double GammaDivisor = -49.0 / 32.0;
   }
}
