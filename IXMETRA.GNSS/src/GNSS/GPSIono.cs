/*
 * Holds eight ionospheric coefficients with a reference time, serializes them, and turns them into
 * a slant delay for one receiver position and satellite direction. Values enter through the
 * setters, Copy, SetToDefault or ReadFrom. Encode and Decode wrap WriteTo and ReadFrom around a
 * Bytes buffer in ByteOrder.PC, so the field order of those two methods must stay matched.
 * CalculateDelay reads the coefficients and the static PhiLimit but not toi, and it changes no
 * state. The == operator compares all nine fields, while Equals and GetHashCode keep base object
 * identity.
 */
using System;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
   /// <summary>
   /// Eight-coefficient ionospheric delay model with its reference time; valid only when that time
   /// is later than zero.
   /// </summary>
   public class GPSIono : IGPSIono, IRegularClass<IGPSIono>, ICloneable, IFlattenable
   {
      /// <summary>
      /// Starts from the fixed coefficient set in SetToDefault rather than from zeros.
      /// </summary>
      public GPSIono()
      {
         this.SetToDefault();
      }

      public GPSIono(IGPSIono iono)
      {
         this.Copy(iono);
      }

      public bool IsValid()
      {
         return this.toi > GPSTime.Zero;
      }

      public void SetToDefault()
      {
         this.toi = new GPSTime(1433, 560502.0);
         this.alpha0 = 4.6566128730773926e-009;
         this.alpha1 = 1.4901161193847656e-008;
         this.alpha2 = -5.9604644775390625e-008;
         this.alpha3 = -1.1920928955078125e-007;
         this.beta0 = 81920.0;
         this.beta1 = 81920.0;
         this.beta2 = -65536.0;
         this.beta3 = -524288.0;
      }

      /// <summary>
      /// The time is copied into the existing toi through its own Copy, and then the eight doubles
      /// are assigned. A null iono throws at iono.ToI, before any field changes.
      /// </summary>
      public void Copy(IGPSIono iono)
      {
         this.toi.Copy(iono.ToI);
         this.alpha0 = iono.Alpha0;
         this.alpha1 = iono.Alpha1;
         this.alpha2 = iono.Alpha2;
         this.alpha3 = iono.Alpha3;
         this.beta0 = iono.Beta0;
         this.beta1 = iono.Beta1;
         this.beta2 = iono.Beta2;
         this.beta3 = iono.Beta3;
      }

      // IRegularClass implementation
      public IGPSIono CreateDefault()
      {
         return new GPSIono();
      }

      // ICloneable overload
      public IGPSIono Clone()
      {
         return new GPSIono(this);
      }
      
      object ICloneable.Clone()
      {
         return this.Clone();
      }

      // compare operators
      static public bool operator == (GPSIono one, GPSIono two)
      {
         // Handles null with ReferenceEquals before any field access.
         if (Object.ReferenceEquals(one, two))
            return true;

         if (Object.ReferenceEquals(one, null) || Object.ReferenceEquals(two, null))
            return false;

         if (one == (GPSIono)null && two == (GPSIono)null)
            return true;

         if (one == (GPSIono)null || two == (GPSIono)null)
            return false;

         // Every comparison is exact, with no tolerance, so coefficients that went through
         // different arithmetic can compare unequal.
         if (one.toi != two.toi)
            return false;

         if (one.alpha0 != two.alpha0)
            return false;

         if (one.alpha1 != two.alpha1)
            return false;

         if (one.alpha2 != two.alpha2)
            return false;

         if (one.alpha3 != two.alpha3)
            return false;

         if (one.beta0 != two.beta0)
            return false;

         if (one.beta1 != two.beta1)
            return false;

         if (one.beta2 != two.beta2)
            return false;

         if (one.beta3 != two.beta3)
            return false;

         return true;
      }

      static public bool operator != (GPSIono one, GPSIono two)
      {
         return (one == two) == false;
      }

      /// <summary>
      /// Left as base object identity, so Equals can return false for two instances that == reports
      /// equal. Hash-based collections therefore see instances by reference.
      /// </summary>
      public override bool Equals(object obj)
      {
         return base.Equals(obj);
      }

      public override int GetHashCode()
      {
         return base.GetHashCode();
      }

      // IFlattenable implementation
      public int BytesRequired
      {
         // The time's own size plus eight doubles of 8 bytes.
         get { return this.toi.BytesRequired + 64; }
      }

      public bool Decode(Bytes bytes)
      {
         Stream stream = new BytesReader(bytes);
         // Uses the same ByteOrder.PC as Encode, so bytes from Encode decode back into the same
         // values.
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

      /// <summary>
      /// Writes toi first, then alpha0 to alpha3 and beta0 to beta3. ReadFrom reads in exactly this
      /// order, so any change must be made in both methods.
      /// </summary>
      public void WriteTo(BinaryWriter writer)
      {
         this.toi.WriteTo(writer);
         writer.Write(this.alpha0);
         writer.Write(this.alpha1);
         writer.Write(this.alpha2);
         writer.Write(this.alpha3);
         writer.Write(this.beta0);
         writer.Write(this.beta1);
         writer.Write(this.beta2);
         writer.Write(this.beta3);
      }

      public bool ReadFrom(BinaryReader reader)
      {
         // Any exception from the reader, such as running out of data partway through, is
         // swallowed and reported as false. Bytes already consumed from the reader stay consumed.
         try
         {
            // Parsed into a scratch copy so a failed read leaves this object unchanged.
            GPSIono cache = new GPSIono();

            if (!cache.toi.ReadFrom(reader))
               return false;

            cache.alpha0 = reader.ReadDouble();
            cache.alpha1 = reader.ReadDouble();
            cache.alpha2 = reader.ReadDouble();
            cache.alpha3 = reader.ReadDouble();
            cache.beta0 = reader.ReadDouble();
            cache.beta1 = reader.ReadDouble();
            cache.beta2 = reader.ReadDouble();
            cache.beta3 = reader.ReadDouble();

            // Reached only after all nine values have been read, so this object is updated in one
            // step.
            this.Copy(cache);
            return true;
         }
         catch (Exception)
         { }

         return false;
      }

      // independent methods
      public double CalculateDelay(GPSTime when, IXMETRA.Coord.Latitude phi, IXMETRA.Coord.Longitude lambda, SAngle elevation, SAngle azimuth)
      {
         // Angles are worked in semicircles, as the coefficient polynomials expect.
         SAngle psi      = SAngle.FromSemiCircles(0.0137 / (elevation.AsSemiCircle + 0.11) - 0.022);
         // Example: at elevation 0.5 semicircles, psi is 0.0137 / 0.61 - 0.022, about 0.00046
         // semicircles. At elevation 0 it is 0.0137 / 0.11 - 0.022, about 0.1025.
         SAngle phi1     = (SAngle) phi.AsRadian + psi * azimuth.Cos;
         // Clamps the pierce-point latitude to ±0.416 semicircles.
         if (phi1 > PhiLimit)
            phi1 = PhiLimit;
         else if (phi1 < -PhiLimit)
            phi1 = -PhiLimit;

         // Dividing by phi1.Cos is why phi1 is clamped first: the clamp keeps the cosine away from
         // zero.
         SAngle lambdai  = (SAngle) lambda.AsRadian + psi * azimuth.Sin / phi1.Cos;
         SAngle phim     = phi1 + SAngle.FromSemiCircles(0.064) * (lambdai - SAngle.FromSemiCircles(1.617)).Cos;

         // Only the time of day of when is used, and its week plays no part.
         double tsec     = when.TimeOfDay.Seconds;

         // Local time at the pierce point, wrapped into 0..86400 s.
         double t        = 43200.0 * lambdai.AsSemiCircle + tsec;

         // One correction step is enough while lambdai stays within ±1 semicircle, because 43200
         // times that is at most 43200 s.
         if (t >= GPSTime.SecsInDay)
            t -= GPSTime.SecsInDay;
         else if (t < 0.0)
            t += GPSTime.SecsInDay;

         double psi_e    = 0.53 - elevation.AsSemiCircle;
         // F is 1 when psi_e is 0. At elevation 0, psi_e is 0.53 and F = 1 + 16 * 0.148877, about
         // 3.38, so low satellites get over three times the vertical delay.
         double F        = 1.0 + 16.0 * psi_e * psi_e * psi_e;
         double phi_m    = phim.AsSemiCircle;

         // Both polynomials are cubic in phi_m, evaluated by Horner's rule. The beta polynomial
         // gives the period Ti, and the alpha polynomial gives the amplitude AMP in seconds.
         double Ti       = beta0 + (beta1 + (beta2 + beta3 * phi_m) * phi_m) * phi_m;
         // Period floor of 72000 s and amplitude floor of 0.
         if (Ti < 72000)
            Ti = 72000;

         double AMP      = alpha0 + (alpha1 + (alpha2 + alpha3 * phi_m) * phi_m) * phi_m;
         if (AMP < 0)
            AMP = 0;

         // x is zero at t = 50400 s, where the delay peaks. With Ti = 72000, the window |x| < 1.57
         // spans about 17990 s on either side of that time.
         double x        = SAngle.TwoPi.AsRadian.Value * (t - 50400.0) / Ti;
         // Outside the cosine window only the 5 ns night-time constant is used, scaled by the
         // obliquity F.
         if (Math.Abs(x) >= 1.57)
            return F * 2.99792458e8 * 5.0e-09;

         // The bracket holds the first three terms of the cosine series of x. For example, x = 1
         // gives 1 - 0.5 + 0.0417 = 0.5417, against cos 1 = 0.5403.
         double x2       = x * x;
         // The delay comes out in metres, as seconds multiplied by the speed of light.
         return F * 2.99792458e8 * (5.0e-9 + AMP * (1.0 - x2 / 2.0 + x2 * x2 / 24.0));
      }

      public GPSTime ToI
      {
         get { return this.toi; }
         set { this.toi = value; }
      }

      public double Alpha0
      {
         get { return alpha0; }
         set { alpha0 = value; }
      }

      public double Alpha1
      {
         get { return alpha1; }
         set { alpha1 = value; }
      }

      public double Alpha2
      {
         get { return alpha2; }
         set { alpha2 = value; }
      }

      public double Alpha3
      {
         get { return alpha3; }
         set { alpha3 = value; }
      }

      public double Beta0
      {
         get { return beta0; }
         set { beta0 = value; }
      }

      public double Beta1
      {
         get { return beta1; }
         set { beta1 = value; }
      }

      public double Beta2
      {
         get { return beta2; }
         set { beta2 = value; }
      }

      public double Beta3
      {
         get { return beta3; }
         set { beta3 = value; }
      }

      private GPSTime toi;
      private double alpha0;
      private double alpha1;
      private double alpha2;
      private double alpha3;
      private double beta0;
      private double beta1;
      private double beta2;
      private double beta3;

      /// <summary>
      /// Public and static, so one value is shared by every instance and every CalculateDelay call.
      /// </summary>
      public static SAngle PhiLimit = SAngle.FromSemiCircles(0.416);
   }
}
