/*
 * Stores one Glonass ephemeris as six parts (slot, toi, position, clock, status and M data) and
 * predicts the satellite's position, velocity and clock term from it. Serialisation writes and
 * reads the parts in one fixed order, and ReadFrom commits only after every part has been read.
 * CalculatePosn turns the requested time into a Glonass-time offset from the reference time Tb. It
 * then propagates the stored state with the nested Orbit class, using fourth-order Runge-Kutta
 * steps in the Earth-rotating frame, and writes metres into the nested Result. Comparison helpers
 * match ephemerides either by day and time values or by the full state vectors.
 */
using System;
using IXMETRA.IO;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
    public class GlonassEphemeride : IGlonassEphemeride, IRegularClass<IGlonassEphemeride>, System.ICloneable, IFlattenable
    {
        private Slot                slot;
        private GPSTime             toi;
        private GlonassPosn         posn;
        private GlonassClock        clock;
        private GlonassStatus       status;
        private GlonassM            m;            


        public GlonassEphemeride()
        {
            Init();
        }

        /// <summary>
        /// Init must run before Copy, because Copy writes into this object's existing part objects
        /// and those must not be null.
        /// </summary>
        public GlonassEphemeride(IGlonassEphemeride ephem)
        {
            Init();
            Copy(ephem);
        }

        /// <summary>
        /// Gives every part an object so that Copy, Reset and ReadFrom can all work on them in
        /// place.
        /// </summary>
        private void Init()
        {
            slot        = GNSS.Slot.Null;
            toi         = new GPSTime();
            posn        = new GlonassPosn();
            clock       = new GlonassClock();
            status      = new GlonassStatus();
            m           = new GlonassM();
        }

        /// <summary>
        /// Resets each part through its own SetToDefault and keeps the same part objects.
        /// </summary>
        public void Reset()
        {
            slot        .SetToDefault();
            toi         .SetToDefault();
            posn        .SetToDefault();
            clock       .SetToDefault();
            status      .SetToDefault();
            m           .SetToDefault();
        }

        #region IRegularClass<IGlonassEphemeride> members

        public IGlonassEphemeride CreateDefault()
        {
            return new GlonassEphemeride();
        }

        public new IGlonassEphemeride Clone()
        {
            GlonassEphemeride          result = new GlonassEphemeride(this);
            return result;
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public void SetToDefault()
        {
            Reset();
        }

        /// <summary>
        /// Copies each part into this object's own part objects instead of taking t's references; a
        /// null t throws.
        /// </summary>
        public void Copy(IGlonassEphemeride t)
        {
            this.slot       .Copy(t.Slot);
            this.toi        .Copy(t.ToI);
            this.posn       .Copy(t.Posn);
            this.clock      .Copy(t.Clock);
            this.status     .Copy(t.Status);
            this.m          .Copy(t.M);
        }

        #endregion

        #region IFlattenable members

        public int BytesRequired
        {
            get
            {
                // A fixed 12 plus the sizes reported by the position, clock, status and M parts;
                // no size is queried here for slot and toi.
                return 12
                         + posn.BytesRequired
                         + clock.BytesRequired
                         + status.BytesRequired
                         + m.BytesRequired;
            }
        }

        public bool Decode(Bytes bytes)
        {
            System.IO.Stream                reader  = new BytesReader(bytes);
            OrderedBinaryReader             obr     = new OrderedBinaryReader(reader, ByteOrder.PC);
            // The reader uses PC byte order, which must match the order Encode writes with.
            return ReadFrom(obr);
        }

        public Bytes Encode()
        {
            Bytes                           result  = new Bytes();
            // Pre-sizes the buffer with BytesRequired before WriteTo fills it.
            result.Capacity = this.BytesRequired;
            System.IO.Stream                writer  = new BytesWriter(result);
            OrderedBinaryWriter             obw     = new OrderedBinaryWriter(writer, ByteOrder.PC);
            WriteTo(obw);
            return result;
        }

        public new bool ReadFrom(System.IO.BinaryReader reader)
        {
            try
            {
                // Parts are read into a temporary ephemeris, so a failure at any part leaves this
                // object unchanged.
                GlonassEphemeride      t    = new GlonassEphemeride();
                // The read order must match WriteTo exactly; the first part that fails makes the
                // method return false.
                if (!t.slot         .ReadFrom(reader))  return false;
                if (!t.toi          .ReadFrom(reader))  return false;
                if (!t.posn         .ReadFrom(reader))  return false;
                if (!t.clock        .ReadFrom(reader))  return false;
                if (!t.status       .ReadFrom(reader))  return false;
				if (!t.m            .ReadFrom(reader))  return false;
                // The copy happens only once all six parts have been read.
                Copy(t);
                return true;
            }
            catch (System.Exception ex)
            {
                return false;
            }
        }

        public new void WriteTo(System.IO.BinaryWriter writer)
        {
            // Order: slot, toi, posn, clock, status, m.
            slot         .WriteTo(writer);
            toi          .WriteTo(writer);
            posn         .WriteTo(writer);
            clock        .WriteTo(writer);
            status       .WriteTo(writer);
			m            .WriteTo(writer);
        }

        #endregion

        #region Comparison

        public static bool operator ==(GlonassEphemeride one, GlonassEphemeride two)
        {
            // Compares content through IsTheSame, so two distinct objects with matching day, Tk
            // and Tb count as equal.
            return one.IsTheSame(two);
        }

        public static bool operator !=(GlonassEphemeride one, GlonassEphemeride two)
        {
            return !one.IsTheSame(two);
        }

        public override bool Equals(object obj)
        {
            // Equals and GetHashCode keep object's reference-based versions and do not call
            // IsTheSame.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public bool IsTheSame(IGlonassEphemeride ephem)
        {
            // The same reference is equal at once; otherwise a null on either side gives false.
            if (ReferenceEquals(this, ephem))                     return true;
            if (ReferenceEquals(this, null)||ReferenceEquals(ephem, null))   return false;

            // Only the day number, Tk and Tb are compared (Tk and Tb at a tolerance of 0.001);
            // slot, clock, status and the state vectors are not checked.
            if (this.posn.DayNo  != ephem.Posn.DayNo)     return false;
            if (Number.Compare(this.posn.Tk, ephem.Posn.Tk, 0.001) != 0)     return false;
            if (Number.Compare(this.posn.Tb, ephem.Posn.Tb, 0.001) != 0)     return false;
			return true;

        }

        /// <summary>
        /// Matches day number and Tb, then the position at a tolerance of 1e-3, the velocity at
        /// 1e-6 and the acceleration at 1e-9, with each axis checked separately; Tk, clock and
        /// status are ignored.
        /// </summary>
        public bool HasTheSameBody(IGlonassEphemeride ephem)
        {
            if (this.posn.DayNo  != ephem.Posn.DayNo)     return false;
            if (Number.Compare(this.posn.Tb, ephem.Posn.Tb, 0.001) != 0)     return false;

            if (Number.Compare(this.posn.Position.X, ephem.Posn.Position.X, 1.0e-3) != 0)     return false;
            if (Number.Compare(this.posn.Position.Y, ephem.Posn.Position.Y, 1.0e-3) != 0)     return false;
            if (Number.Compare(this.posn.Position.Z, ephem.Posn.Position.Z, 1.0e-3) != 0)     return false;

            if (Number.Compare(this.posn.Velocity.X, ephem.Posn.Velocity.X, 1.0e-6) != 0)     return false;
            if (Number.Compare(this.posn.Velocity.Y, ephem.Posn.Velocity.Y, 1.0e-6) != 0)     return false;
            if (Number.Compare(this.posn.Velocity.Z, ephem.Posn.Velocity.Z, 1.0e-6) != 0)     return false;

            if (Number.Compare(this.posn.Acceleration.X, ephem.Posn.Acceleration.X, 1.0e-9) != 0)     return false;
            if (Number.Compare(this.posn.Acceleration.Y, ephem.Posn.Acceleration.Y, 1.0e-9) != 0)     return false;
            if (Number.Compare(this.posn.Acceleration.Z, ephem.Posn.Acceleration.Z, 1.0e-9) != 0)     return false;
            return true;
        }

        public bool CalculatePosn(GPSTime when, Result result)
        {
            // The result is cleared first, so any earlier values are gone even before the new ones
            // are set.
            result.Reset();

            // 1. convert to Glonass Time
            GloTime				    glonow      = new GloTime(when);
			// The reference epoch is built from the stored day number and Tb; tau is then the time
			// from this epoch to the requested time.
			GloTime					gtbTime     = new GloTime(posn.DayNo, posn.Tb);

            // 2. calculate Tau
			double                  tau         = glonow - gtbTime;

            // 3. calculate GTB
			double                  glotb       = posn.Tb;

            // 4. calculate Sidereal time
			double                  sid         = GloTime.CalcSiderealTime(gtbTime.GetDate());
			// The sidereal value for the epoch's date is advanced by the Earth rotation rate times
			// (Tb - 10800).
			double					S           = sid + EarthRate.AsRadian.Value * (glotb - 10800);
            // S is divided by 43200 before it is turned into a semicircle angle.
            SAngle                  Spos        = SAngle.FromSemiCircles(S/(60.0 * 60.0 * 12.0));

            // 5. acceleration
            ECEF                    pos         = this.posn.Acceleration;

            // 6. calculate clock
            result.IsValid          = true;
            // Tb is truncated to int when it is stored in the result.
            result.TB               = (int)this.posn.Tb;
            result.TBCount          = this.posn.TbCount;
            result.IsHealthy        = this.status.IsHealthy();
            // Clock is Tau minus tau times Gamma; for example, with Tau = 1e-5, Gamma = 1e-12 and
            // tau = 600, Clock is 1e-5 - 6e-10.
            result.Clock            = this.clock.Tau - tau * this.clock.Gamma;
            // The rate is the negated Gamma and does not depend on tau.
            result.ClockDot         = - this.clock.Gamma;

            {
                Orbit               o   = new Orbit();
                Orbit               ret = new Orbit();
                // The stored position and velocity are taken as they are, with no frame rotation,
                // as the starting state.
                o.InitStraight(this.posn.Position, this.posn.Velocity);
                // Propagates over tau seconds in steps of at most 60 seconds, with the stored
                // acceleration added to the force model at every step; a negative tau propagates
                // backwards.
                o.Integrate(tau, 60, pos, ret);
                // Converts the propagated state into the result in metres.
                ret.Extract(result, Spos);
            }

            return true;
        }

        /// <summary>
        /// Returns this Tb epoch minus the other one as a TimeSpan, so the value is positive when
        /// this ephemeris is later.
        /// </summary>
        public TimeSpan TbDifference(IGlonassEphemeride ephem)
        {
            GloTime              self       = new GloTime(posn.DayNo, posn.Tb);
            GloTime              testEphem  = new GloTime(ephem.Posn.DayNo, ephem.Posn.Tb);

            Date                 now        = Date.Now;
            // Both epochs resolve their leap year against the current date before they are
            // subtracted.
            self.ResolveLeapYear(now);
            testEphem.ResolveLeapYear(now);

            return TimeSpan.FromSeconds(self - testEphem);
        }

        public bool IsTooOld(GPSTime when)
        {

            return false;
        }

        /// <summary>
        /// Accepts only when Tb matches and the status is healthy.
        /// </summary>
        public bool CanCalcWith(int tb, bool isChange)
        {
            if (this.posn.Tb != tb)                 return false;
            if (!this.status.IsHealthy())           return false;

            // A negative TbCount means no count is known, so the change flag is not checked.
            if (this.posn.TbCount < 0)              return true;
            // An odd TbCount means a change; for example, TbCount 3 accepts only isChange true and
            // TbCount 4 accepts only false.
            bool    _isChange       = (this.posn.TbCount % 2 == 1);
            if (isChange != _isChange)              return false;
            return true;
        }
        #endregion

        /// <summary>
        /// Each setter copies the argument's values into the part this object already holds instead
        /// of storing the argument itself.
        /// </summary>
        public void SetSlot(Slot _slot)
        {
            this.slot        .Copy(_slot);
        }

        public void SetGPSTime(GPSTime _toi)
        {
            this.toi         .Copy(_toi);
        }
        public void SetPosn(GlonassPosn _posn)
        {
            this.posn        .Copy(_posn);
        }
        public void SetClock(GlonassClock _clock)
        {
            this.clock       .Copy(_clock);
        }
        public void SetStatus(GlonassStatus _status)
        {
            this.status      .Copy(_status);
        }
		public void SetM(GlonassM _m)
		{
			this.m			.Copy(_m);
		}

        #region Members

        /// <summary>
        /// These return the part objects themselves, not copies, so changes made through them alter
        /// this ephemeris.
        /// </summary>
        public Slot                     Slot            { get { return slot; } }
        public GPSTime                  ToI             { get { return toi; } }
        public GlonassPosn              Posn            { get { return posn; } }
        public GlonassClock             Clock           { get { return clock; } }
        public GlonassStatus            Status          { get { return status; } }
		public GlonassM                 M               { get { return m; } }

        #endregion

		#region Constant
		// rad/s
		public static SAngle			EarthRate 		= SAngle.FromRadians(7.292115e-05);
		#endregion

        #region OrbitChecker
        /// <summary>
        /// Output of CalculatePosn: position, velocity, clock term and rate, plus Tb, TbCount and
        /// health copied from the ephemeris.
        /// </summary>
        public class Result
        {
            private bool					isValid;
            private ECEF			        posn;
            private ECEF.Delta		        vely;
            private double				    clock;
            private double				    clockDot;
			private int						tb;
			private int						tbCount;
			private bool					isHealthy;
            public Result()
            {
                // The position and velocity objects are created before Reset, because Reset calls
                // their own Reset.
                posn        = new ECEF();
                vely        = new ECEF.Delta();
                Reset();
            }
            public void Reset()
            {
                isValid     = false;
                posn        .Reset();
                vely        .Reset();
                clock       = 0.0;
                clockDot    = 0.0;
				// Tb and TbCount of -1 together with IsValid false mark a result that has not been
				// computed yet.
				tb			= -1;
				tbCount		= -1;
				isHealthy	= false;
            }
			/// <summary>
			/// The same checks as the ephemeris's CanCalcWith, except that a result not yet marked
			/// valid always returns false.
			/// </summary>
			public bool CanCalcWith(int _tb, bool isChange)
			{
				if (!this.isValid)						return false;
				if (this.tb != _tb)                 	return false;
				if (!this.isHealthy)           			return false;

				if (this.tbCount < 0)              		return true;
				bool    _isChange       = (this.tbCount % 2 == 1);
				if (isChange != _isChange)              return false;
				return true;
			}

            #region Members
            public bool						IsValid			{ get { return isValid; } set { isValid = value; } }
            public ECEF			    		Posn			{ get { return posn; } set { posn = value; } }
            public ECEF.Delta		    	Vely			{ get { return vely; } set { vely = value; } }
            public double					Clock			{ get { return clock; } set { clock = value; } }
            public double					ClockDot		{ get { return clockDot; } set { clockDot = value; } }
			public int						TB				{ get { return tb; } set { tb = value; } }
			public int						TBCount			{ get { return tbCount; } set { tbCount = value; } }
			public bool						IsHealthy		{ get { return isHealthy; } set { isHealthy = value; } }

            #endregion

        }
        #endregion

        #region Orbit Line Integration
        /// <summary>
        /// Satellite state of three positions and three velocities, in km and km/s as implied by
        /// the gravity constants and by Extract scaling by 1000, with the arithmetic needed for
        /// Runge-Kutta integration.
        /// </summary>
        public class Orbit : IRegularClass<Orbit>, System.ICloneable
        {
            #region Fields
            private double          x;
            private double          y;
            private double          z;
            private double          xDot;
            private double          yDot;
            private double          zDot;
            #endregion

            #region Constructor
            public Orbit()
            {
                Zero();
            }
            public Orbit(Orbit orbit)
            {
                Copy(orbit);
            }
            #endregion

            #region IRegularClass<Orbit> members

            public Orbit CreateDefault()
            {
                return new Orbit();
            }

            public new Orbit Clone()
            {
                Orbit result = new Orbit(this);
                return result;
            }

            object System.ICloneable.Clone()
            {
                return Clone();
            }

            public void SetToDefault()
            {
                Zero();
            }

            public void Copy(Orbit t)
            {
                x               = t.x;
                y               = t.y;
                z               = t.z;
                xDot            = t.xDot;
                yDot            = t.yDot;
                zDot            = t.zDot;
            }

            #endregion

            #region Init
            public void Zero()
            {
                x           = 0.0;
                y           = 0.0;
                z           = 0.0;
                xDot        = 0.0;
                yDot        = 0.0;
                zDot        = 0.0;
            }
            /// <summary>
            /// Copies the vectors component by component without any rotation.
            /// </summary>
            public void InitStraight(ECEF position, ECEF velocity)
            {
                x           = position.X;
                y           = position.Y;
                z           = position.Z;
                xDot        = velocity.X;
                yDot        = velocity.Y;
                zDot        = velocity.Z;
            }
            /// <summary>
            /// Rotates position and velocity by angle S about the z axis and adds the
            /// frame-rotation velocity terms.
            /// </summary>
            public void Init(ECEF position, ECEF velocity, Angle S)
            {
				double		cosS		= S.Cos;
				double		sinS		= S.Sin;
				double		OmegaE		= EarthRate.AsRadian.Value;
				
				x			= position.X * cosS - position.Y * sinS;
				y			= position.X * sinS + position.Y * cosS;
				z			= position.Z;

				// These lines use x and y after rotation, so they must come after the position
				// assignments above.
				xDot		= velocity.X * cosS - velocity.Y * sinS - OmegaE * y;
				yDot		= velocity.X * sinS + velocity.Y * cosS + OmegaE * x;
				zDot		= velocity.Z;

            }
            public void Init(GlonassPosn posn, Angle S)
            {
                Init(posn.Position, posn.Velocity, S);
            }
            #endregion

            #region Extract
            /// <summary>
            /// Scales km and km/s to metres and metres per second; the S argument is not used here.
            /// </summary>
            public void Extract(Result result, SAngle S)
            {
                result.Posn.X		= 1000.0 * x;
                result.Posn.Y		= 1000.0 * y;
                result.Posn.Z		= 1000.0 * z;
                result.Vely.dX		= 1000.0 * xDot;
                result.Vely.dY		= 1000.0 * yDot;
                result.Vely.dZ		= 1000.0 * zDot;
            }
            #endregion

            #region Self-comparison
            public bool IsTheSame(Orbit orbit)
            {
                // The default tolerance of 1e-9 applies to every one of the six components.
                double          tol     = 1.0e-9;
                return IsTheSame(orbit, tol);
            }
            public bool IsTheSame(Orbit orbit, double tol)
            {
                if (Number.Compare(x   , orbit.x   , tol) != 0)    return false;
                if (Number.Compare(y   , orbit.y   , tol) != 0)    return false;
                if (Number.Compare(z   , orbit.z   , tol) != 0)    return false;
                if (Number.Compare(xDot, orbit.xDot, tol) != 0)    return false;
                if (Number.Compare(yDot, orbit.yDot, tol) != 0)    return false;
                if (Number.Compare(zDot, orbit.zDot, tol) != 0)    return false;
                return true;
            }
            #endregion

            #region Operations
            public static Orbit operator*(Orbit orbit, double factor)
            {
                // Works on a clone, so the operand is left unchanged; the Runge-Kutta steps depend
                // on this.
                Orbit       result  = orbit.Clone();
                result.ScaleBy(factor);
                return result;
            }
            public static Orbit operator*(double factor, Orbit orbit)
            {
                return orbit * factor;
            }
            public static Orbit operator+(Orbit one, Orbit two)
            {
                // Adds component by component into a clone of one, leaving both operands
                // unchanged.
                Orbit       result  = one.Clone();
                result.IncreaseBy(two);
                return result;
            }
            #endregion

            #region Gravity Functions
			/// <summary>
			/// Gravitational parameter, equatorial radius and second zonal harmonic coefficient
			/// used by the derivative functions.
			/// </summary>
			public static double 	Gravity 	= 398600.44;	// km^3 s^-2
			public static double	Radius		= 6378.136;		// km
			public static double	C20			= -1082.63e-6;

            /// <summary>
            /// Absolute frame orbit derivative formula
            /// </summary>
            public static Orbit Absolute(Orbit o, ECEF accel)
            {
                // GM here is already divided by r squared, so it is the central acceleration
                // magnitude and not the gravitational parameter.
                double              r2      = (o.x * o.x) + (o.y * o.y) + (o.z * o.z);
                double              r       = Math.Sqrt(r2);
                double              GM      = Gravity / r2;

                double              _a      = Radius / r;
                double              a2      = _a * _a;

                Orbit       dot     = new Orbit();

                // The derivative of position is the current velocity.
                dot.x               = o.xDot;
                dot.y               = o.yDot;
                dot.z               = o.zDot;

                double              cx      = o.x / r;
                double              cy      = o.y / r;
                double              cz      = o.z / r;

                double              cz2     = cz * cz;

                // Common factor of the second-zonal-harmonic term: 1.5 times C20 times GM times
                // (Radius/r) squared.
                double              mul     = 1.5 * C20 * GM * a2;

                dot.xDot            = - GM * cx + mul * cx * ( 1.0 - 5.0 * cz2 ) + accel.X ;
                dot.yDot            = - GM * cy + mul * cy * ( 1.0 - 5.0 * cz2 ) + accel.Y ;
                // The z axis uses (3 - 5cz²) where x and y use (1 - 5cz²), as the zonal term
                // needs.
                dot.zDot            = - GM * cz + mul * cz * ( 3.0 - 5.0 * cz2 ) + accel.Z ;

                return dot;
            }
            

            /// <summary>
            /// Orbit derivative in rotating frame.
            /// </summary>
            public static Orbit Rotating(Orbit o, ECEF accel)
            {
                double              r2      = (o.x * o.x) + (o.y * o.y) + (o.z * o.z);
                double              r       = Math.Sqrt(r2);
                double              GM      = Gravity / r2;
                double              _a      = Radius / r;
                double              a2      = _a * _a;
				

                Orbit       dot     = new Orbit();

                dot.x               = o.xDot;
                dot.y               = o.yDot;
                dot.z               = o.zDot;

                double              cx      = o.x / r;
                double              cy      = o.y / r;
                double              cz      = o.z / r;

                double              cz2     = cz * cz;

                double              mul     = 1.5 * C20 * GM * a2;

                double              Oe      = EarthRate.AsRadian.Value;
                double              Oe2     = Oe * Oe;
                // Centrifugal (Oe² times position) and Coriolis (2·Oe times velocity) terms of the
                // rotating frame; z receives neither.
                double              cox     = Oe2 * o.x + 2.0 * Oe * o.yDot;
                double              coy     = Oe2 * o.y - 2.0 * Oe * o.xDot;

                dot.xDot            = - GM * cx + mul * cx * ( 1.0 - 5.0 * cz2 ) + accel.X + cox ;
                dot.yDot            = - GM * cy + mul * cy * ( 1.0 - 5.0 * cz2 ) + accel.Y + coy ;
                dot.zDot            = - GM * cz + mul * cz * ( 3.0 - 5.0 * cz2 ) + accel.Z ;
                return dot;
            }
            #endregion

            #region Integration
            /// <summary>
            /// Signature shared by Absolute and Rotating so that Integrate can use either force
            /// model.
            /// </summary>
            public delegate Orbit Function(Orbit o, ECEF accel);

            public void Integrate(double dt, double step, ECEF accel, Orbit result)
            {
                // Uses the rotating-frame model by default.
                Integrate(dt, step, accel, result, new Function(Rotating));
            }

            public void Integrate(double dt, double step, ECEF accel, Orbit result,
                    Function f)
            {
                // Integration works on a clone, so this orbit is left unchanged.
                Orbit       current     = Clone();

                if (dt >= 0.0)
                {
                    // Full steps are taken first, then the remainder; for example, dt = 150 with
                    // step 60 gives two 60-second steps and then one of 30, and dt = 0 takes no
                    // step.
                    while (dt >= step)
                    {
                        current = current.Integrate(step, accel, f);
                        dt      = dt - step;
                    }
                    if (dt > 0.0)
                    {
                        current = current.Integrate(dt, accel, f);
                    }
                }
                else
                {
                    // Mirrors the forward case; for example, dt = -150 gives two steps of -60 and
                    // then one of -30.
                    while (dt <= - step)
                    {
                        current = current.Integrate(- step, accel, f);
                        dt      = dt + step;
                    }

                    if (dt < 0.0)
                    {
                        current = current.Integrate(dt, accel, f);
                    }

                }

                // With a null result the propagated state is computed and then discarded.
                if (result != null)
                {
                    result.Copy(current);
                }
            }

            /// <summary>
            /// One classical fourth-order Runge-Kutta step of the given length, which may be
            /// negative, returned as a new orbit.
            /// </summary>
            public Orbit Integrate(double step, ECEF accel, Function f)
            {
                Orbit       o1      = this.Clone();

                Orbit       k1      = f(o1, accel);
                Orbit       k2      = f(o1 + step/2.0 * k1, accel);
                Orbit       k3      = f(o1 + step/2.0 * k2, accel);
                Orbit       k4      = f(o1 + step *k3, accel);

                // Weights the four slopes 1, 2, 2, 1 and divides by 6.
                return o1  + step/6.0 * (k1 + 2.0 * k2 + 2.0 * k3 + k4);
            }

            #endregion

            #region PrivateMembers
            /// <summary>
            /// Scales all six components in place; the * operator applies it to a clone.
            /// </summary>
            public void ScaleBy(double factor)
            {
                x               *= factor;
                y               *= factor;
                z               *= factor;

                xDot            *= factor;
                yDot            *= factor;
                zDot            *= factor;
            }
            /// <summary>
            /// Adds all six components of o in place; the + operator applies it to a clone.
            /// </summary>
            public void IncreaseBy(Orbit o)
            {
                x               += o.x;
                y               += o.y;
                z               += o.z;

                xDot            += o.xDot;
                yDot            += o.yDot;
                zDot            += o.zDot;
            }
            #endregion
        }
        #endregion
    }
}
