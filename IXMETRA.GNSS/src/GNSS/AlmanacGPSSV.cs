using System;
using System.IO;

using IXMETRA.Coord;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
    /// <summary>
    /// A single SV within a GPS Almanac.
    /// </summary>
    /// <remarks>
    /// <para>Note that the mutator properties are read-write in order to
    /// help us copy around this object.  However, for any other classes applying
    /// to this object, we strongly suggest using the accessor
    /// properties only.</para>
    /// </remarks>
    public class AlmanacGPSSV
        : IAlmanacGPSSV,
        IRegularClass<IAlmanacGPSSV>,
        System.ICloneable,
        IFlattenable
    {
        /// <summary>
        /// Gravitational Constant, to convert from the
        /// semi-major axis in meters.
        /// </summary>
        private const double Gravity = 3.986004418e+14;

        /// <summary>
        /// Relativistic parameter should be -4.442807633E-10
        /// </summary>
        private const double F = -4.442807633e-10;

        /// <summary>
        /// PI according to the GPS authorities
        /// </summary>
        private const double GPSPi = 3.1415926535898;

        /// <summary>
        /// The PRN.  Note, a bit redundant, but it's valuable
        /// to keep the index in the actual structure.
        /// </summary>
        private PRN prn;

        // header stuff

        /// <summary>
        /// Current Issue
        /// </summary>
        private GPSTime toi;

        /// <summary>
        /// Reference Time for this information.
        /// </summary>
        private GPSTime toa;

        /// <summary>
        /// The overall health of this SV.  Most numbers do not 
        /// constitute a healthy SV in this context.
        /// </summary>
        private int health;

        // ephemeree data

        /// <summary>
        /// Orbit Eccentricity.
        /// </summary>
        private double eccent;

        /// <summary>
        /// Inclination Angle at reference time.
        /// </summary>
        private SAngle i0;

        /// <summary>
        /// Longitude/Azimuth Rate
        /// </summary>
        private SAngle omegaDot;

        /// <summary>
        /// Square Root of the semi-major axis.
        /// </summary>
        private double rootA;

        /// <summary>
        /// Longitude/Azimuth.
        /// </summary>
        private SAngle omega0;

        /// <summary>
        /// Argument of Perigee.
        /// </summary>
        private SAngle omega;

        /// <summary>
        /// Mean Anomaly at reference time.
        /// </summary>
        private SAngle m0;

        /// <summary>
        /// Clock correction terms
        /// </summary>
        private double af0;

        /// <summary>
        /// Time rate of change
        /// </summary>
        private double af1;

        /// <summary>
        /// Create a default record.
        /// </summary>
        public AlmanacGPSSV()
        {
            SetToDefault();
        }

        /// <summary>
        /// Create a default record for a particular <b>PRN</b> slot.
        /// </summary>
        /// <param name="_prn">Designated PRN for this record.</param>
        public AlmanacGPSSV(PRN _prn)
        {
            SetToDefault();

            prn = _prn;
        }

        /// <summary>
        /// Clone the record
        /// </summary>
        /// <param name="almanac">AlmanacGPSSV to be cloned.</param>
        public AlmanacGPSSV(IAlmanacGPSSV almanac)
        {
            Copy(almanac);
        }

        #region IRegularClass Members

        /// <summary>
        /// Create an <b>IAlmanacGPSSV</b> object.
        /// </summary>
        /// <returns>New <b>IAlmanacGPSSV</b>.</returns>
        public static IAlmanacGPSSV Create()
        {
            return new AlmanacGPSSV();
        }

        /// <summary>
        /// Resets this almanac to its default state.
        /// </summary>
        public void SetToDefault()
        {
            prn = new PRN();

            toa = GPSTime.Zero;
            toi = GPSTime.Zero;
            health = 0;

            eccent = 0.0;
            i0 = SAngle.Zero;
            omegaDot = SAngle.Zero;
            rootA = 0.0;
            omega0 = SAngle.Zero;
            omega = SAngle.Zero;
            m0 = SAngle.Zero;

            af0 = af1 = 0.0;
        }

        /// <summary>
        /// Create another default <b>AlmanacGPSSV</b>.
        /// </summary>
        /// <returns>New, but default, <b>AlmanacGPSSV</b>.</returns>
        public IAlmanacGPSSV CreateDefault()
        {
            return new AlmanacGPSSV();
        }

        #endregion

        #region Derived Fixes and attributes

        /// <summary>
        /// Reports the fix of a satellite as determined by this
        /// Almanac.
        /// </summary>
        /// <param name="when">The time of the fix.</param>
        /// <param name="where">Where the satellite was when we computed it.</param>
        /// <param name="clockOffset">The apparent offset of this satellite's clock.</param>
        /// <returns>True if computation succeeded.  False if failed.</returns>
        public bool CalculatePosn(
            GPSTime when,
            ECEF where,
            out double clockOffset)
        {
            double tk, T0k, Rk, Ak, Fk, xk, yk;
            SAngle sAngle, Mk, Ek, vk, Wk, WAngle;

            double sinE, cosE, sinWkp, cosWkp, sinIkp, cosIkp, sinTk, cosTk;

            // compute the aproximate time of the event, using the satellite
            // clock offset, the Almanac's time adjustment and the stated age

            // Determine # seconds since this Almanac's reference time.

            tk = when.Seconds - toa.Seconds;

            // Compute time error
            // We're almost locked in at this point, except that
            // technically, we'll want to adjust the time of
            // transmission from the satellite using this clock bias.

            // Compute adjusted SV time (this is purely theoretical, I think).
            clockOffset = af0 + af1 * tk;

            // Mean motion, computed from the gravitational constant
            // and the semi-major axis: sqrt(GM / A^3).

            Ak = rootA * rootA;
            // Mean motion n = sqrt(GM / A^3) in radians per second, with A = rootA squared. For
            // rootA near 5153.6 (A about 2.656e7 m) n comes to about 1.46e-4 rad/s, roughly one
            // revolution in 12 hours. A zero rootA divides by zero and gives an infinite rate, so
            // a default record yields no usable position.
            sAngle = SAngle.FromRadians(Math.Sqrt(Gravity / (Ak * Ak * Ak)));

            // Computation of mean anomaly.
            // Amount of time passed since the Almanac's reference time.

            TimeSpan tk2 = when - toa;
            SAngle n = sAngle;

            Mk = MeanAnomaly(tk2, n);

            // Compute Eccentric Anomaly
            // Compute a few trig functions we need.

            Ek = EccentricAnomaly(Mk);

            sinE = Ek.Sin;
            cosE = Ek.Cos;

            // Relativistic clock correction.

            Fk = F * eccent * rootA * sinE;
            // The relativistic term F * e * sqrt(A) * sin(E) needs the eccentric anomaly, so it
            // can only be added once Ek is solved. With e = 0.01 and rootA = 5153.6 it is at most
            // about 2.3e-8 s.
            clockOffset += Fk;

            // True Anomaly, from its sine and cosine terms.

            double TranTop = Math.Sqrt(1 - eccent * eccent) * sinE;
            // Both arguments of the two-argument arctangent keep the quadrant of the true anomaly
            // over the full circle, which a single-argument arctangent of their ratio would lose.
            double TranBot = Ek.Cos - eccent;

            // Angle from the top.

            Wk = SAngle.ArcTan(TranTop, TranBot);

            // add one more parameter to derive the SV longitude

            vk = Wk + omega;

            // Convert the polar coordinates 
            // for the present time into X & Y and Z.

            WAngle = vk;

            // radius
            Rk = Ak * (1 - eccent * cosE);

            // Longitude of the ascending node, corrected for Earth rotation: omega0 plus (omegaDot
            // - EarthRate) times the elapsed time, minus the rotation EarthRate * toa.Seconds
            // since the start of the week. This places the orbit in the Earth-fixed frame.
            T0k = (omega0 + tk2.TotalSeconds * (omegaDot - EarthRate) -
              EarthRate * toa.Seconds).AsRadian.Value;

            sinWkp = Math.Sin(WAngle.AsRadian.Value);
            cosWkp = Math.Cos(WAngle.AsRadian.Value);
            sinIkp = Math.Sin(i0.AsRadian.Value);
            cosIkp = Math.Cos(i0.AsRadian.Value);
            sinTk = Math.Sin(T0k);
            cosTk = Math.Cos(T0k);

            // unwrap the material.
            xk = Rk * cosWkp;
            // xk and yk are in-plane coordinates. The three lines below rotate them by inclination
            // i0 and node T0k into ECEF X, Y, Z.
            yk = Rk * sinWkp;

            where.X = xk * cosTk - yk * sinTk * cosIkp;
            where.Y = xk * sinTk + yk * cosTk * cosIkp;
            where.Z = yk * sinIkp;

            // No path above returns false; this overload always reports success, even for
            // degenerate data.
            return true;
        }

        /// <summary>
        /// Reports the fix of a satellite as determined by this
        /// Almanac.
        /// </summary>
        /// <param name="when">The time of the fix.</param>
        /// <param name="where">Where the satellite was when we computed it.</param>
        /// <returns>True if computation succeeded.  False if failed.</returns>
        public bool CalculatePosn(
            GPSTime when,
            ECEF where)
        {
            double clockBiasCorrection;
            // Convenience overload that discards the clock offset.
            return CalculatePosn(when, where, out clockBiasCorrection);
        }

        /// <summary>
        /// Compute the Mean Motion Anomaly.
        /// </summary>
        /// <param name="tk">Time of interest.</param>
        /// <param name="n">Mean motion (angle per second).</param>
        /// <returns>Mean Anomaly.</returns>
        public SAngle MeanAnomaly(
            TimeSpan tk,
            SAngle n)
        {
            SAngle mAnomaly;

            // the SV condition data has been incorporated in the
            // time data.

            mAnomaly = m0 + tk.TotalSeconds * n;

            /* conform to range [0,2*pi]*/
            if (mAnomaly.AsRadian.Value < 0.0)
                mAnomaly += SAngle.FromRadians(2.0 * GPSPi);

            return mAnomaly;
        }

        /// <summary>
        /// Computes the Eccentric Anomaly based on a known Mean Anomaly
        /// and the orbit form factor <b>e</b>.
        /// </summary>
        /// <param name="Mk">Mean Anomoly.</param>
        /// <returns>Eccentric Anomaly.</returns>
        public SAngle EccentricAnomaly(SAngle Mk)
        {
            double Error = 100.0;
            SAngle m0;
            // Newton iteration on Kepler's equation M = E - e sin E, starting at pi. For e below 1
            // this start converges from any M.
            SAngle E0 = SAngle.FromRadians(GPSPi);

            // Iterate Eccentric Anomaly
            int loopcount = 0;
            do
            {
                m0 = E0 - SAngle.FromRadians(eccent * E0.Sin);
                E0 = E0 + (Mk - m0) / (1.0 - eccent * E0.Cos);
                // The residual is measured before the update on the line above, so on exit E0 is
                // one Newton step beyond the last checked residual.
                Error = (Mk - m0).AsRadian.Value;
                if (Math.Abs(Error) <= 1e-15)
                    break;
            } while (++loopcount < 10);

            /* conform to range [0,2*pi]*/
            if (E0.AsRadian.Value < 0.0)
                E0 += SAngle.FromRadians(2.0 * GPSPi);

            return E0;
        }

        /// <summary>
        /// Earth rotation rate in radians per second, used for the node correction in
        /// CalculatePosn. It is public and static but not readonly, so any assignment changes every
        /// position calculation.
        /// </summary>
        public static SAngle EarthRate =
            SAngle.FromRadians(7.2921151467e-05);

        #endregion

        #region IFlatenable Members

        /// <summary>
        /// Record is fixed length, so this can be a simple constant.
        /// </summary>
        public int BytesRequired
        {
            get
            {
                // This must match WriteTo field for field. That is three Int16 (prn and health
                // written here, plus the weeks inside toi and toa), two GPSTime records, and nine
                // doubles.
                return
                    (sizeof(Int16) * 2) + // two shorts (<b>int</b> underneath)
                    (2 * toi.BytesRequired) // two GPSTime are two <b>Week</b>s and two <b>toi</b>s
                    + (9 * sizeof(Double)); // 9 Doubles in between.
            }
        }

        /// <summary>
        /// Read content from bytes.
        /// </summary>
        /// <param name="bytes">Bytes to read object from.</param>
        /// <returns>True if read succeeded, false if it didn read.</returns>
        public bool Decode(Bytes bytes)
        {
            System.IO.Stream stream = new BytesReader(bytes);
            // Little-endian byte order is used on both sides; Decode and Encode must agree on it
            // for round trips.
            OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

            return ReadFrom(reader);
        }

        /// <summary>
        /// Encode this object into bytes.
        /// </summary>
        /// <returns>This object encoded with designateed number of <b>Bytes</b>.</returns>
        public Bytes Encode()
        {
            Bytes bytes = new Bytes();
            bytes.Capacity = BytesRequired;

            System.IO.Stream bw = new BytesWriter(bytes);
            OrderedBinaryWriter writer = new OrderedBinaryWriter(bw, ByteOrder.PC);

            WriteTo(writer);

            return bytes;
        }

        /// <summary>
        /// Write content to the specified writer.
        /// </summary>
        /// <param name="writer">Writer to write object to.</param>
        public void WriteTo(BinaryWriter writer)
        {
            // The order here defines the binary layout: prn, toi, toa, health, then nine doubles.
            // ReadFrom and BytesRequired depend on exactly this order.
            writer.Write((Int16)prn.Value);

            writer.Write((Int16)toi.Week);
            writer.Write((Double)toi.Seconds);

            writer.Write((Int16)toa.Week);
            writer.Write((Double)toa.Seconds);

            writer.Write((Int16)health);

            writer.Write(eccent);
            writer.Write((Double)i0.AsRadian.Value);
            writer.Write((Double)omegaDot.AsRadian.Value);
            writer.Write(rootA);
            writer.Write((Double)omega0.AsRadian.Value);
            writer.Write((Double)omega.AsRadian.Value);
            writer.Write((Double)m0.AsRadian.Value);
            writer.Write(af0);
            writer.Write(af1);
        }  // WriteTo()

        /// <summary>
        /// Read content from it's fields.
        /// </summary>
        /// <param name="reader">Binary reader to read object from.</param>
        /// <returns>True if read succeeded, false if it didn read.</returns>
        public bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                // Fields are read into a scratch record and copied only after every read succeeds.
                // A truncated stream therefore leaves this object unchanged and returns false.
                AlmanacGPSSV body = new AlmanacGPSSV();

                int iTemp = (int)reader.ReadInt16();
                body.prn = new PRN(iTemp);

                body.toi.ReadFrom(reader);
                body.toa.ReadFrom(reader);

                body.health = (int)reader.ReadInt16();

                body.eccent = reader.ReadDouble();
                double Angle = reader.ReadDouble();
                body.i0 = SAngle.FromRadians(Angle);
                Angle = reader.ReadDouble();
                body.omegaDot = SAngle.FromRadians(Angle);
                body.rootA = reader.ReadDouble();
                Angle = reader.ReadDouble();
                body.omega0 = SAngle.FromRadians(Angle);
                Angle = reader.ReadDouble();
                body.omega = SAngle.FromRadians(Angle);
                Angle = reader.ReadDouble();
                body.m0 = SAngle.FromRadians(Angle);

                body.af0 = reader.ReadDouble();
                body.af1 = reader.ReadDouble();

                // Copy reads through the interface properties, so the PRN is taken from body even
                // though it was set through a private field.
                Copy(body);

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        } // ReadFrom()

        #endregion

        #region IAlmanacGPSSV Members

        /// <summary>
        /// Copy content from another <b>IAlmanacGPSSV</b> interface
        /// to this object.
        /// </summary>
        /// <param name="sv"><b>IAlmanacGPSSV</b> to copy content from.</param>
        public void Copy(IAlmanacGPSSV sv)
        {
            prn = sv.PRN;

            // toi and toa are copied in place via GPSTime.Copy rather than by reassignment, so
            // this object keeps its own time instances.
            toi.Copy(sv.ToI);
            toa.Copy(sv.ToA);

            health = sv.Health;

            eccent = sv.Eccent;
            i0 = sv.I0;
            omegaDot = sv.OmegaDot;
            rootA = sv.RootA;
            omega0 = sv.Omega0;
            omega = sv.Omega;
            m0 = sv.M0;

            af0 = sv.Af0;
            af1 = sv.Af1;
        }

        #endregion


        #region Properties

        /// <summary>
        /// The PRN (PseudoRandomNumber) for this SV.
        /// </summary>
        public IXMETRA.GNSS.PRN PRN
        {
            get { return prn; }
            set { prn = value; }
        }
        /// <summary>
        /// Time of issue.
        /// </summary>
        public GPSTime ToI
        {
            get { return toi; }
            set { toi = value; }
        }
        /// <summary>
        /// Time of Applicability
        /// </summary>
        public GPSTime ToA
        {
            get { return toa; }
            set { toa = value; }
        }
        /// <summary>
        /// Health Status
        /// </summary>
        public int Health
        {
            get { return health; }
            set { health = value; }
        }

        /// <summary>
        /// Orbit Eccentricity
        /// </summary>
        public double Eccent
        {
            get { return eccent; }
            set { eccent = value; }
        }
        /// <summary>
        /// Inclination Angle at ToI
        /// </summary>
        public SAngle I0
        {
            get { return i0; }
            set { i0 = value; }
        }
        /// <summary>
        /// Longitude of Node Rate
        /// </summary>
        public SAngle OmegaDot
        {
            get { return omegaDot; }
            set { omegaDot = value; }
        }
        /// <summary>
        /// Square Root of Semi-Major Axis
        /// </summary>
        public double RootA
        {
            get { return rootA; }
            set { rootA = value; }
        }
        /// <summary>
        /// Longitude of node at ToA
        /// </summary>
        public SAngle Omega0
        {
            get { return omega0; }
            set { omega0 = value; }
        }
        /// <summary>
        /// Perigee
        /// </summary>
        public SAngle Omega
        {
            get { return omega; }
            set { omega = value; }
        }
        /// <summary>
        /// Mean Anomaly at ToA.
        /// </summary>
        public SAngle M0
        {
            get { return m0; }
            set { m0 = value; }
        }
        /// <summary>
        /// Satellite Clock Correction
        /// </summary>
        public double Af0
        {
            get { return af0; }
            set { af0 = value; }
        }
        /// <summary>
        /// Time related field
        /// </summary>
        public double Af1
        {
            get { return af1; }
            set { af1 = value; }
        }

        #endregion

        /// <summary>
        /// Clone this class.
        /// </summary>
        /// <returns>Clone of this class.</returns>
        public IAlmanacGPSSV Clone()
        {
            // Cloning goes through the copy constructor, so it duplicates exactly what Copy
            // transfers.
            return new AlmanacGPSSV((IAlmanacGPSSV)this);
        }

        #region ICloneable Members

        object System.ICloneable.Clone()
        {
            return this.Clone();
        }

        #endregion
    } // class AlmanacGPSSV
} // namespace IXMETRA.GNSS
