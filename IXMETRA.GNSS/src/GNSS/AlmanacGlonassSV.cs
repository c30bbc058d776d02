/*
 * Holds one GLONASS satellite's almanac elements and turns them into an Earth-fixed position at a
 * requested time. CalculatePosn converts GPS time to GloTime and hands off to GermanCalc.
 * GermanCalc advances node longitude and perigee with secular rates, finds the mean anomaly from
 * the reference epoch, solves it with EccentricAnomaly and rotates the perifocal position into
 * ECEF metres. Copy and Reset cover the same fields that WriteTo and ReadFrom flatten, and the
 * last two must keep one field order. The nested Orbit and Delta classes hold an element set and a
 * perturbation correction that can be added to it.
 */
using System;
using System.IO;
using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// One satellite's almanac record, flattenable through Encode, Decode, WriteTo and ReadFrom,
    /// and cloneable through the two Clone methods.
    /// </summary>
    public class AlmanacGlonassSV : IAlmanacGlonassSV, IFlattenable
    {
        /// <summary>
        /// Gravity and Radius work in kilometres: a semi-major axis derived from Gravity comes out
        /// in km, and GermanCalc and Orbit.Calculate multiply by 1000 to get metres.
        /// </summary>
        public const double Gravity = 398600.44;
        public const double Radius = 6378.136;
        public const double C20 = -0.00108263;

#region public constructors

        /// <summary>
        /// slot is allocated before Reset because Reset calls slot.Reset on it.
        /// </summary>
        public AlmanacGlonassSV()
        {
            slot = new Slot();
            Reset();
        }

        /// <summary>
        /// create from known slot
        /// </summary>
        public AlmanacGlonassSV(Slot _slot)
        {
            // The given slot's value is copied into this record's own Slot rather than stored, so
            // later changes to _slot do not reach this record.
            slot = new Slot();
            Reset();
            slot.Copy(_slot);
        }

        /// <summary>
        /// copy constructor
        /// </summary>
        public AlmanacGlonassSV(IAlmanacGlonassSV sv)
        {
            // Copy assigns every field from sv, so no Reset is done first; slot must exist
            // beforehand because Copy copies into it in place.
            slot = new Slot();
            Copy(sv);
        }
#endregion

#region public creator
        /// <summary>
        /// static factory method to create a GLA Record
        /// </summary>
        static public IAlmanacGlonassSV Create()
        {
            // Matches the factory AlmanacGlonassSVSet passes to its RegularList for creating empty
            // records.
            return new AlmanacGlonassSV();
        }
#endregion

#region public methods

        /// <summary>
        /// Returns every element to zero; slot is reset in place, so anyone holding it from GetSlot
        /// or the Slot property sees the reset too.
        /// </summary>
        public void Reset()
        {
            slot.Reset();
            channel = 0;
            toi = GPSTime.Zero;
            health = 0;
            dna = 0;
            lambda = SAngle.Zero;
            tLambda = 0;
            eccent = 0;
            perigee = SAngle.Zero;
            deltaI = SAngle.Zero;
            deltaDrac = 0;
            deltaDracDot = 0;
            tauN = 0.0;
        }

        /// <summary>
        /// The time conversion happens once here, and GermanCalc writes the position into where
        /// through ECEF.Copy. clockOffset is set to 0.0 and the velocity object is local, so a
        /// caller receives the position and the success flag.
        /// </summary>
        public bool CalculatePosn(GPSTime gpsTime, ECEF where, out double clockOffset)
        {
            GloTime when = new GloTime(gpsTime);

            clockOffset = 0.0;
            ECEF.Delta vel = new ECEF.Delta();

            return GermanCalc(when, where, vel);
        }
    
        /// <summary>
        /// For callers that do not need the clock offset; result and position are those of the
        /// three-argument overload.
        /// </summary>
        public bool CalculatePosn(GPSTime when, ECEF where)
        {
            double clockOffset;
            return CalculatePosn(when, where, out clockOffset);
        }

        /// <summary>
        /// Returns the live Slot, not a copy.
        /// </summary>
        public Slot GetSlot()
        {
            return slot;
        }

        /// <summary>
        /// Iterates for the semi-major axis in km from the period n = 43200 + deltaDrac seconds and
        /// the inclination 63° + deltaI. The start value is Kepler's third law, a =
        /// (Gravity·(n/2π)²)^(1/3); with deltaDrac = 0 that is about 26,610 km. Each pass divides n
        /// by a correction that grows with (Radius/a)² and the inclination, eccentricity and
        /// perigee term, then recomputes a from the corrected period. The loop ends once two
        /// successive values differ by under 0.001 km.
        /// </summary>
        public double CalcA()
        {
            double n = 43200d + deltaDrac;
            SAngle di = SAngle.FromDegrees(63) + deltaI;
            SAngle C = perigee;
            SAngle B = -(perigee);
            double sincrossi = di.Sin;
            // Cosine is even, so Ccosw and Ccosnegw hold the same value.
            double Ccosw = C.Cos;
            double Ccosnegw = B.Cos;
            double oneminuseccentsqrd = 1 - (eccent * eccent);
            double xsqrd = (2.0 - (2.5 * sincrossi * sincrossi)) * Math.Pow(oneminuseccentsqrd, 1.5) / Math.Pow(1.0 + eccent * Ccosw, 2.0);
            double ysqrd = Math.Pow(1.0d + eccent * Ccosnegw, 3.0) / oneminuseccentsqrd;
            double term = xsqrd + ysqrd;
            // twobypi holds 2π itself; twobypi_n is the period divided by 2π.
            double twobypi = 2.0 * Math.PI;
            double twobypi_n = n / twobypi;
            double twobypi_n_sqrd = twobypi_n * twobypi_n;
            double g_term4 = Math.Pow(Gravity * twobypi_n_sqrd, (1.0 / 3.0));
            double aofnew;
            bool converged = false;
            do
            {
                // Inside the loop g_term4 is the current estimate of a; multiplied by 1 − e² it
                // gives the length used in the (Radius/·)² correction.
                double aoforigterm = g_term4 * (oneminuseccentsqrd);
                double unvarA = n / (1 + (-0.001623945 * Math.Pow(Radius / aoforigterm, 2.0) * term));
                double twobypi_unvarA = unvarA / twobypi;
                double twobypi_unvarA_sqrd = twobypi_unvarA * twobypi_unvarA;
                aofnew = Math.Pow(Gravity * twobypi_unvarA_sqrd, (1.0 / 3.0));
                // Tolerance in km; there is no pass limit.
                converged = Math.Abs(g_term4 - aofnew) < 0.001;
                g_term4 = aofnew;
            }
            while (converged == false);

            return aofnew;
        }

        /// <summary>
        /// Only the final TUT1 value is returned, in seconds of the day in the range 0 to 86400.
        /// term1 and term2 are computed but not used. The day difference counts from 1 Jan 2000 and
        /// is an integer; half a day is taken off so that time counts from J2000.0 (noon) to 0h.
        /// </summary>
        public double CalcSiderealTime(Date day)
        {
            Date decimalyear = new Date(1, Month.Jan, 2000);
            int datedifference = day.GetJulianDayNumber() - decimalyear.GetJulianDayNumber();
            double decimalyeardiff = datedifference / 36525.0;

            double term1 = 6.697374558 + (0.06570982441908 * datedifference) + 0.000026 * decimalyeardiff * decimalyeardiff;
            double term2 = 18.697374558 + (24.06570982441908 * datedifference);
            term1 = Number.Modulo(term1, 24);
            term2 = Number.Modulo(term2, 24);

            double time = (datedifference - 0.5) / 36525.0;
            // TUT1 is a polynomial in Julian centuries, in seconds, starting from 6h41m50.54841s.
            // For 1 Jan 2000, time = −0.5/36525 ≈ −1.369e-5, the linear term adds about −118.28 s,
            // and the result is about 23,992.27 s.
            double TUT1 = new TimeOfDay(6, 41, 50.54841).Seconds +
                8640184.812866 * time +
                0.093104 * time * time -
                0.0000062 * time * time * time;
            // Reducing in hours and multiplying back by 3600 wraps the value into one day of
            // seconds.
            TUT1 = Number.Modulo(TUT1 / 3600.0, 24);
            return TUT1 * 3600;
        }

        /// <summary>
        /// Same branch logic as Orbit.Calcw but on passed-in values, for components built as in
        /// Orbit (h = e·sin w, l = e·cos w). Zero eccentricity returns zero because the direction
        /// is undefined. li exactly equal to eccenti returns π/2, li equal to −eccenti returns
        /// −π/2, and any other input goes to the two-argument ArcTan.
        /// </summary>
        public SAngle Calcwi(double hi, double li, double eccenti)
        {
            if (eccenti == 0)
            {
                return SAngle.Zero;
            }
            else if (li == eccenti)
            {
                return SAngle.PiByTwo;
            }
            else if (li == -eccenti)
            {
                return -SAngle.PiByTwo;
            }
            else
            {
                return SAngle.ArcTan(hi, li);
            }

        }
    
        /// <summary>
        /// Propagates the almanac to when and writes the Earth-fixed position in metres into posn.
        /// Node longitude and argument of perigee move linearly in tk. The mean anomaly at the
        /// epoch comes from the perigee angle, Kepler's equation gives the eccentric anomaly at tk,
        /// and the perifocal position is rotated by perigee, node and inclination. Always returns
        /// true.
        /// </summary>
        public bool GermanCalc(GloTime when, ECEF posn, ECEF.Delta vely)
        {
            // Signed time from the reference epoch built from dna and tLambda; a when before that
            // epoch gives a negative tk, and every angle below runs backwards.
            double tk = when - new GloTime(dna, tLambda);
            SAngle Ikref = SAngle.FromDegrees(63) + deltaI;
            double T0 = 43200d + deltaDrac;
            double n0 = 2.0 * Math.PI / T0;
            // Plain Kepler axis from the mean motion, without CalcA's iteration; in km like
            // Gravity.
            double a0 = Math.Pow(Gravity / (n0 * n0), 1.0 / 3.0);
            double bigterm = Math.Pow(Radius / a0, 3.5);
            double g_term4 = 6.430041152263375E-08;
            double cosIk = Ikref.Cos;
            double sinIk = Ikref.Sin;
            // Secular rates scale with (Radius/a0)^3.5: Adrag moves the node in proportion to cos
            // i, and wpdot moves the perigee in proportion to 5cos²i − 1. Both are scaled by
            // SAngle.Pi to form angle rates that are multiplied by tk below.
            double Adragterm = -10.0 * bigterm * g_term4 * cosIk;
            SAngle Adrag = Adragterm * SAngle.Pi;
            double wpdotterm = 5.0 * bigterm * g_term4 * (5.0 * cosIk * cosIk - 1.0);
            SAngle wpdot = wpdotterm * SAngle.Pi;

            // Subtracting EarthRate·tk turns the node's drift into a longitude in the rotating
            // Earth frame, which is why the rotation below lands directly in ECEF.
            SAngle lambda_t = lambda + (Adrag - EarthRate) * tk;
            SAngle wp_t = perigee + wpdot * tk;

            // part2 treats wp_t as a true anomaly and converts it to an eccentric anomaly with
            // tan(E/2) = √((1−e)/(1+e))·tan(ν/2); Mk then follows from Kepler's equation M = E −
            // e·sin E.
            double part1 = Number.Root((1.0 - eccent) / (1.0 + eccent));
            SAngle part2 = 2.0 * SAngle.ArcTan((0.5 * wp_t).Tan * part1);
            Radian part3a = part2.AsRadian;
            double Mk = part3a.Value - eccent * part2.Sin;

            double Mk_n0 = Mk / n0;
            double tk_Mkn0 = Mk_n0;
            // The half-angle formula keeps part2 within (−π, π), so for wp_t past π Mk is
            // negative; adding one period T0 moves the time offset into the later half of the
            // period.
            if (wp_t > SAngle.Pi)
            {
                tk_Mkn0 += T0;
            }
            // Mean anomaly at tk counted from perigee: elapsed time minus the offset found above,
            // times n0. Despite its name it is an angle in radians.
            double tk_minus_tlambda = n0 * (tk - tk_Mkn0);

            // cosEk and sinEk feed both the position and the velocity terms below.
            SAngle Ek = EccentricAnomaly(SAngle.FromRadians(tk_minus_tlambda));
            double cosEk = Ek.Cos;
            double sinEk = Ek.Sin;
            // Holds √(1 − e²), not 1 − e².
            double oneminuseccentsqrd = Number.Root(1.0 - eccent * eccent);
            // a0·n0/(1 − e·cos E) is the common factor of both perifocal velocity components.
            double buoverra = a0 * n0 / ((1.0 - eccent * cosEk));

            // Perifocal coordinates scaled from km to metres.
            double x_pqw = 1000 * a0 * (cosEk - eccent);
            double y_pqw = 1000 * a0 * (oneminuseccentsqrd) * sinEk;
            double dxpqw = -1000 * buoverra * sinEk;
            double dypqw = 1000 * buoverra * oneminuseccentsqrd * cosEk;

            double omega_cos = wp_t.Cos;
            double omega_sin = wp_t.Sin;
            double OM_cos = lambda_t.Cos;
            double OM_sin = lambda_t.Sin;
            double Ik_cos = Ikref.Cos;
            double Ik_sin = Ikref.Sin;

            // do not use arrays
            ECEF.Delta t1 = new ECEF.Delta();
            ECEF.Delta t2 = new ECEF.Delta();
            // t1 and t2 are the perifocal P and Q unit vectors expressed in ECEF, built from
            // perigee (omega_*), node longitude (OM_*) and inclination (Ik_*).
            t1.dX = (omega_cos * OM_cos) - (omega_sin * OM_sin * Ik_cos);
            t1.dY = (omega_cos * OM_sin) + (omega_sin * OM_cos * Ik_cos);
            t1.dZ = (omega_sin * Ik_sin);

            t2.dX = 0 - (omega_sin * OM_cos) - (omega_cos * OM_sin * Ik_cos);
            t2.dY = 0 - (omega_sin * OM_sin) + (omega_cos * OM_cos * Ik_cos);
            t2.dZ = omega_cos * Ik_sin;

            // Origin point; adding Delta multiples to it turns the combined offsets into an ECEF
            // position.
            ECEF t3 = new ECEF(0, 0, 0);

            ECEF t4 = t3 + x_pqw * t1 + y_pqw * t2;
            // posn is filled in place through Copy, which is how the caller's ECEF receives the
            // result.
            posn.Copy(t4);
            vely = dxpqw * t1 + dypqw * t2;
            // Subtracts Earth rotation ω × r = (−ωY, ωX, 0) from the inertial velocity, giving a
            // velocity relative to the rotating frame.
            vely.dX += (EarthRate.AsRadian.Value) * posn.Y;
            vely.dY -= (EarthRate.AsRadian.Value) * posn.X;

            return true;
        }

        /// <summary>
        /// Newton iteration on Kepler's equation E − e·sin E = Mk, starting from Ek = π. With e = 0
        /// and Mk = 1 rad, the first pass moves Ek from π to 1 with error 1 − π, and the second
        /// finds a zero residual and stops.
        /// </summary>
        public SAngle EccentricAnomaly(SAngle Mk)
        {
            double error = 100.0;
            SAngle Ek_prev;
            SAngle Ek = SAngle.FromRadians(3.1415926535898);
            // error is the residual measured before each pass's update, so the loop ends one pass
            // after it falls below 1e-15 rad, or after 10 passes.
            for (int i = 0; (Math.Abs(error) > 1E-15) && (i < 10); i++)
            {
                Ek_prev = Ek - SAngle.FromRadians(eccent * Ek.Sin);
                // Ek_prev is the mean anomaly implied by the current Ek, so (Mk − Ek_prev) is the
                // residual and 1 − e·cos Ek its derivative.
                Ek += (Mk - Ek_prev) / (1 - eccent * Ek.Cos);

                Radian r = (Mk - Ek_prev).AsRadian;
                error = r.Value;
            }
            // A negative result is moved up by one full turn so callers see a non-negative angle
            // for results above −2π.
            if (Ek.AsRadian.Value < 0)
            {
                Ek += SAngle.FromRadians(6.2831853071796);
            }
            return Ek;
        }
        
        /// <summary>
        /// Counts days from 1 January of the latest year divisible by 4 at or before when.Year. For
        /// any date in 2023 the offset is 3 and counting starts at 1 Jan 2020, so 1 Jan 2023 gives
        /// 1096 (366 + 365 + 365).
        /// </summary>
        public int CalcDayNumber(Date when)
        {
            int y = when.Year;
            const int yearsPerQuadSplit = 4;
            int offset = y % yearsPerQuadSplit;
            Date state = new Date(1, Month.Jan, y - offset);
            return when - state;  // day number within latest leap
        }

        #endregion

        /// <summary>
        /// Earth rotation rate in rad/s; GermanCalc multiplies it by tk for the node and uses its
        /// radian value in the velocity correction.
        /// </summary>
        public static SAngle EarthRate = SAngle.FromRadians(0.7292115E-04);

        #region data

        /// <summary>
        /// Owned Slot; Reset and Copy change it in place, while the Slot setter replaces the
        /// object.
        /// </summary>
        private Slot slot;

        private int channel;

        /// <summary>
        /// Written and read through its own WriteTo and ReadFrom, so its size is counted separately
        /// in BytesRequired.
        /// </summary>
        private GPSTime toi;

        private int health;

        /// <summary>
        /// dna and tLambda together form the reference GloTime that GermanCalc and
        /// AlmanacGlonassSVSet.UpdateGlonassSV measure from.
        /// </summary>
        private int dna;

        /// <summary>
        /// Node longitude at the reference epoch; GermanCalc advances it.
        /// </summary>
        private SAngle lambda;

        private double tLambda;

        private double eccent;

        /// <summary>
        /// Argument of perigee at the reference epoch; GermanCalc advances it by wpdot.
        /// </summary>
        private SAngle perigee;

        /// <summary>
        /// Offset added to the 63° base inclination.
        /// </summary>
        private SAngle deltaI;

        /// <summary>
        /// Offset in seconds added to the 43200 s period.
        /// </summary>
        private double deltaDrac;

        private double deltaDracDot;

        private double tauN;

        /// <summary>
        /// Takes every field from gloSV; slot and toi are copied into the existing objects and the
        /// others are assigned.
        /// </summary>
        public void Copy(IAlmanacGlonassSV gloSV)
        {
            slot.Copy(gloSV.Slot);
            channel = gloSV.Channel;
            toi.Copy(gloSV.ToI);
            health = gloSV.Health;
            dna = gloSV.DNA;
            lambda = gloSV.Lambda;
            tLambda = gloSV.TLambda;
            eccent = gloSV.Eccent;
            perigee = gloSV.Perigee;
            deltaI = gloSV.DeltaI;
            deltaDrac = gloSV.DeltaDrac;
            deltaDracDot = gloSV.DeltaDracDot;
            tauN = gloSV.TauN;
        }

        /// <summary>
        /// Deep copy through the copy constructor.
        /// </summary>
        public IAlmanacGlonassSV Clone()
        {
            return new AlmanacGlonassSV(this);
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            Reset();
        }

        public IAlmanacGlonassSV CreateDefault()
        {
            return new AlmanacGlonassSV();
        }

        /// <summary>
        /// Fixed part plus toi's own size; Encode uses it to preset the buffer capacity.
        /// </summary>
        public int BytesRequired
        {
            get
            {
                return 70 + toi.BytesRequired + 1;
            }
        }

        /// <summary>
        /// Reads with PC byte order, the same order Encode writes, then defers to ReadFrom.
        /// </summary>
        public bool Decode(Bytes bytes)
        {
            BytesReader reader = new BytesReader(bytes);
            OrderedBinaryReader r = new OrderedBinaryReader(reader, ByteOrder.PC);
            return ReadFrom(r);
        }

        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;
            BytesWriter writer = new BytesWriter(bytes);
            OrderedBinaryWriter w = new OrderedBinaryWriter(writer, ByteOrder.PC);
            WriteTo(w);
            return bytes;
        }

        /// <summary>
        /// Write this object to the specified writer
        /// </summary>
        public void WriteTo(BinaryWriter writer)
        {
            // This field order is the wire format and must match ReadFrom exactly. Integers go out
            // as 16-bit values, with the cast keeping only the low 16 bits, and angles go out as
            // radians in doubles.
            writer.Write((short)slot.Value);
            writer.Write((short)channel);
            toi.WriteTo(writer);
            writer.Write((short)health);
            writer.Write((short)dna);
            writer.Write((double)lambda.AsRadian.Value);
            writer.Write(tLambda);
            writer.Write(eccent);
            writer.Write((double)perigee.AsRadian.Value);
            writer.Write((double)deltaI.AsRadian.Value);
            writer.Write(deltaDrac);
            writer.Write(deltaDracDot);
            writer.Write(tauN);
        }


        /// <summary>
        /// Read new state of this object from the specified reader
        /// </summary>

        public bool ReadFrom(BinaryReader reader)
        {
            try
            {
                // Fields are read into a scratch record and copied across only after every read
                // succeeds, so a short or failing stream leaves this record unchanged and returns
                // false.
                AlmanacGlonassSV sv = new AlmanacGlonassSV();
                int iSlotID = reader.ReadInt16();
                sv.slot.Set(iSlotID);
                sv.channel = reader.ReadInt16();
                sv.toi.ReadFrom(reader);
                sv.health = reader.ReadInt16();
                sv.dna = reader.ReadInt16();
                double dou = reader.ReadDouble();
                sv.lambda = SAngle.FromRadians(dou);
                sv.tLambda = reader.ReadDouble();
                sv.eccent = reader.ReadDouble();
                dou = reader.ReadDouble();
                sv.perigee = SAngle.FromRadians(dou);
                dou = reader.ReadDouble();
                sv.deltaI = SAngle.FromRadians(dou);
                sv.deltaDrac = reader.ReadDouble();
                sv.deltaDracDot = reader.ReadDouble();
                sv.tauN = reader.ReadDouble();
                Copy(sv);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region System.Object
        public override string ToString()
        {
            return string.Format("Slot: {0}", slot.ToString());
        }
        #endregion

        #region properties

        /// <summary>
        /// The setter stores the given Slot object itself, so the record then shares it with the
        /// caller, unlike the Slot constructor, which copies the value.
        /// </summary>
        public Slot Slot
        {
            get
            {
                return slot;
            }
            set
            {
                slot = value;
            }
        }

        public int Channel
        {
            get
            {
                return channel;
            }
            set
            {
                channel = value;
            }
        }

        /// <summary>
        /// The getter hands out the live GPSTime, so changes through it alter this record.
        /// </summary>
        public GPSTime ToI
        {
            get
            {
                return toi;
            }
            set
            {
                toi = value;
            }
        }

        public int Health
        {
            get
            {
                return health;
            }
            set
            {
                health = value;
            }
        }

        public int DNA
        {
            get
            {
                return dna;
            }
            set
            {
                dna = value;
            }
        }

        public SAngle Lambda
        {
            get
            {
                return lambda;
            }
            set
            {
                lambda = value;
            }
        }

        public double TLambda
        {
            get
            {
                return tLambda;
            }
            set
            {
                tLambda = value;
            }
        }

        public double Eccent
        {
            get
            {
                return eccent;
            }
            set
            {
                eccent = value;
            }
        }

        public SAngle Perigee
        {
            get
            {
                return perigee;
            }
            set
            {
                perigee = value;
            }
        }

        public SAngle DeltaI
        {
            get
            {
                return deltaI;
            }
            set
            {
                deltaI = value;
            }
        }

        public double DeltaDrac
        {
            get
            {
                return deltaDrac;
            }
            set
            {
                deltaDrac = value;
            }
        }

        public double DeltaDracDot
        {
            get
            {
                return deltaDracDot;
            }
            set
            {
                deltaDracDot = value;
            }
        }

        public double TauN
        {
            get
            {
                return tauN;
            }
            set
            {
                tauN = value;
            }
        }

        #endregion

        #region Orbit class

        /// <summary>
        /// Element set holding h = e·sin w and l = e·cos w beside e and w, plus capM and capL,
        /// which Update keeps tied by capM = capL − w. Calculate sets the elements, Delta.Calculate
        /// derives a correction from them, and operator + applies a correction to a copy.
        /// </summary>
        private class Orbit
        {
            private bool isValid;
            private double a;
            private double h;
            private double l; // I is already being used for inclination
            private double eccent;
            private SAngle w;
            private SAngle omega;
            private SAngle inc;
            private SAngle capL;
            private SAngle capM;

            public Orbit()
            {
                Reset();
            }

            /// <summary>
            /// copy constructor
            /// </summary>
            public Orbit(Orbit orbit)
            {
                Copy(orbit);
            }

            /// <summary>
            /// reset to all zero
            /// </summary>
            public void Reset()
            {
                isValid = false;
                a = 0;
                h = 0;
                l = 0;
                eccent = 0;
                w = SAngle.Zero;
                omega = SAngle.Zero;
                inc = SAngle.Zero;
                capL = SAngle.Zero;
                capM = SAngle.Zero;
            }

            /// <summary>
            /// concatentation opeartor allows pipelineing to get 
            /// function-style code
            /// </summary>
            public static Orbit operator + (Orbit orbit, Delta delta)
            {
                // Clones first so the left operand stays unchanged.
                Orbit newOrbit = orbit.Clone();
                newOrbit.Update(delta);
                return newOrbit;
            }

            /// <summary>
            /// create Orbit from Keplerian Elements
            /// </summary>
            public void Calculate(double _a, double _eccent, SAngle perigee, SAngle _omega, SAngle di, double tau, SAngle n)
            {
                // w is the perigee and the inclination is 63° + di. The mean anomaly comes from
                // the eccentric anomaly of −w through the half-angle formula and Kepler's
                // equation, and capL adds w and the drift tau·n.
                isValid = true;
                w = perigee;
                omega = _omega;
                inc = SAngle.FromDegrees(63) + di;
                a = _a;
                eccent = _eccent;
                h = eccent * w.Sin;
                l = eccent * w.Cos;

                SAngle negatedwmega = -w;
                SAngle E = 2.0 * SAngle.ArcTan((0.5 * negatedwmega).Tan * Number.Root((1.0 - eccent) / (1.0 + eccent)));
                capM = E - SAngle.FromRadians(eccent * E.Sin);
                capL = capM + w + tau * n;
            }

            /// <summary>
            /// update the orbital elements with small delta
            /// </summary>
            public void Update(Delta delta)
            {
                // h and l are updated, and e and w are rederived from them rather than changed
                // directly, which keeps all four consistent; capM is then recomputed from the new
                // capL and w.
                a += delta.DA;
                h += delta.Dh;
                l += delta.Dl;
                eccent = Number.Root(h * h + l * l);
                w = Calcw();
                omega += delta.DOmega;
                inc += delta.Di;
                capL = capL + delta.DL;
                capM = capL - w;
            }

            /// <summary>
            /// Calculate position and velocity from orbital elements 
            /// </summary>
            public bool Calculate(ECEF posn, ECEF.Delta vely)
            {
                // Fixed-point iteration E = M + e·sin E starting from E = M, repeated until a step
                // changes E by under 1e-8 rad, with no pass limit.
                SAngle E = capM;
                bool converged = false;
                do
                {
                    SAngle E_prev = E;
                    E = capM + SAngle.FromRadians(eccent * E_prev.Sin);
                    SAngle dE = E - E_prev;
                    double fdE = Math.Abs(dE.AsRadian.Value);
                    converged = fdE < 1e-8;
                }
                while (!converged);

                // True anomaly from E by the inverse half-angle formula; u = nu + w is the
                // argument of latitude.
                SAngle nu = 2.0 * SAngle.ArcTan(Number.Root((1.0 + eccent) / (1.0 - eccent)) * (E / 2.0).Tan);
                SAngle u = nu + w;

                // Radius in metres; h_dot is √(Gravity/a)/(1 − e²) scaled to m/s, the factor for
                // the radial and transverse speeds.
                double r = 1000.0 * a * (1.0 - eccent * E.Cos);
                double h_dot = 1000.0 * Number.Root(Gravity / a) / (1 - eccent * eccent);
                double rdot = h_dot * (eccent - nu.Sin);
                double udot = h_dot * (1 + eccent * nu.Cos);

                double ucos = u.Cos;
                double usin = u.Sin;
                double wcos = omega.Cos;
                double wsin = omega.Sin;
                double icos = inc.Cos;
                double isin = inc.Sin;

                // p and q are the radial and transverse directions built from u, node omega and
                // inclination.
                ECEF.Delta p = new IXMETRA.Coord.ECEF.Delta();
                p.dX = ucos * wcos - usin * wsin * icos;
                p.dY = ucos * wsin + usin * wcos * icos;
                p.dZ = usin * isin;

                ECEF.Delta q = new IXMETRA.Coord.ECEF.Delta();
                q.dX = usin * wcos + ucos * wsin * icos;
                q.dY = usin * wsin - ucos * wcos * icos;
                q.dZ = -ucos * isin;

                posn = new ECEF(0, 0, 0) + r * p;
                vely = rdot * p - udot * q;
                return true;
            }

            /// <summary>
            /// helper routine to calculate w (arg of perigee
            /// from h and l)
            /// handle singularity gracefully.
            /// </summary>
            public SAngle Calcw()
            {
                if (eccent == 0)
                {
                    return SAngle.Zero;
                }
                else if (l == eccent)
                {
                    return SAngle.PiByTwo;
                }
                else if (l == -eccent)
                {
                    return -SAngle.PiByTwo;
                }
                else
                {
                    return SAngle.ArcTan(h, l);
                }
            }

            /// <summary>
            /// make a deep copy of this orbit
            /// </summary>
            public Orbit Clone()
            {
                return new Orbit(this);
            }

            /// <summary>
            /// make a deep copy of this orbit
            /// </summary>
            public void Copy(Orbit orbit)
            {
                isValid = orbit.isValid;
                a = orbit.a;
                h = orbit.h;
                l = orbit.l;
                eccent = orbit.eccent;
                w = orbit.w;
                omega = orbit.omega;
                inc = orbit.inc;
                capL = orbit.capL;
                capM = orbit.capM;
            }

            #region Properties

            public bool IsValid
            {
                get
                {
                    return isValid;
                }
            }

            public double A
            {
                get
                {
                    return a;
                }
            }

            public double H
            {
                get
                {
                    return h;
                }
            }

            public double Lsmall
            {
                get
                {
                    return l;
                }
            }

            public double Eccent
            {
                get
                {
                    return eccent;
                }
            }

            public SAngle W
            {
                get
                {
                    return w;
                }
            }

            public SAngle Omega
            {
                get
                {
                    return omega;
                }
            }

            public SAngle Inc
            {
                get
                {
                    return inc;
                }
            }

            public SAngle CapL
            {
                get
                {
                    return capL;
                }
            }

            public SAngle CapM
            {
                get
                {
                    return capM;
                }
            }
            #endregion
        }

        #endregion

        #region Delta class

        /// <summary>
        /// Correction to an Orbit's elements. Calculate fills it from an orbit, the node lambda and
        /// the elapsed tau, operator − subtracts another correction, and Orbit's + operator applies
        /// it.
        /// </summary>
        private class Delta
        {
            #region data

            private bool isValid;
            private double dA;
            private double dh;
            private double dl;
            private SAngle dOmega;
            private SAngle di;
            private SAngle dL;

            #endregion

            #region Construction

            public Delta()
            {
                Reset();
            }

            public Delta(Delta delta)
            {
                Copy(delta);
            }

            public Delta Clone()
            {
                return new Delta(this);
            }

            public void Copy(Delta delta)
            {
                isValid = delta.isValid;
                dA = delta.dA;
                dh = delta.dh;
                dl = delta.dl;
                dOmega = delta.dOmega;
                di = delta.di;
                dL = delta.dL;
            }

            #endregion

            #region Operators

            public static Delta operator -(Delta one, Delta two)
            {
                // Clones first so neither operand is modified.
                Delta res = one.Clone();
                res.Subtract(two);
                return res;
            }

            #endregion

            #region Methods

            public void Reset()
            {
                isValid = false;
                dA = 0;
                dh = 0;
                dl = 0;
                dOmega = SAngle.Zero;
                di = SAngle.Zero;
                dL = SAngle.Zero;
            }

            /// <summary>
            /// Each field is a trigonometric series in L, 2L, 3L and 4L (and 2·lambda in dA),
            /// weighted by J20·(Radius/a)². n0t = n·tau supplies the terms that grow with elapsed
            /// time. dA ends scaled by a, so it is in km like Orbit.A, while dh and dl are
            /// dimensionless and the angles are in radians.
            /// </summary>
            public void Calculate(Orbit orbit, Angle lambda, double tau, Angle n)
            {
                double J20 = -0.001623945;
                double a = orbit.A;
                double h = orbit.H;
                double l = orbit.Lsmall;
                SAngle L = orbit.CapL;

                double i_sin = orbit.Inc.Sin;
                double i_cos = orbit.Inc.Cos;
                double i_sqrd_sin = i_sin * i_sin;
                double i_sqrd_cos = i_cos * i_cos;

                double math_cos = L.Cos;
                double math_sin = L.Sin;
                double C2_cos = (L * 2).Cos;
                double C2_sin = (L * 2).Sin;
                double C3_cos = (L * 3).Cos;
                double C3_sin = (L * 3).Sin;
                double C4_cos = (L * 4).Cos;
                double C4_sin = (L * 4).Sin;
                double C5_cos = (lambda * 2).Cos;

                double R = Math.Pow(Radius / a, 2.0);
                double J20R = J20 * R;
                double hidotterm = 1 - 1.5 * i_sqrd_sin;
                double n0t = n.AsRadian.Value * tau;
                dA = 2.0 * J20R * hidotterm * l * math_cos +
                J20R * i_sin *
                            (0.5 * h * math_sin -
                             0.5 * l * math_cos +
                             C5_cos +
                             3.5 * l * C3_cos +
                             3.5 * h * C3_sin);

                dA *= a;  // save it a step

                dh = J20R * hidotterm * (l * n0t + C3_sin + 1.5 * l * C2_sin - 1.5 * h * C2_cos) -
                0.25 * J20R * i_sqrd_sin *
                            (math_sin -
                             2.3333333333333335 * C3_sin +
                             5 * l * C2_sin -
                             8.5 * l * C4_sin +
                             8.5 * h * C4_cos +
                             h * C2_cos) +
                J20R * i_sqrd_cos * (l * n0t - 0.5 * l * C2_sin);

                dl = J20R * hidotterm * (-h * n0t + math_cos + 1.5 * l * C2_cos + 1.5 * h * C2_sin) -
                0.25 * J20R * i_sqrd_sin *
                            (-math_cos -
                             2.3333333333333335 * C3_cos -
                             5 * h * C2_sin -
                             8.5 * l * C4_cos -
                             8.5 *
                             h *
                             C4_sin +
                             l * C2_cos) +
                J20R * i_sqrd_cos * (-h * n0t + 0.5 * h * C2_sin);


                dOmega = SAngle.FromRadians(J20R * i_cos *
                                          (n0t +
                                           3.5 * l * math_sin -
                                           3.5 * h * math_cos -
                                           0.5 * C2_sin -
                                           1.1666666666666667 * C3_sin +
                                           1.1666666666666667 * h * C3_cos));

                di = SAngle.FromRadians(0.5 * J20R * i_sin * i_cos *
                          (-l * math_cos +
                           h * math_sin +
                           C2_cos +
                           2.3333333333333335 * l * C3_cos +
                           2.3333333333333335 * h * C3_sin));

                dL = SAngle.FromRadians(2.0 * J20R * hidotterm * (n0t + 1.75 * l * math_sin - 1.75 * h * math_cos) +
                          3.0 * J20R * i_sin *
                          (-0.2916666666666667 * h * math_cos -
                           0.2916666666666667 * l * math_sin -
                           0.6805555555555556 * h * C3_cos +
                           0.6805555555555556 * l * C3_sin +
                           0.25 * C2_sin) +
                          J20R * i_cos *
                          (n0t +
                           3.5 * l * math_sin -
                           2.5 * h * math_cos -
                           0.5 * C2_sin -
                           1.1666666666666667 * l * C3_sin +
                           1.1666666666666667 * h * C3_cos));
            }

            /// <summary>
            /// subtract delta
            /// </summary>
            public void Subtract(Delta delta)
            {
                // An invalid left side stays as it is; an invalid right side makes the result an
                // invalid zero correction.
                if (!isValid)
                {
                    return;
                }
                if (!delta.isValid)
                {
                    Reset();
                    return;
                }
                dA -= delta.dA;
                dh -= delta.dh;
                dl -= delta.dl;
                dOmega -= delta.dOmega;
                di -= delta.di;
                dL -= delta.dL;
            }

            #endregion

            #region Properties

            public bool IsValid
            {
                get
                {
                    return isValid;
                }
            }

            public double DA
            {
                get
                {
                    return dA;
                }
            }

            public double Dh
            {
                get
                {
                    return dh;
                }
            }

            public double Dl
            {
                get
                {
                    return dl;
                }
            }

            public SAngle DOmega
            {
                get
                {
                    return dOmega;
                }
            }

            public SAngle Di
            {
                get
                {
                    return di;
                }
            }

            public SAngle DL
            {
                get
                {
                    return dL;
                }
            }

            #endregion
        }

        #endregion
    }
}
