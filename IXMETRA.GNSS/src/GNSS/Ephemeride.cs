using System;
using System.IO;

using IXMETRA.IO;

using IXMETRA.Coord;

namespace IXMETRA.GNSS {

	/// <summary>
	/// An interface for GPS Ephemerides.
	/// An extenion of IRegularClass, so conformers should have a static CreateDefault method.
	/// </summary>
	public interface IGPSEphemeride : IRegularClass<IGPSEphemeride>, ICloneable, IFlattenable {
		PRN PRN { get; set; }
		GPSTime ToA { get; set; }
		int IODE { get; set; }
		double Crs { get; set; }
		SAngle DeltaN { get; set; }
		SAngle M0 { get; set; }
		SAngle Cuc { get; set; }
		double E { get; set; }
		SAngle Cus { get; set; }
		double RootA { get; set; }
		GPSTime ToE { get; set; }
		SAngle Cic { get; set; }
		SAngle Omega0 { get; set; }
		SAngle Cis { get; set; }
		SAngle I0 { get; set; }
		double Crc { get; set; }
		SAngle Omega { get; set; }
		SAngle OmegaDot { get; set; }
		SAngle IDot { get; set; }
		int IODC { get; set; }
		double Tgd { get; set; }
		GPSTime ToC { get; set; }
		double Af2 { get; set; }
		double Af1 { get; set; }
		double Af0 { get; set; }
		byte URA { get; set; }
		byte Health { get; set; }
		byte FitInterval { get; set; }
		byte L2Codes { get; set; }
		bool HasL2PData { get; set; }
		int ASFlag { get; set; }
		int AlertFlag { get; set; }
		bool HasURA { get; }
		bool HasHealth { get; }
		bool HasFitInterval { get; }
		bool HasL2Codes { get; }
		bool HasASFlag { get; }
		bool HasAlertFlag { get; }
		GPSEphemerideICD ICD { get; set; }
		bool SetFromICD(GPSEphemerideICD icd);
	}

	public class GPSEphemeride : IGPSEphemeride {

		/// <summary>
		/// This is only the capacity reserved for Encode; it is not checked against the bytes
		/// actually written.
		/// </summary>
		public const int WriteBytesRequired = 200;                                                                  // if you change the flatten structure, this needs to be updated

		public class Result {
			private bool isValid;
			private ECEF posn;
			private double clock;
			private double groupDelay;
			private int iode;
			private bool isHealthy;

			public Result () {
				Init ();
				Reset ();
			}
			public void Init () {
				posn = new ECEF (0, 0, 0);
			}
			public void Reset () {
				isValid = false;
				posn.Reset ();
				clock = 0;
				groupDelay = 0;
				// -1 never matches a broadcast IODE, so IsOK stays false until a calculation
				// succeeds.
				iode = -1;
				isHealthy = false;
			}

			/// <summary>
			/// All three must hold: a valid calculation, made with the expected IODE, from a
			/// healthy satellite.
			/// </summary>
			public bool IsOK (int _iode) {
				return isValid && iode == _iode && isHealthy;
			}

			/// <summary>
			/// Is this Result container data valid?
			/// </summary>
			public bool IsValid {
				get { return isValid; }
				set { isValid = value; }
			}

			/// <summary>
			/// The ECEF satellite position at the time of calculation.
			/// </summary>
			public ECEF Posn {
				get { return posn; }
				set { posn = value; }
			}

			/// <summary>
			/// The SV clock offset from GPS time
			/// </summary>
			public double Clock {
				get { return clock; }
				set { clock = value; }
			}

			/// <summary>
			/// The time-group-delay, if provided in the <see cref="GPSEphemeride"/>. If not provided, it is set to zero.
			/// </summary>
			public double GroupDelay {
				get { return groupDelay; }
				set { groupDelay = value; }
			}

			/// <summary>
			/// The 'Issue of Data, Ephemeris'.
			/// </summary>
			public int IODE {
				get { return iode; }
				set { iode = value; }
			}

			public bool IsHealthy {
				get { return isHealthy; }
				set { isHealthy = value; }
			}
		}

		private const double Gravity		= 3.986004418E+14;													// [m^3/s^2] (WGS-84)
		private const double F				= -4.442807633E-10;													// [s+.5/m+.5]
		public const double GPSPi			=  3.1415926535898;													// IS-GPS-200D p98

		private	SAngle EarthRate			= SAngle.FromRadians (7.2921151467E-05);							// [rad/s] (IS-GPS-200D)

		private PRN prn;																						// GPS space vehicle identifier
		private GPSTime toa;																					// Time and date of applicability
		private	int iode;																						// Issue  of data (ephemeris)
		private double crs;																						// Amplitude of the sine harmonic correction term applied to the orbit radius (m)
		private SAngle deltaN;																					// Mean motion bias  (semicircle/sec)
		private SAngle m0;																						// Mean anomaly at reference time (semicircle)
		private SAngle cuc;																						// Amplitude of the cosine harmonic correction term applied to the argument of latitude (rad)
		private double e;																						// Eccentricity
		private SAngle cus;																						// Amplitude of the sine harmonic correction term applied to the argument of latitude (rad)
		private double rootA;																					// Square root of the semimajor axis (m^.5)
		private GPSTime toe;																					// Time of ephemeris (sec of GPS week from 0 hour Sunday)
		private SAngle cic;																						// Amplitude of the cosine harmonic correction term applied to the angle of inclination (rad)
		private SAngle omega0;																					// Longitude of ascending node of orbit plane at weekly epoch (semicircle)
		private SAngle cis;																						// Amplitude of the sine harmonic correction term applied to the angle of inclination (rad)
		private SAngle i0;																						// Inclination angle at reference time (semicircle)
		private double crc;																						// Amplitude of the cosine harmonic correction term applied to the orbit radius (m)
		private SAngle omega;																					// Argument of perigee (semicircle)												
		private SAngle omegaDot;																				// Rate of right ascension (semicircle/sec)
		private SAngle iDot;																					// Rate of inclination angle (semicircle/sec)
		private int iodc;																						// Issue of Data, Clock
		private GPSTime toc;																					// Time of clock epoch (sec of GPS week from 0 hour Sunday)
		private double tgd;																						// Estimated group delay differential (sec)
		private double af2;																						// Cluck drift rate correction coefficient (sec/sec/sec)
		private double af1;																						// Clock drift correction coefficient (sec/sec)
		private double af0;																						// Satellite clock time bias correction coefficient (sec)

