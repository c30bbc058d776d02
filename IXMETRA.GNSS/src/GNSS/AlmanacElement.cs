/*
 * Names one part of an almanac: a GPS satellite by PRN, a Glonass satellite by slot, an ionosphere
 * model, UTC parameters, or a type that carries no value, such as All. Each constructor sets the
 * type and at most one payload field, and the other fields keep their default values. PRN, Slot,
 * Iono and UTC are therefore only meaningful when the matching type test is true.
 */
using System;
using System.Text;

namespace IXMETRA.GNSS
{
	public class AlmanacElement
	{
		private AlmanacElementType type;
		private PRN prn;
		private Slot slot;
		private IGPSIono iono;
		private UTC utc;

		public AlmanacElement(PRN _prn)
		{
			this.prn = _prn;
			this.type = AlmanacElementType.GPSSV;
		}
		public AlmanacElement(Slot _slot)
		{
			this.slot = _slot;
			this.type = AlmanacElementType.GlonassSV;
		}
		public AlmanacElement(IGPSIono _iono)
		{
			this.iono = _iono;
			this.type = AlmanacElementType.Iono;
		}
		public AlmanacElement(UTC _utc)
		{
			this.utc = _utc;
			this.type = AlmanacElementType.UTC;
		}
		public AlmanacElement(AlmanacElementType _type)
		{
			this.type = _type;
			// Only types without a payload are allowed here; types that need a
			// PRN, slot, iono or UTC value must use their own constructor.
			if (type == AlmanacElementType.GPSSV || type == AlmanacElementType.GlonassSV || type == AlmanacElementType.UTC || type == AlmanacElementType.Iono)
				throw new ArgumentException(string.Format("Cannot accept {0} in this constructor",type));
		}

		public bool IsAll
		{
			get
			{
				return this.type == AlmanacElementType.All;
			}
		}
		public bool IsIono
		{
			get
			{
				return this.type == AlmanacElementType.Iono;
			}
		}
		public bool IsUTC
		{
			get
			{
				return this.type == AlmanacElementType.UTC;
			}
		}
		public bool IsGPS
		{
			get
			{
				return this.type == AlmanacElementType.GPSSV;
			}
		}
		public bool IsGlonass
		{
			get
			{
				return this.type == AlmanacElementType.GlonassSV;
			}
		}
		public PRN PRN
		{
			get { return this.prn; }
		}
		public Slot Slot
		{
			get { return this.slot; }
		}
		public IGPSIono Iono
		{
			get
			{
				return this.iono;
			}
		}
		public UTC UTC
		{
			get
			{
				return this.utc;
			}
		}

		/// <summary>
		/// GPS and Glonass elements show their key, e.g. "GPS PRN " followed by the PRN; any other
		/// type prints only its type name.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			if (this.IsGPS)
				sb.Append(string.Format("GPS PRN {0}",this.prn));
			else if (this.IsGlonass)
				sb.Append(string.Format("Glonass Slot {0}",this.slot));
			else
			{
				sb.Append(
					string.Format(
						"{0}",this.type));
			}

			return sb.ToString();
		}
	}
}
