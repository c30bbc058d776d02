/*
 * Holds one combined almanac made of four parts: a GPS satellite set, the GPS ionosphere model,
 * the UTC parameters and a Glonass satellite set. Reset, Copy, BytesRequired, WriteTo and ReadFrom
 * all walk those parts in that same fixed order, so the binary layout depends on the four staying
 * in step. Reading an almanac or accepting newer UTC data also pushes the leap-second values into
 * the static GPSTime settings, which makes this class a writer of process-wide time state.
 * Position, delay and UTC queries are passed on to the matching part.
 */
using System;
using System.IO;
using System.Text;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
	public class Almanac : IAlmanac
	{
		private AlmanacGPSSVSet gpsSV;
		private GPSIono iono;
		private UTC utc;
		private AlmanacGlonassSVSet gloSV;

		public Almanac()
		{
			Init();
		}

		public Almanac(Almanac almanac)
		{
			Init();
			// Init must run first because Copy writes into the part objects this almanac already
			// holds rather than assigning new ones.
			Copy(almanac);
		}

		private void Init()
		{
			this.gpsSV = new AlmanacGPSSVSet();
			this.iono = new GPSIono();
			this.utc = new UTC();
			this.gloSV = new AlmanacGlonassSVSet();
		}

		public void Reset()
		{
			gpsSV.Clear();
			iono.SetToDefault();
			utc.Reset();
			gloSV.Clear();
		}

		public void SetToDefault()
		{
			this.Reset();
		}

		public void Copy(IAlmanac almanac)
		{
			gpsSV.Copy(almanac.SV);
			iono.Copy(almanac.Iono);
			utc.Copy(almanac.UTC);
			gloSV.Copy(almanac.GloSV);
		}

		public IAlmanac CreateDefault()
		{
			return new Almanac();
		}

		public IAlmanac Clone()
		{
			return new Almanac(this);
		}

		object ICloneable.Clone()
		{
			return this.Clone();
		}

		public int BytesRequired
		{
			get
			{
				return gpsSV.BytesRequired + iono.BytesRequired + utc.BytesRequired + gloSV.BytesRequired;
			}
		}

		public bool Decode(IO.Bytes bytes)
		{
			Stream stream = new IO.BytesReader(bytes);
			IO.OrderedBinaryReader reader = new IO.OrderedBinaryReader(stream, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public IO.Bytes Encode()
		{
			IO.Bytes bytes = new IO.Bytes();
			bytes.Capacity = this.BytesRequired;
			Stream stream = new IO.BytesWriter(bytes);
			IO.OrderedBinaryWriter writer = new IO.OrderedBinaryWriter(stream, ByteOrder.PC);
			WriteTo(writer);
			return bytes;
		}

		public void WriteTo(BinaryWriter writer)
		{
			gpsSV.WriteTo(writer);
			iono.WriteTo(writer);
			utc.WriteTo(writer);
			gloSV.WriteTo(writer);
		}

		public bool ReadFrom(BinaryReader reader)
		{
			// Parts are read into a fresh almanac first, so a GPS or iono read failure returns
			// false with this almanac untouched; only after the reads does Copy replace the
			// current content.
			Almanac tmpAlmanac = new Almanac();
			if (tmpAlmanac.gpsSV.ReadFrom(reader) == false)
				return false;
			if (tmpAlmanac.iono.ReadFrom(reader) == false)
				return false;
			tmpAlmanac.utc.ReadFrom(reader);	// Don't care about invalid UTC
			// The Glonass read result is not checked either, so from here on only the GPS and iono
			// reads decide the return value.
			tmpAlmanac.gloSV.ReadFrom(reader);

			this.Copy(tmpAlmanac);

			// Uses the values just copied into utc: the leap-second reference time is built from
			// week WnLSF and a time of week of Dn * SecsInDay seconds.
			GPSTime.SetUTCParam(new GPSTime(utc.WnLSF,utc.Dn * GPSTime.SecsInDay),utc.DtLS,utc.DtLSF);
			return true;
		}

		public bool UpdateSV(IAlmanacGPSSV toAdd)
		{
			return gpsSV.UpdateSV(toAdd);
		}

		public bool UpdateIono(IGPSIono toUpdate)
		{
			// Only strictly newer data is taken: an update whose ToI equals or precedes the
			// current one returns false.
			if (toUpdate.ToI <= this.iono.ToI)
				return false;
			GPSIono newIono = toUpdate as GPSIono;
			if (newIono != null)
				this.iono = newIono;
			return true;
		}

		public bool UpdateUTC(UTC toUpdate)
		{
			// Same rule as for the iono: equal or older ToI is rejected and nothing changes.
			if (toUpdate.ToI <= this.utc.ToI)
				return false;
			this.utc = toUpdate;
			// Keeps the static GPSTime leap-second settings in step with the newly accepted UTC
			// parameters, as ReadFrom does.
			GPSTime.SetUTCParam(new GPSTime(this.utc.WnLSF,this.utc.Dn * GPSTime.SecsInDay),this.utc.DtLS,this.utc.DtLSF);
			return true;
		}

		public bool UpdateGlonassSV(IAlmanacGlonassSV toAdd)
		{
			return gloSV.UpdateGlonassSV(toAdd);
		}

		public bool CalculatePosn(PRN prn, GPSTime when, ECEF where, out double clock)
		{
			return gpsSV.CalculatePosn(prn, when, where, out clock);
		}

		public bool CalculatePosn(Slot slot, GPSTime when, ECEF where, out double clock)
		{
			return gloSV.CalculatePosn(slot, when, where, out clock);
		}

		public bool CalculateIonoDelay(GPSTime when, Latitude phi, Longitude lambda, SAngle elevation, SAngle azimuth, out double delay)
		{
			// Without a valid iono model the delay is set to zero, and the false return tells the
			// caller not to use it.
			if (iono.IsValid() == false)
			{
				delay = 0.0;
				return false;
			}

			delay = iono.CalculateDelay(when,phi,lambda,elevation,azimuth);
			return true;
		}

		public bool GetGlonassIonoSF(Slot slot, out double sf)
		{
			return gloSV.GetGlonassIonoSF(slot, out sf);
		}

		public bool CalcUTC(GPSTime when, ref DateTime utcTime)
		{
			// On invalid UTC data utcTime is left as the caller passed it; because it is a ref
			// parameter, this path need not assign it.
			if (utc.IsValid() == false)
				return false;
			
			utcTime = utc.CalcUTC(when);
			return true;
		}

		public bool CalcUTCShort(GPSTime when, ref DateTime utcTime)
		{
			if (utc.IsValid() == false)
				return false;
			
			utcTime = utc.CalcUTCShort(when);
			return true;
		}

		public bool ContainsGPSSV(PRN prn)
		{
			return gpsSV.Contains(prn);
		}

		public IAlmanacGPSSV FindGPSSV(PRN prn)
		{
			return gpsSV.Find(prn);
		}

		public bool ContainsGloSV(Slot slot)
		{
			return gloSV.Contains(slot);
		}

		public IAlmanacGlonassSV FindGloSV(Slot slot)
		{
			return gloSV.Find(slot);
		}

		/// <summary>
		/// Loads the default almanac from the local resources.
		/// </summary>
		public bool LoadDefault()
		{
			// Reads the almanac stored as a local resource; a missing resource returns false
			// without changing this almanac.
			Stream s = ResxReader.ReadLocalFile("Regular","StandardAlmanac");
			if (s == null)
				return false;

			BinaryReader reader = new IO.OrderedBinaryReader(s, ByteOrder.PC);
			return ReadFrom(reader);
		}

		public int NmrGPSSV
		{
			get
			{
				return gpsSV.NmrSV;
			}
		}


		public IAlmanacGPSSV GetGPSSV(int i)
		{
			return gpsSV[i];
		}

		public int NmrGlonassSV
		{
			get
			{
				return gloSV.NmrSV;
			}
		}


		public IAlmanacGlonassSV GetGlonassSV(int i)
		{
			return gloSV[i];
		}


		public IAlmanacGPSSVSet SV
		{
			get
			{
				return gpsSV;
			}
		}
		public GPSIono Iono
		{
			get
			{
				return iono;
			}
		}
		public UTC UTC
		{
			get
			{
				return utc;
			}
		}

		public IAlmanacGlonassSVSet GloSV
		{
			get
			{
				return gloSV;
			}
		}

		/// <summary>
		/// Lists the PRNs and slots held, e.g. two GPS SVs and one Glonass SV give "GPS: a b Glo:
		/// c", with each value in its own string form.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("GPS:");
			foreach (AlmanacGPSSV sv in gpsSV)
				sb.Append(string.Format(" {0}", sv.PRN));
			sb.Append(" Glo:");
			foreach (AlmanacGlonassSV sv in gloSV)
				sb.Append(string.Format(" {0}", sv.Slot));
			return sb.ToString();
		}
	}
}