		[Flags]
		public enum StatusFlags {
			None = 0x00,
			URA = 0x01,
			Health = 0x02,
			FitInterval = 0x04,
			L2Codes = 0x08,
			L2PData = 0x10,
			ASFlag = 0x20,
			AlertFlag = 0x40,
		}
		
		private StatusFlags flags;
		private byte ura;																						// SV user range accuracy index(0..15)
		private byte health;																					// Health bits of the health word of the SV.
		private byte fitInterval;																				// Fit interval flag
		private byte l2Codes;																					// L2 Codes
		private bool hasL2PData;																				// L2 PData flag
		private int asFlag;																						// Anti-Spoof flag
		private int alertFlag;																					// Alert flag

		// ---

		public GPSEphemeride () {
			Reset ();
		}
		public GPSEphemeride (IGPSEphemeride ephem) {
			// Reset runs first so any field Copy skips still starts from a known default.
			Reset ();
			Copy (ephem);
		}

		public bool IsValid {
			get {
				// Only the PRN decides validity; orbit values are not checked.
				return (PRN.IsNull == false);
			}
		}
			
		/// <summary>
		/// Reset the data members to default values.
		/// </summary>
		public void Reset () {
			prn = PRN.Null;
			iode = 0;
			crs = 0;
			deltaN = SAngle.Zero;
			m0 = SAngle.Zero;
			cuc = SAngle.Zero;
			e = 0;
			cus = SAngle.Zero;
			rootA = 0;
			toe = GPSTime.Zero;
			cic = SAngle.Zero;
			omega0 = SAngle.Zero;
			cis = SAngle.Zero;
			i0 = SAngle.Zero;
			crc = 0;
			omega = SAngle.Zero;
			omegaDot = SAngle.Zero;
			iDot = SAngle.Zero;
			iodc = 0;
			toa = GPSTime.Zero;
			toc = GPSTime.Zero;
			tgd = 0;
			af2 = 0;
			af1 = 0;
			af0 = 0;
			// Only flags are cleared here; the optional values themselves keep their previous
			// contents but read as absent.
			flags = StatusFlags.None;
		}

		public void SetToDefault () {
			Reset ();
		}
		public IGPSEphemeride CreateDefault () {
			return new GPSEphemeride ();
		}

		public void Copy (IGPSEphemeride ephem) {
			prn = ephem.PRN;
			toa = ephem.ToA;
			iode = ephem.IODE;
			crs = ephem.Crs;
			// Angles are copied through Set into the existing instances rather than by
			// reassignment.
			deltaN.Set (ephem.DeltaN);
			m0.Set (ephem.M0);
			cuc.Set (ephem.Cuc);
			e = ephem.E;
			cus.Set (ephem.Cus);
			rootA = ephem.RootA;
			toe = ephem.ToE;
			cic.Set (ephem.Cic);
			omega0.Set (ephem.Omega0);
			cis.Set (ephem.Cis);
			i0.Set (ephem.I0);
			crc = ephem.Crc;
			omega.Set (ephem.Omega);
			omegaDot.Set (ephem.OmegaDot);
			iDot.Set (ephem.IDot);
			iodc = ephem.IODC;
			toc = ephem.ToC;
			tgd = ephem.Tgd;
			af2 = ephem.Af2;
			af1 = ephem.Af1;
			af0 = ephem.Af0;
			ura = ephem.URA;
			health = ephem.Health;
			fitInterval = ephem.FitInterval;
			l2Codes = ephem.L2Codes;
			hasL2PData = ephem.HasL2PData;
			asFlag = ephem.ASFlag;
			alertFlag = ephem.AlertFlag;

			// Flags are rebuilt from the source's Has* values. The setters above are bypassed, so
			// a field copied with no flag stays marked absent.
			flags = StatusFlags.None;
			if (ephem.HasURA)
				flags |= StatusFlags.URA;
			if (ephem.HasHealth)
				flags |= StatusFlags.Health;
			if (ephem.HasFitInterval)
				flags |= StatusFlags.FitInterval;
			if (ephem.HasL2Codes)
				flags |= StatusFlags.L2Codes;
			if (ephem.HasL2PData)
				flags |= StatusFlags.L2PData;
			if (ephem.HasASFlag)
				flags |= StatusFlags.ASFlag;
			if (ephem.HasAlertFlag)
				flags |= StatusFlags.AlertFlag;
		}

		public IGPSEphemeride Clone () {
			return new GPSEphemeride (this);
		}
		object ICloneable.Clone () {
			return Clone ();
		}

		// ICD -----------------------------------

		public GPSEphemerideICD ICD {
			get {
				var icd = new GPSEphemerideICD ();
				SetICD (ref icd);
				return icd;
			}
			set {
				SetFromICD (value);
			}
		}

