/*
 * Stores satellite positions and clock terms computed for one GPS time, as a list of PRN entries
 * kept in insertion order. Entries are looked up either by list index or by a linear PRN search
 * that returns the first match.
 */
using System.Collections.Generic;
using IXMETRA.Coord;

namespace IXMETRA.GNSS
{
	public class AlmanacConstellation
	{
		private GPSTime time;
		List<AlmanacConstellationSV> svs;

		public AlmanacConstellation()
		{
			svs = new List<AlmanacConstellationSV>();
		}

		public AlmanacConstellation(GPSTime _time)
		{
			this.time = _time;
			this.svs = new List<AlmanacConstellationSV>();
		}

		public void SetTime(GPSTime _time)
		{
			// Copies into the time object already held instead of replacing the reference.
			this.time.Copy(_time);
		}

		public void Reset()
		{
			this.svs.Clear();
		}

		public void Add(PRN prn, ECEF position)
		{
			Add(prn,position,0.0);
		}

		/// <summary>
		/// No duplicate check: adding a PRN twice keeps both entries, and lookups by PRN find the
		/// earlier one.
		/// </summary>
		public void Add(PRN prn, ECEF position, double clock)
		{
			this.svs.Add(new AlmanacConstellationSV(prn,position,clock));
		}

		public GPSTime Time
		{
			get { return this.time; }
			set { SetTime(value); }
		}

		public int NmrSV
		{
			get { return this.svs.Count; }
		}

		public AlmanacConstellationSV this[int i]
		{
			get { return this.svs[i]; }
		}

		public AlmanacConstellationSV this[PRN prn]
		{
			get
			{
				// Returns null rather than throwing when the PRN is absent.
				int i = Find(prn);
				if (i < 0)
					return null;
				return this.svs[i];
			}
		}

		public int Find(PRN prn)
		{
			int n = NmrSV;
			for (int i = 0; i < n; i++)
				if (this.svs[i].Prn == prn)
					return i;
			return -1;
		}

		public class AlmanacConstellationSV
		{
			private PRN prn;
			private ECEF position;
			private double clock;

			/// <summary>
			/// Stores the given position object itself, while the three-argument constructor stores
			/// a clone; Add always uses the cloning one, so its entries don't change when the
			/// caller reuses its ECEF.
			/// </summary>
			public AlmanacConstellationSV(PRN _prn, ECEF _position)
			{
				this.prn = _prn;
				this.position = _position;
				this.clock = 0.0;
			}

			public AlmanacConstellationSV(PRN _prn, ECEF _position, double _clock)
			{
				this.prn = _prn;
				this.position = _position.Clone();
				this.clock = _clock;
			}

			public PRN Prn
			{
				get { return this.prn; }
			}

			public ECEF Position
			{
				get { return this.position; }
			}

			public double Clock
			{
				get { return this.clock; }
			}
		}
	}
}
