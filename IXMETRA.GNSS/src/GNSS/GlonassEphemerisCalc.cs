using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// There are circumstances when a GlonassEphemeris calculator is needed that can use the GLONASS Almanacs.
	/// For example, at start-up, before satellite almanac data has been collected.
	/// In these circumstances, an object of type GlonassEphemerisCalc may be used and the GlonassEphemeris
	/// calculator passed to the constructor.
	/// The GlonassEphemerisCalc object will report CalculationAvailable() according to the state of the GlonassEphemeris.
	/// </summary>
	public class GlonassEphemerisCalc 
	{
		/// <summary>
		/// Every public operation is forwarded to this calculator. The default one is an empty
		/// GlonassEphemeris, and its CalculationAvailable stays false until an ephemeris has been
		/// added.
		/// </summary>
		private IGlonassCalculator	implementation;

		/// <summary>
		/// Create a GlonassEphemerisCalc object.
		/// If the constructor without arguments is used, a default GlonassEphemeris is created.
		/// </summary>
		public GlonassEphemerisCalc() 
		{
			implementation = new GlonassEphemeris();
		}

		/// <summary>
		/// Take input of a GlonassEphemeris calculator or derivative thereof.
		/// </summary>
		/// <param name="implement">The GlonassEphemeris calculator or derivative thereof to be used to obtain an orbit position on request.</param>
		public GlonassEphemerisCalc(IGlonassCalculator implement) 
		{
			// A null implement is stored as it is, so any later forwarded call fails with a
			// NullReferenceException.
			SetImplementation(implement);
		}

		/// <summary>
		/// Set this GlonassEphemerisCalc object to default state, discarding the GlonassEphemeris calculator it was using,
		/// and using a new default GlonassEphemeris thereafter.
		/// </summary>
		public void Reset() {
			implementation = new GlonassEphemeris();
		}

		/// <summary>
		/// Choose a GlonassEphemeris calculator or derivative thereof to be used to obtain an orbit position on request.
		/// </summary>
		/// <param name="implement">The GlonassEphemeris calculator or derivative thereof to be used to obtain an orbit position on request.</param>
		public void SetImplementation(IGlonassCalculator implement) 
		{
			implementation = implement;
		}

		/// <summary>
		/// Check whether the GlonassEphemeris, and hence this calculator, can make valid calculations.
		/// Simply forwards the request on to the GlonassEphemeris.
		/// </summary>
		/// <returns>True if a call to CalculatePosn() could return true.</returns>
		public bool CalculationAvailable() {
			return implementation.CalculationAvailable();
		}

		/// <summary>
		/// Obtain the position of an orbit at a given time.
		/// The orbit position will have corruptions removed.
		/// </summary>
		/// <param name="slot">The slot number of the satellite ephemeris whose orbit position is requested.</param>
		/// <param name="when">The time for which the orbit position is requested.</param>
		/// <param name="result">The end of a call to ParticularEphemeris.CalculatePosn() where the time of transmission was not known separately.</param>
		/// <returns>True if calculations were performed successfully, False otherwise.</returns>
		public bool CalculatePosn(Slot slot, GPSTime when, GlonassEphemeride.Result result) {
			return implementation.CalculatePosn(slot, when, result);
		}

		/// <summary>
		/// Obtain the position of an orbit at a given time.
		/// The orbit position will have corruptions removed.
		/// </summary>
		/// <param name="slot">The slot number of the satellite ephemeris whose orbit position is requested.</param>
		/// <param name="when">The time for which the orbit position is requested.</param>
		/// <param name="result">The end of a call to ParticularEphemeris.CalculatePosn() where the time of transmission was not known separately.</param>
		/// <returns>True if calculations were performed successfully, False otherwise.</returns>
		public bool CalculateSecondPosn(Slot slot, GPSTime when, GlonassEphemeride.Result result) {
			return implementation.CalculateSecondPosn(slot, when, result);
		}

		/// <summary>
		/// Determine whether an accurate calculation can be made for a given slot at time t(b).
		/// </summary>
		/// <param name="slot">The slot number of the space vehicle.</param>
		/// <param name="tb">Time of broadcast</param>
		/// <param name="isChange">True if the hour-on-the-hour update has recently occurred</param>
		/// <returns>True if the GlonassEphemeris.CanCalcWith() method returns True for that slot number.</returns>
		public bool CanCalcWith(Slot slot, int tb, bool isChange) {
			return implementation.CanCalcWith(slot, tb, isChange);
		}

		/// <summary>
		/// Obtain the position of an orbit at a given time, neglecting unhealthy orbits.
		/// Delegates to CalculatePosn() for the calculations, and checks for healthiness afterwards.
		/// </summary>
		/// <param name="slot">The slot number of the satellite ephemeris whose orbit position is requested</param>
		/// <param name="when">The time for which the orbit position is requested</param>
		/// <param name="result">The calculated orbit position</param>
		/// <returns>True if calculations were performed successfully, and the orbit is healthy, False otherwise</returns>
		public bool CalculateHealthyPosn(Slot slot, GPSTime when, ref GlonassEphemeride.Result result) {
			// Health is only known after a successful calculation, so a position that computes but
			// is unhealthy still returns false.
			GlonassEphemeride.Result localResult = new GlonassEphemeride.Result();
			if (!CalculatePosn(slot, when, localResult)) {
				return false;
			}
			if (!localResult.IsHealthy) {
				return false;
			}
			result = localResult;
			return true;
		}

		private static void CalculateRotation(ECEF where, double range) {
			// t is the signal travel time for this range. If range is in metres against a light
			// speed near 3e8 m/s, a range of 2e7 gives t of about 0.067 s.
			double	t = range / GlonassFrequency.Description.LightSpeed;
			// G is the angle the Earth turns during the travel time.
			Angle	G = (Angle)(t * GlonassEphemeride.EarthRate);
			double	cosG = G.Cos;
			double	sinG = G.Sin;
			ECEF	refer = new ECEF();
			// This rotates about the Z axis by G and leaves Z unchanged. When G is zero the
			// coordinates come out the same.
			refer.X = where.X * cosG + where.Y * sinG;
			refer.Y = -where.X * sinG + where.Y * cosG;
			refer.Z = where.Z;
			where.X = refer.X;
			where.Y = refer.Y;
			where.Z = refer.Z;
		}
	}
}