		public bool SetFromICD (GPSEphemerideICD icd) {
			// PRN and toa are not part of the broadcast data and are left unchanged.
			iode = icd.IODE;
			crs = icd.Crs * ICDDefinition.Crs.SF;
			deltaN = SAngle.FromRadians (icd.DeltaN * ICDDefinition.DeltaN.SF);
			m0 = SAngle.FromRadians (icd.M0 * ICDDefinition.M0.SF);
			cuc = SAngle.FromRadians (icd.Cuc * ICDDefinition.Cuc.SF);
			e = icd.E * ICDDefinition.E.SF;
			cus = SAngle.FromRadians (icd.Cus * ICDDefinition.Cus.SF);
			rootA = icd.RootA * ICDDefinition.RootA.SF;
			// Only the seconds of week are set; the week part of toe and toc is left as it was.
			toe.Seconds = icd.ToE * ICDDefinition.ToE.SF;
			cic = SAngle.FromRadians (icd.Cic * ICDDefinition.Cic.SF);
			omega0 = SAngle.FromRadians (icd.Omega0 * ICDDefinition.Omega0.SF);
			cis = SAngle.FromRadians (icd.Cis * ICDDefinition.Cis.SF);
			i0 = SAngle.FromRadians (icd.I0 * ICDDefinition.I0.SF);
			crc = icd.Crc * ICDDefinition.Crc.SF;
			omega = SAngle.FromRadians (icd.Omega * ICDDefinition.Omega.SF);
			omegaDot = SAngle.FromRadians (icd.OmegaDot * ICDDefinition.OmegaDot.SF);
			iDot = SAngle.FromRadians (icd.IDot * ICDDefinition.IDot.SF);
			iodc = icd.IODC;
			toc.Seconds = icd.ToC * ICDDefinition.ToC.SF;
			tgd = icd.Tgd * ICDDefinition.Tgd.SF;
			af2 = icd.Af2 * ICDDefinition.Af2.SF;
			af1 = icd.Af1 * ICDDefinition.Af1.SF;
			af0 = icd.Af0 * ICDDefinition.Af0.SF;

			// Optional fields are copied only when present. Assigning through the property setters
			// also sets the matching flag, so absent fields keep their earlier value and flag.
			if (icd.HasURA)
				URA = icd.URA;
			if (icd.HasHealth)
				Health = icd.Health;
			if (icd.HasFitInterval)
				FitInterval = icd.FitInterval;
			if (icd.HasL2Codes)
				L2Codes = icd.L2Codes;
			if (icd.HasHasL2PData)
				HasL2PData = icd.HasL2PData;
			if (icd.HasASFlag)
				ASFlag = icd.ASFlag;
			if (icd.HasAlertFlag)
				AlertFlag = icd.AlertFlag;

			return true;
		}

		public bool SetICD (ref GPSEphemerideICD icd) {
			icd.IODE = (byte) iode;
			// Each value is rounded to the nearest whole multiple of its scale factor and then
			// cast to the field width. A value outside that width does not saturate; the cast
			// wraps it.
			icd.Crs = (short) Number.ClosestInt (crs / ICDDefinition.Crs.SF);
			icd.DeltaN = (short) Number.ClosestInt (deltaN.AsRadian.Value / ICDDefinition.DeltaN.SF);
			icd.M0 = Number.ClosestInt (m0.AsRadian.Value / ICDDefinition.M0.SF);
			icd.Cuc = (short) Number.ClosestInt (cuc.AsRadian.Value / ICDDefinition.Cuc.SF);
			icd.E = (uint) Number.ClosestInt (e / ICDDefinition.E.SF);
			icd.Cus = (short) Number.ClosestInt (cus.AsRadian.Value / ICDDefinition.Cus.SF);
			icd.RootA = (uint) Number.ClosestInt (rootA / ICDDefinition.RootA.SF);
			icd.ToE = (ushort) Number.ClosestInt (toe.Seconds / ICDDefinition.ToE.SF);
			icd.Cic = (short) Number.ClosestInt (cic.AsRadian.Value / ICDDefinition.Cic.SF);
			icd.Omega0 = Number.ClosestInt (omega0.AsRadian.Value / ICDDefinition.Omega0.SF);
			icd.Cis = (short) Number.ClosestInt (cis.AsRadian.Value / ICDDefinition.Cis.SF);
			icd.I0 = Number.ClosestInt (i0.AsRadian.Value / ICDDefinition.I0.SF);
			icd.Crc = (short) Number.ClosestInt (crc / ICDDefinition.Crc.SF);
			icd.Omega = Number.ClosestInt (omega.AsRadian.Value / ICDDefinition.Omega.SF);
			icd.OmegaDot = Number.ClosestInt (omegaDot.AsRadian.Value / ICDDefinition.OmegaDot.SF);
			icd.IDot = (short) Number.ClosestInt (iDot.AsRadian.Value / ICDDefinition.IDot.SF);
			icd.IODC = (ushort) iodc;
			icd.Tgd = (sbyte) Number.ClosestInt (tgd / ICDDefinition.Tgd.SF);
			icd.ToC = (ushort) Number.ClosestInt (toc.Seconds / ICDDefinition.ToC.SF);
			icd.Af2 = (sbyte) Number.ClosestInt (af2 / ICDDefinition.Af2.SF);
			icd.Af1 = (short) Number.ClosestInt (af1 / ICDDefinition.Af1.SF);
			icd.Af0 = Number.ClosestInt (af0 / ICDDefinition.Af0.SF);

			if (HasURA)
				icd.URA = URA;
			if (HasHealth)
				icd.Health = Health;
			if (HasFitInterval)
				icd.FitInterval = FitInterval;
			if (HasL2Codes)
				icd.L2Codes = L2Codes;
			if (HasHasL2PData)
				icd.HasL2PData = HasL2PData;
			if (HasASFlag)
				icd.ASFlag = ASFlag;
			if (HasAlertFlag)
				icd.AlertFlag = AlertFlag;

			return true;
		}

