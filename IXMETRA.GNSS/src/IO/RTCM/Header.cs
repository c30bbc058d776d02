using System;
using System.Text;

using IXMETRA.GNSS;

namespace IXMETRA.IO.RTCM
{
	// Header...
	public class Header
	{
		// variables...
		public int ident;
		public int stationID;
		public int sequence;
		public int length;
		public int health;
		/// <summary>
		/// Range is [0, 3600) seconds, kept on a 0.6-second step by SetZCountFrom.
		/// </summary>
		public double zCount;		// seconds from last hour

		public Header() { Reset(); }
		public void Reset()
		{
			ident = 0;
			stationID = 0;
			sequence = 0;
			length = 0;
			health = 0;
			zCount = 0;
		}

		public void Copy(Header header)
		{
			ident = header.ident;
			stationID = header.stationID;
			sequence = header.sequence;
			length = header.length;
			health = header.health;
			zCount = header.zCount;
		}

		public String Desc { get { return GetDesc(); } }
		public String GetDesc()
		{
			StringBuilder sb = new StringBuilder(100);
			sb.Append(stationID);
			sb.Append(" : ");
			sb.Append(ident);
			sb.Append(" ");
			sb.Append(sequence);
			sb.Append(" ");
			sb.Append(length);
			sb.Append(" ");
			sb.Append(health);

			// format ...
			int min = (int)(System.Math.Floor(zCount / 60.0) + 0.1);
			double sec = zCount - (60.0 * min);
			sb.AppendFormat(" {0:00}:{1:00.0}", min, sec); 
			return sb.ToString();
		}

		public bool GetUDREScaleFactor(ref double sf)
		{
			// Maps the health code to a UDRE scale factor. Codes outside 0 to 5 give 1.0 and
			// return false.
			switch(health) 
			{
				case 0:
					sf = 1.00;
					return true;
				case 1:
					sf = 0.75;
					return true;
				case 2:
					sf = 0.50;
					return true;
				case 3:
					sf = 0.30;
					return true;
				case 4:
					sf = 0.20;
					return true;
				case 5:
					sf = 0.10;
					return true;
				default:	// invalid
					sf = 1.00;
					return false;
			}
		}

		// access (do no use the "sending" variances...		
		public GPSTime GPSTime 
		{
			// Resolves against the current clock, so the result changes depending on when it is
			// read.
			get { return GetGPSTime(GPSTime.FromUTC(Timer.Now)); }
			set { SetZCountFrom(value); }
		}
		public DateTime UTCTime { get { return GPSTime.UTC; } }

		public GPSTime GetGPSTime(GPSTime now)
		{
			// UKOOA: need the most recent reference hour		
			return now.ResolveTo(TimeSpan.FromSeconds(zCount), TimeSpan.FromHours(1));
		}

		public void SetZCountFrom(GPSTime now)
		{
			// get seconds since last 3600 second mark (current and received could straddle this)
			double tmp = Number.Modulo(now.Seconds, 3600.0);

			// make sure the received is on a 0.6 second boundary
			// that is, convert "real" zCount to "broadcast" zCount
			zCount = 0.6 * Number.ClosestInt(tmp / 0.6);

			// make sure zCount falls between [0, 3600)
			zCount = Number.Modulo(zCount, 3600.0);
		}

		public int TypeID { get { return ident; } }
		public int StationID { get { return stationID; } }
		public int SequenceNumber
		{
			get { return sequence; }
			set { sequence = value; }
		}

		public override String ToString()
		{ return GetDesc(); }
	}
}
