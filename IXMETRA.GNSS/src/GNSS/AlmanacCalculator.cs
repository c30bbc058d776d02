/*
 * Gives almanac-based satellite positions, ionosphere delay, UTC conversion and Glonass scale
 * factors through an Almanac that may be absent. Every query first checks IsValid, which only
 * tests that an almanac is set, and without one returns false or null with defaults: clock 0,
 * delay 0 and scale factor 1. All position overloads go through the virtual SVPosn and
 * GlonassSVPosn, so a subclass that overrides those changes every position call. The almanac is
 * held by reference, so later changes to it show up here.
 */
using System;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
	public class AlmanacCalculator
	{
		private Almanac almanac;

		public AlmanacCalculator()
		{
			almanac = null;
		}

		public AlmanacCalculator(Almanac _almanac)
		{
			this.almanac = _almanac;
		}

		public void SetAlmanac(Almanac _almanac)
		{
			this.almanac = _almanac;
		}

		public bool CalculatePosn(PRN prn, GPSTime when, ECEF _where)
		{
			// Overload for callers that don't need the clock term; the value is discarded.
			double clock = 0.0;
			return SVPosn(prn,when,_where,out clock);
		}

		public bool CalculatePosn(PRN prn, GPSTime when, ECEF _where, out double clock)
		{
			return SVPosn(prn,when,_where,out clock);
		}

		public bool CalculatePosn(Slot slot, GPSTime when, ECEF _where)
		{
			double clock = 0.0;
			return GlonassSVPosn(slot,when,_where,out clock);
		}

		public bool CalculatePosn(Slot slot, GPSTime when, ECEF _where, out double clock)
		{
			return GlonassSVPosn(slot,when,_where,out clock);
		}

		public bool CalculateIonoDelay(GPSTime when, Latitude phi, Longitude lambda, SAngle elevation, SAngle azimuth, out double delay)
		{
			if (this.IsValid == false)
			{
				delay = 0.0;
				return false;
			}

			return this.almanac.CalculateIonoDelay(when, phi, lambda, elevation, azimuth, out delay);
		}

		public bool CalcUTC(GPSTime when, ref DateTime utc)
		{
			if (this.IsValid == false)
				return false;
			return this.almanac.CalcUTC(when, ref utc);
		}

		public bool CalcUTCShort(GPSTime when, ref DateTime utc)
		{
			if (this.IsValid == false)
				return false;
			return this.almanac.CalcUTCShort(when, ref utc);
		}

		public virtual bool SVPosn(PRN prn, GPSTime when, ECEF _where, out double clock)
		{
			clock = 0.0;
			if (this.IsValid == false)
				return false;
			return this.almanac.CalculatePosn(prn,when,_where,out clock);
		}

		public virtual bool GlonassSVPosn(Slot slot, GPSTime when, ECEF _where, out double clock)
		{
			clock = 0.0;
			if (this.IsValid == false)
				return false;
			return this.almanac.CalculatePosn(slot,when,_where,out clock);
		}

		public virtual bool GetGlonassIonoSF(Slot slot, out double sf)
		{
			if (this.IsValid == false)
			{
				sf = 1.0;
				return false;
			}
			return this.almanac.GetGlonassIonoSF(slot,out sf);
		}

		public bool IsValid
		{
			get { return this.almanac != null; }
		}

		/// <summary>
		/// Builds a snapshot of every GPS SV in the almanac at one time. An SV whose position can't
		/// be computed is left out, so the result's NmrSV may be smaller than the almanac's count.
		/// </summary>
		public AlmanacConstellation CalculateConstellation(GPSTime time)
		{
			if (this.IsValid == false)
				return null;
			AlmanacConstellation constellation = new AlmanacConstellation(time);
			int n = almanac.NmrGPSSV;
			for (int i = 0; i < n; i++)
			{
				IAlmanacGPSSV sv = almanac.GetGPSSV(i);
				ECEF posn = new ECEF();
				double clock;
				if (sv.CalculatePosn(time,posn,out clock))
					constellation.Add(sv.PRN,posn,clock);
			}
			return constellation;
		}
	}
}