		public bool IsTheSameAs (GPSEphemerideICD icd) {
			// This side is converted to broadcast form first so both are compared at the same
			// resolution.
			var its = new GPSEphemerideICD ();

			SetICD (ref its);
			return its.IsTheSameAs (icd);
		}

		public bool IsTheSameAs (GPSEphemeride ephem) {

			if ((prn != ephem.prn) || (iode != ephem.iode))
				return false;

			// The values are compared after quantising both sides to the broadcast encoding, so
			// differences below one scale step are ignored. This relies on GPSEphemerideICD
			// equality.
			if (ICD != ephem.ICD)
				return false;

			return true;
		}

		public static bool IsTheSameAs (IGPSEphemeride one, IGPSEphemeride two) {

			if ((one.PRN != two.PRN) || (one.IODE != two.IODE))
				return false;

			if (one.ICD != two.ICD)
				return false;

			return true;
		}

		// ICD -----------------------------------

		/// <summary>
		/// Attempt to calculate the ECEF position of the SV at the given GPS epoch.
		/// </summary>
		public bool CalculatePosn (GPSTime when, Result result) {
			result.Reset ();
			// Health is recorded before the age check, so a caller can see it even when the
			// calculation is refused.
			result.IsHealthy = IsHealty;

			//  -test if data is out of fit for the calculation
			if (IsTooOld (when)) {
				return false;
			}

			//  Step #1 - compute the satellite clock correction term (delta_tSV)
			double dTClock = (when - toc).TotalSeconds;

			// assign the answers to the return structure
			result.Clock = af0 + af1 * dTClock + af2 * dTClock * dTClock;
			result.GroupDelay = tgd;

			//  Step #2 - compute the semicircular_orbit_parameters
			double a = rootA * rootA;
			// Computed mean motion from Kepler's third law, sqrt(mu / a^3). With rootA = 5153.6, a
			// is about 2.656e7 m and n0 is about 1.46e-4 rad/s.
			SAngle n0 = SAngle.FromRadians (Math.Sqrt (Gravity / (a * a * a)));					// [rad/s]
			
			TimeSpan tk = when - toe;
			SAngle n = n0 + deltaN;																// [rad/s]
			SAngle Mk = MeanAnomaly (tk, n);

			SAngle Ek = EccentricAnomaly (Mk);
			double sinEk = Ek.Sin;
			double cosEk = Ek.Cos;

			// compute the relativistic correction term (delt_tr)
            double dTrelativity = F * e * rootA * sinEk;

			// update the clock corrections
			result.Clock += dTrelativity;

			// compute true anomaly
			double vy = Number.Root (1 - e * e) * sinEk;
			double vx = Ek.Cos - e;
			SAngle vk = SAngle.ArcTan (vy, vx);

			SAngle phik = vk + omega;
			SAngle phik2 = 2 * phik;
			double sinPhi2 = phik2.Sin;
			double cosPhi2 = phik2.Cos;
			// Second-harmonic corrections use twice the argument of latitude; duk, drk and dik
			// apply to latitude, radius and inclination respectively.
			SAngle duk = sinPhi2 * cus + cosPhi2 *cuc;
			double drk = sinPhi2 * crs + cosPhi2 * crc;
			SAngle dik = sinPhi2 * cis + cosPhi2 * cic;
			SAngle uk = phik + duk;

			double rk = a * (1 - e * cosEk) + drk;
			// Inclination drifts linearly with tk at the rate iDot, on top of the harmonic
			// correction dik.
			SAngle ik = i0 + dik  + (tk.TotalSeconds * iDot);

			// orbital plane position
			double xp = rk * uk.Cos;
			double yp = rk * uk.Sin;

			// Longitude of the ascending node corrected for earth rotation since the weekly epoch,
			// so the resulting position is earth-fixed rather than inertial.
			SAngle Ok = omega0 + (tk.TotalSeconds * (omegaDot - EarthRate)) - (EarthRate * toe.Seconds);
			
			double cosOk = Ok.Cos;
			double sinOk = Ok.Sin;
			double cosIk = ik.Cos;
			double sinIk = ik.Sin;

			result.Posn.X = (xp * cosOk) - (yp * sinOk * cosIk);
			result.Posn.Y = (xp * sinOk) + (yp * cosOk * cosIk);
			result.Posn.Z = yp * sinIk;

			result.IODE = iode;
			result.IsValid = true;

			return true;
		}

		private bool IsTooOld (GPSTime when) {
			// Age is measured against toc as a full time difference, so a week rollover between
			// them does not shift the result.
			var toeageseconds = (when - toc).TotalSeconds;														// In seconds

			// Without a fit interval flag the window is 7500 s either side of toc.
			var fit = 7500.0;																					// Default 2 hrs plus a margin

			if (HasFitInterval)																					// overridden !
				fit = ((double) CurveFitInterval / 2.0 * 3600.0) + 300.0;										

			if ((toeageseconds < -fit) || (toeageseconds > fit))												// is it too old ?
				return true;

			return false;
		}

		/// <summary>
		/// Calculate the Anomaly information.
		/// deltan: Mean motion difference from computed value
		/// m0: Mean anomaly at reference time
		/// tk: Time from ephemeris reference epoch
		/// </summary>
		private SAngle MeanAnomaly (TimeSpan tk, SAngle n) {
			var Mk = m0 + (tk.TotalSeconds * n);
			// Brings a negative mean anomaly up by one turn; larger values are not reduced.
			if (Mk.AsRadian.Value < 0)
				Mk += SAngle.FromRadians (2 * GPSPi);
			return Mk;
		}

		/// <summary>
		/// Solve Kepler's equation (Eccentric Anomaly) by iteration.
		/// </summary>
		private SAngle EccentricAnomaly (SAngle Mk) {
			// Newton iteration on E - e sin E = M, starting at pi. It stops when the residual
			// falls below 1e-15 rad or after 10 passes, and returns the last estimate even if it
			// has not converged.
			var delta = 100.0;
			SAngle update;
			SAngle Ekn = SAngle.FromRadians (GPSPi);

			var its = 0;
			do {
				update = Ekn - SAngle.FromRadians (e * Ekn.Sin);
				// Newton step: the residual divided by the derivative 1 - e cos E. This stays
				// positive while e < 1.
				Ekn += (Mk - update) / (1 - (e * Ekn.Cos));
				delta = (Mk - update).AsRadian.Value;
			}
			while ((Math.Abs (delta) > 1e-15) && (++its < 10));

			// Wraps a negative result into 0..2pi. Only a single turn is added, so values below
			// -2pi stay negative.
			if (Ekn.AsRadian.Value < 0)
				Ekn += SAngle.FromRadians (2 * GPSPi);

			return Ekn;
		}

		// ----------------------------------------

		/// <summary>
		/// The GPS PRN #1..32 of this SV
		/// </summary>
		public PRN PRN {
			get { return prn; }
			set { prn = value; }
		}

		/// <summary>
		/// The GPS Time of Applicability. NOTE: If you're reading from the ICD, this item is not part of the ICD per se.
		/// </summary>
		public GPSTime ToA {
			get { return toa; }
			set { toa = value; }
		}

		// ICD ----

		public int IODE {
			get { return iode; }
			set { iode = value; }
		}
		/// <summary>
		/// Amplitude of the sine harmonic correction term applied to the orbit radius (0..36 meters). 
		/// </summary>
		public double Crs {
			get { return crs; }
			set { crs = value; }
		}
		/// <summary>
		/// Mean motion difference from computed value (0..4.3 degrees/sec).
		/// </summary>
		public SAngle DeltaN {
			get { return deltaN; }
			set { deltaN = value; }
		}
		/// <summary>
		/// Mean anomally at reference time
		/// </summary>
		public SAngle M0 {
			get { return m0; }
			set { m0 = value; }
		}
		/// <summary>
		/// Amplitude of the cosine harmonic correction term applied to the argument of latitude (0..1.8 degrees)
		/// </summary>
		public SAngle Cuc {
			get { return cuc; }
			set { cuc = value; }
		}
		/// <summary>
		/// unitless (0 .. 0.06.)
		/// </summary>
		public double E {
			get { return e; }
			set { e = value; }
		}
		/// <summary>
		/// Amplitude of the sine harmonic correction term applied to the argument of latitude (0..1.8 degrees)
		/// </summary>
		public SAngle Cus {
			get { return cus; }
			set { cus = value; }
		}
		/// <summary>
		/// Square root of the semimajor axis (0..ish (8,192.0) m^1/2)
		/// </summary>
		public double RootA {
			get { return rootA; }
			set { rootA = value; }
		}
		/// <summary>
		/// Reference time ephemeris (GPS 0..7 days seconds)
		/// </summary>
		public GPSTime ToE {
			get { return toe; }
			set { toe = value; }
		}
		/// <summary>
		/// Amplitude of the cosine harmonic correction term applied to the angle of inclination (0 .. 0.0001 degrees)
		/// </summary>
		public SAngle Cic {
			get { return cic; }
			set { cic = value; }
		}
		/// <summary>
		/// Longitude of ascending node of the orbit plane at the weekly epoch (0..360 degrees)
		/// </summary>
		public SAngle Omega0 {
			get { return omega0; }
			set { omega0 = value; }
		}
		/// <summary>
		/// Amplitude of the sine harmonic correction term applied to the angle of inclination (0 .. 0.0001 degrees)
		/// </summary>
		public SAngle Cis {
			get { return cis; }
			set { cis = value; }
		}
		/// <summary>
		/// Inclination angle at reference time (0..90 degrees)
		/// </summary>
		public SAngle I0 {
			get { return i0; }
			set { i0 = value; }
		}
		/// <summary>
		/// Amplitude of the cosine harmonic correction term applied to the orbit radius (-367.0 .. 367.0)
		/// </summary>
		public double Crc {
			get { return crc; }
			set { crc = value; }
		}
		/// <summary>
		/// Argument of perigee (0..360 degrees)
		/// </summary>
		public SAngle Omega {
			get { return omega; }
			set { omega = value; }
		}
		/// <summary>
		/// Rate of change of right ascencion (-18 .. -17 degrees/sec)
		/// </summary>
		public SAngle OmegaDot {
			get { return omegaDot; }
			set { omegaDot = value; }
		}
		/// <summary>
		/// Rate of change of inclination angle (0 .. 31 degrees/sec)
		/// </summary>
		public SAngle IDot {
			get { return iDot; }
			set { iDot = value; }
		}
		/// <summary>
		/// Issue of data, SV clock
		/// </summary>
		public int IODC {
			get { return iodc; }
			set { iodc = value; }
		}
		/// <summary>
		/// Estimated group delay differential (-15.0 .. 15.0 m)
		/// </summary>
		public double Tgd {
			get { return tgd; }
			set { tgd = value; }
		}
		/// <summary>
		/// Clock data reference time (GPS time - 0..7 days seconds)
		/// </summary>
		public GPSTime ToC {
			get { return toc; }
			set { toc = value; }
		}
		/// <summary>
		/// Focus: satellite clock offset correction term (+1,073,741,824.0s ... -1,048,576)s
		/// </summary>
		public double Af2 {
			get { return af2; }
			set { af2 = value; }
		}
		/// <summary>
		/// Focus: satellite clock offset correction term (+536,870,912.0s ... -131,072)s
		/// </summary>
		public double Af1 {
			get { return af1; }
			set { af1 = value; }
		}
		/// <summary>
		/// Focus: satellite clock offset correction term (+536,870,912.0s ... -131,072)s
		/// </summary>
		public double Af0 {
			get { return af0; }
			set { af0 = value; }
		}

		private int IODCIndex {
			get {
				// A fit interval flag of 0 always selects the shortest entry, whatever the IODC.
				if (HasFitInterval && (FitInterval == 0))
					return 0;

				if ((iodc >= 0xf0) && (iodc <= 0xf7))
					return 2;
				if ((iodc >= 0xf8) && (iodc <= 0xff))
					return 3;
				if (iodc == 0x1F0)
					return 3;

				if ((iodc >= 0x1f1) && (iodc <= 0x1f7))
					return 4;
				if ((iodc >= 0x1f8) && (iodc <= 0x1fe))
					return 5;

				if ((iodc == 0x1ff) || ((iodc >= 0x2f0) && (iodc <= 0x2f4)))
					return 6;
				if ((iodc >= 0x2f5) && (iodc <= 0x2fb))
					return 7;

				if ((iodc >= 0x2fc) && (iodc <= 0x2ff))
					return 8;
				if ((iodc >= 0x3f0) && (iodc <= 0x3f2))
					return 8;

				if ((iodc >= 0x3f3) && (iodc <= 0x3fc))
					return 9;

				// Any IODC outside the listed ranges, with fit flag 1, uses index 1.
				return 1;
			}
		}
		/// <summary>
		/// IODC dependent curve fit interval in hours.
		/// </summary>
		public int CurveFitInterval {
			// The index comes from IODCIndex and is always 0..9, matching the ten-entry tables
			// below.
			get { return CurveFitIntervals [IODCIndex]; }
		}
		/// <summary>
		/// IODC dependent maximum number of days spanned (pg 152 IS-GPS-200E)
		/// </summary>
		public int MaxDaysSpanned {
			get { return MaxDaysSpannedValues [IODCIndex]; }
		}
		/// <summary>
		/// IODC dependent transmission interval in hours, if greater than zero.
		/// </summary>
		public int TransmissionInterval {
			get { return TransmissionIntervals [IODCIndex]; }
		}
		/// <summary>
		/// Is this satellite healthy ?
		/// </summary>
		public bool IsHealty {
			// Only zero counts as healthy, though HealthToDesc also reports values below 0x20 as
			// Healthy.
			get { return (health == 0x00); }
		}

		/// <summary>
		/// The SV User Range Accuracy (see ICD...)
		/// </summary>
		public byte URA {
			get { return ura; }
			set { ura = value; flags |= StatusFlags.URA; }
		}
		/// <summary>
		/// The SVs Health Message (see ICD...)
		/// </summary>
		public byte Health {
			get { return health; }
			set { health = value; flags |= StatusFlags.Health; }
		}
		/// <summary>
		/// The Fit Interval
		/// </summary>
		public byte FitInterval {
			get { return fitInterval; }
			set { fitInterval = value; flags |= StatusFlags.FitInterval; }
		}
		/// <summary>
		/// The L2 codes.
		/// </summary>
		public byte L2Codes {
			get { return l2Codes; }
			set { l2Codes = value; flags |= StatusFlags.L2Codes; }
		}
		/// <summary>
		/// The L2P Data state (On or Off).
		/// </summary>
		public bool HasL2PData {
			get { return hasL2PData; }
			set { hasL2PData = value; flags |= StatusFlags.L2PData; }
		}
		/// <summary>
		/// The AS Flag value.
		/// </summary>
		public int ASFlag {
			get { return asFlag; }
			set { asFlag = value; flags |= StatusFlags.ASFlag; }
		}
		/// <summary>
		/// The Alert Flag value.
		/// </summary>
		public int AlertFlag {
			get { return alertFlag; }
			set { alertFlag = value; flags |= StatusFlags.AlertFlag; }
		}

		public bool HasURA {
			get { return (flags & StatusFlags.URA) == StatusFlags.URA; }
		}
		public bool HasHealth {
			get { return (flags & StatusFlags.Health) == StatusFlags.Health; }
		}
		public bool HasFitInterval {
			get { return (flags & StatusFlags.FitInterval) == StatusFlags.FitInterval; }
		}
		public bool HasL2Codes {
			get { return (flags & StatusFlags.L2Codes) == StatusFlags.L2Codes; }
		}
		public bool HasHasL2PData {
			get { return (flags & StatusFlags.L2PData) == StatusFlags.L2PData; }
		}
		public bool HasASFlag {
			get { return (flags & StatusFlags.ASFlag) == StatusFlags.ASFlag; }
		}
		public bool HasAlertFlag {
			get { return (flags & StatusFlags.AlertFlag) == StatusFlags.AlertFlag; }
		}

		public double Accuracy {
			get {
				if (HasURA == false)
					return -1;
				// URA 15 maps to -1, the same value returned when no URA is present.
				return URAToAccuracy (ura);
			}
		}

		public string AccuracyDesc {
			get {
				if (HasURA == false)
					return string.Empty;
				if (ura == 0x00)
					return string.Format ("URA ≤ {0:0.00} ", URAToAccuracy (ura));
				if (ura == 0x0f)
					return string.Empty;
				// Describes the range as lying between the previous index's accuracy and this
				// one's. For example, URA 2 gives "3.40 < URA ≤ 4.85".
				return string.Format ("{0:0.00} < URA ≤  {1:0.00} ", URAToAccuracy (ura - 1), URAToAccuracy (ura));
			}
		}
		public string HealthDesc {
			get {
				if (HasHealth == false)
					return string.Empty;
				return HealthToDesc (health);
			}
		}
		public string FitIntervalDesc {
			get {
				// Unlike the other descriptions, this does not check HasFitInterval.
				return FitIntervalToDesc (fitInterval);
			}
		}
		public string CurveFitDesc {
			get {
				return string.Format ("< {0} hours", CurveFitInterval);
			}
		}
		public string L2CodesDesc {
			get {
				if (HasL2Codes == false)
					return string.Empty;
				return L2CodesToDesc (l2Codes);
			}
		}
		public string HasL2PDataDesc {
			get {
				if (HasHasL2PData == false)
					return string.Empty;
				return HasL2PDataToDesc (hasL2PData);
			}
		}
		public string ASDesc {
			get {
				if (HasASFlag == false)
					return string.Empty;
				return ASFlagToDesc (asFlag);
			}
		}
		public string AlertDesc {
			get {
				if (HasAlertFlag == false)
					return string.Empty;
				return AlertToDesc (alertFlag);
			}
		}

		// --------------------------------------

		public static double URAToAccuracy (int ura) {
			switch (ura) {
				case 0x00: return 2.4;
				case 0x01: return 3.4;
				case 0x02: return 4.85;
				case 0x03: return 6.85;
				case 0x04: return 9.65;
				case 0x05: return 13.65;
				case 0x06: return 24.0;
				case 0x07: return 48.0;
				case 0x08: return 96.0;
				case 0x09: return 192.0;
				case 0x0a: return 384.0;
				case 0x0b: return 768.0;
				case 0x0c: return 1536.0;
				case 0x0d: return 3072.0;
				case 0x0e: return 6144.0;
			}
			return -1;
		}
		public static string HealthToDesc (int health) {
			if (health < 0x20)
				return "Healthy";

			if (health < 0x40)
				return HealthMessage [health - 0x20];																// Refer to ICD !

			return "Unhealthy";
		}
		public static string FitIntervalToDesc (int fitInterval) {
			switch (fitInterval) {
				case 0: return "4 Hours";
				case 1: return "> 4 Hours";
			}
			return string.Empty;
		}
		public static string L2CodesToDesc (int l2Code) {
			if (l2Code == 0x00)
				return "Reserved";
			if (l2Code == 0x01)
				return "P Code ON";
			if (l2Code == 0x10)
				return "C/A code ON";
			return string.Empty;
		}
		public string HasL2PDataToDesc (bool hasL2PCode) {
			if (hasL2PCode == true)
				return "On";
			else
				return "Off";
		}
		public static string ASFlagToDesc (int asFlag) {
			if (asFlag == 0x00)
				return "AS OFF";
			if (asFlag == 0x01)
				return "AS ON";
			return string.Empty;
		}
		public static string AlertToDesc (int alertFlag) {
			if (alertFlag == 0x00)
				return "Worse Then Indicated";
			return string.Empty;
		}

		private static string[] HealthMessage = new string[] {
			"All Signals OK",																					// 20
			"All Signals Weak",
			"All Signals Dead",
			"All Signals Have No Data Modulation",
			"L1 P Signal Weak",																					// 24
			"L1 P Signal Dead",
			"L1 P Signal Has No Data Modulation", 
			"L2 P Signal Weak",
			"L2 P Signal Dead",
			"L2 P Signal Has No Data Modulation",
			"L1 C Signal Weak",
			"L1 C Signal Dead",
			"L1 C Signal Has No Data Modulation",
			"L2 C Signal Weak",
			"L2 C Signal Dead",
			"L2 C Signal Has No Data Modulation",
			"L1 & L2 P Signal Weak",
			"L1 & L2 P Signal Dead",
			"L1 & L2 P Signal Has No Data Modulation",
			"L1 & L2 C Signal Weak",
			"L1 & L2 C Signal Dead",
			"L1 & L2 C Signal Has No Data Modulation",
			"L1 Signal Weak",
			"L1 Signal Dead",
			"L1 Signal Has No Data Modulation",
			"L2 Signal Weak",
			"L2 Signal Dead",
			"L2 Signal Has No Data Modulation",
			"SV Is Temporarily Out",
			"SV Will Be Temporarily Out",
			"Spare",
			"Unhealthy",
		};

		/// <summary>
		/// These three tables are indexed together by IODCIndex and must all keep ten entries.
		/// </summary>
		private static int[] CurveFitIntervals = new int[] { 4, 6, 8, 14, 26, 50, 74, 98, 122, 146 };
		private static int[] MaxDaysSpannedValues = new int[] { 1, 14, 16, 20, 27, 41, 59, 87, 122, 182 };
		private static int[] TransmissionIntervals = new int[] { 2, 4, 6, 12, 24, 48, 72, 96, 120, 144 };

		// -----------------------------------

		public override string ToString () {
			return string.Format ("PRN{0:00} ({1:000})", prn.Value, iode);
		}

		// -----------------------------------

		/// <summary>
		/// Flattenable interface definition.
		/// </summary>
		public int BytesRequired {
			get {
				return WriteBytesRequired;
			}
		}

		/// <summary>
		/// Read and extract the data from the given source bytes, using the IBinaryReader interface
		/// Flattenable interface method.
		/// </summary>
		public bool Decode (Bytes bytes) {
			Stream br = new BytesReader (bytes);
			var reader = new OrderedBinaryReader (br, ByteOrder.PC);
			return ReadFrom (reader);
		}
		/// <summary>
		/// Encode the contents of the instance into the IBinaryWriter interface, returning the bytes written.
		/// Flattenable interface method.
		/// </summary>
		public Bytes Encode () {
			Bytes bytes = new Bytes ();
			bytes.Capacity = BytesRequired;
			Stream wr = new BytesWriter (bytes);
			var writer = new OrderedBinaryWriter (wr, ByteOrder.PC);
			WriteTo (writer);
			return bytes;
		}

		/// <summary>
		/// Interface IBinaryReader method. Future use primarily for passing raw (radio data) bytes to GPS.
		/// </summary>
		public bool ReadFrom (BinaryReader reader) {

			try {

				short _prn = reader.ReadInt16 ();
				prn = new PRN (_prn);
				toa.ReadFrom (reader);
				iode = reader.ReadInt32 ();
				toe.Seconds = reader.ReadDouble ();
				rootA = reader.ReadDouble ();
				e = reader.ReadDouble ();
				m0 = SAngle.FromDegrees (reader.ReadDouble ());
				omega0 = SAngle.FromDegrees (reader.ReadDouble ());
				i0 = SAngle.FromDegrees (reader.ReadDouble ());
				omega = SAngle.FromDegrees (reader.ReadDouble ());
				deltaN = SAngle.FromDegrees (reader.ReadDouble ());
				omegaDot = SAngle.FromDegrees (reader.ReadDouble ());
				iDot = SAngle.FromDegrees (reader.ReadDouble ());
				crc = reader.ReadDouble ();
				crs = reader.ReadDouble ();
				cuc = SAngle.FromDegrees (reader.ReadDouble ());
				cus = SAngle.FromDegrees (reader.ReadDouble ());
				cic = SAngle.FromDegrees (reader.ReadDouble ());
				cis = SAngle.FromDegrees (reader.ReadDouble ());
				iodc = reader.ReadInt32 ();
				toc.Seconds = reader.ReadDouble ();
				tgd = reader.ReadDouble ();
				af2 = reader.ReadDouble ();
				af1 = reader.ReadDouble ();
				af0 = reader.ReadDouble ();
				var fitint = 0;
				// Status flags are read as stored, so the Has* checks reflect what was set when
				// the bytes were written, not which fields were read here.
				flags = (StatusFlags) reader.ReadInt32 ();
				ura = (byte) reader.ReadInt32 ();
				health = (byte) reader.ReadInt32 ();
				fitint = reader.ReadInt32 ();
				l2Codes = (byte) reader.ReadChar ();
				hasL2PData = reader.ReadBoolean ();
				asFlag = reader.ReadInt32 ();
				alertFlag = reader.ReadInt32 ();
				// The stream stores the curve fit interval in hours, not the raw flag: 4 hours
				// maps back to flag 0 and any other value to 1. For example, a stored 6 becomes
				// flag 1.
				fitInterval = (byte) (fitint == 4 ? 0x00 : 0x01);

				// Must run after toa, toe and toc are all read, because toe and toc are
				// re-anchored to the week nearest toa.
				ResolveWeeksFromToA ();

			}
			catch (Exception) {
				return false;
			}

			return true;
		}
		/// <summary>
		/// Interface IBinaryWriter method. Future use primarily for passing raw (radio data) bytes to GPS.
		/// </summary>
		public void WriteTo (BinaryWriter writer) {
			// Field order and types here define the flattened layout and must match ReadFrom
			// exactly. Changing either also means updating WriteBytesRequired.
			writer.Write ((short) prn.Value);
			toa.WriteTo (writer);
			writer.Write (iode);
			writer.Write ((double) toe.Seconds);
			writer.Write (rootA);
			writer.Write (e);
			writer.Write ((double) m0.AsDegree.Value);
			writer.Write ((double) omega0.AsDegree.Value);
			writer.Write ((double) i0.AsDegree.Value);
			writer.Write ((double) omega.AsDegree.Value);
			writer.Write ((double) deltaN.AsDegree.Value);
			writer.Write ((double) omegaDot.AsDegree.Value);
			writer.Write ((double) iDot.AsDegree.Value);
			writer.Write (crc);
			writer.Write (crs);
			writer.Write ((double) cuc.AsDegree.Value);
			writer.Write ((double) cus.AsDegree.Value);
			writer.Write ((double) cic.AsDegree.Value);
			writer.Write ((double) cis.AsDegree.Value);
			writer.Write (iodc);
			writer.Write ((double) toc.Seconds);
			writer.Write (tgd);
			writer.Write (af2);
			writer.Write (af1);
			writer.Write (af0);
			writer.Write ((Int32) flags);
			writer.Write ((Int32) ura);
			writer.Write ((Int32) health);
			// Writes the curve fit interval in hours rather than fitInterval; ReadFrom turns it
			// back into a flag, so the byte layout of both methods must stay in step.
			writer.Write (CurveFitInterval);
			// l2Codes is a byte and is written as one byte, while ReadFrom reads it with ReadChar;
			// the two must be kept matched if the field type changes.
			writer.Write (l2Codes);
			writer.Write (hasL2PData);
			writer.Write (asFlag);
			writer.Write (alertFlag);
		}

		/// <summary>
		/// When restoring from a flattened data set, the week number information for the toa, toc and toe
		/// will be at that time, current, and producing relative error. This will generate an error of the
		/// order of a week (+/-) if left uncorrected by this function.
		/// </summary>
		public void ResolveWeeksFromToA () {
			// Only the seconds of week are kept for toe and toc, so the week is taken from toa.
			// Without this the result can be off by about a week.
			toe.Copy (toa.GetClosest (toe.Seconds));
			toc.Copy (toa.GetClosest (toc.Seconds));
		}
	}
}
