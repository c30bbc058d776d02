/*
 * Decodes one binary solution message into a position, accuracy, velocity and DOP snapshot, then
 * maps that snapshot onto the API's Position and FixInfo. SetFrom clears the fields with Zero and
 * checks the message kind. It then reads the payload field by field in PC byte order, expands the
 * status bits into flags, reads the per-system satellite masks and the four-byte station IDs, and
 * counts used satellites with satellitesUsed. GetPosition only reads the stored fields, so it
 * reflects the last SetFrom. On any read failure the fields are reset and false is returned.
 */
using System;
using System.Collections.Generic;

using IXMETRA;
using IXMETRA.Coord;
using IXMETRA.GNSS;
using IXMETRA.IO;

using Lorlerix.API;
using System.Text;


namespace Lorlerix.Device.VeltaVel
{
	public class LorlerixSolutions : LorlerixSolutionsInfo, IWelterexInfo
	{
		#region Public Structs
        
		/// <summary>
		/// One entry per satellite system: set1 and set2 are bit masks of satellites used, and
		/// satellitesUsed later fills prns with the PRN numbers whose bits are set.
		/// </summary>
		public struct constellation
		{
			public LorlerixSystemType system;
			public UInt32 set1;
			public UInt32 set2;
			public List<String> prns;

			public void reset()
			{
				set1 = 0;
				set2 = 0;
				// A fresh list is needed because the struct default leaves prns null, and
				// satellitesUsed adds to it through copies of the struct that share this same list
				// reference.
				prns = new List<String>();
			}

			/// <summary>
			/// Reads the system, then the two masks, in that wire order. It returns false if the
			/// reader throws, for example when the payload ends before the masks, and the caller
			/// then abandons the whole message.
			/// </summary>
			public bool SetFrom(OrderedBinaryReader reader)
			{
				reset();

				try
				{
					system = (LorlerixSystemType)reader.ReadULong();
					set1 = reader.ReadULong();
					set2 = reader.ReadULong();
				}
				catch (System.Exception)
				{
					// not valid if we go exception reading this
					return false;
				}
				return true;
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Starts every instance with cleared values so the constellation and station lists are not
		/// null before the first SetFrom.
		/// </summary>
		public LorlerixSolutions() : base(Type)
		{
			Zero();
		}

		#endregion

		#region Constants

		/// <summary>
		/// Time of week arrives in milliseconds, and multiplying gives seconds: 345600000 ms
		/// becomes 345600 s for GPSTime.
		/// </summary>
		public const double TowScaleFactor = 0.001; // tow in ms
		#endregion

		#region Public Methods

		/// <summary>
		/// Resets the solution to an unusable state (UNKNOWN type, BAD status) and allocates new,
		/// empty constellation and station lists. It runs before parsing and again on any failure,
		/// so callers are not left with half-decoded values from the failed message.
		/// </summary>
		public void Zero()
		{
			solType = LorlerixSolType.UNKNOWN;
			solStat = LorlerixSolStatus.BAD;

			latitude = 0.0;
			longitude = 0.0;
			height = 0.0;
			undulation = 0.0f;

			latStdDev = 0.0f;
			longStdDev = 0.0f;
			hgtStdDev = 0.0f;
			eastingNorthingCovariance = 0.0f;
			semiMajorAxis = 0.0f;
			semiMinorAxis = 0.0f;
			orientationDegrees = 0.0f;

			horizontalSpeedKnots = 0.0f;
			cogDegrees = 0.0f;
			verticalSpeedKnots = 0.0f;

			mde = 0.0f;
			horizontal_mde = 0.0f;
			correctionLatency = 0.0f;
			solAge = 0.0f;
			pdop = 0.0f;
			hdop = 0.0f;
			vdop = 0.0f;
			elevMaskDegrees = 0.0;

			utcOffset = 0;
			status = 0;

			constellations = new List<constellation>();
			stationIds = new List<string>();

		}

		/// <summary>
		/// Returns true only when the whole payload decoded; queries and messages of another type
		/// return false after the fields have already been cleared.
		/// </summary>
		public virtual bool SetFrom(Message message)
		{
			Zero();
			if (message.IsQuery) return false; // maybe interested with queries in the future

			if (message.GetType() != Type) return false; // no a message we are interested in

			bool valid = true;
			try
			{
				// Get time tags from message header
				Bytes ar = message.Data;
				BytesReader br = new BytesReader(ar);
				OrderedBinaryReader reader = new OrderedBinaryReader(br, ByteOrder.PC);

				// Timing comes from the message header, not the payload, so it is set before any
				// payload read can fail.
				this.When = message.When;
				wnc = message.wnc;
				tow = message.tow;

				// Converts week number plus milliseconds into a UTC timestamp stored alongside the
				// raw values.
				GPSTime tempTime = new GPSTime(wnc, TowScaleFactor * (double)tow);
				utc = tempTime.UTC;

				// Get solution type
				solType = (LorlerixSolType)reader.ReadULong();

				// Read integer and floating bits
				solStat = (LorlerixSolStatus)reader.ReadULong();
				// These reads must keep exactly this order and width, since each one advances the
				// reader to the next field of the fixed layout.
				latitude = reader.ReadDouble();					//Degrees
				longitude = reader.ReadDouble();				//Degrees
				height = reader.ReadDouble();                   //Metres
				undulation = reader.ReadSingle();               //Metres

				latStdDev = reader.ReadSingle();				//Metres
				longStdDev = reader.ReadSingle();				//Metres
				hgtStdDev = reader.ReadSingle();				//Metres
				eastingNorthingCovariance = reader.ReadSingle();//Metres
				semiMajorAxis = reader.ReadSingle();			//Metres
				semiMinorAxis = reader.ReadSingle();			//Metres
				orientationDegrees = reader.ReadSingle();		//Degrees

				horizontalSpeedKnots = reader.ReadSingle();		//Knots
				cogDegrees = reader.ReadSingle();				//Degrees
				verticalSpeedKnots = reader.ReadSingle();		//Knots
				mde = reader.ReadSingle();                      //Metres
				horizontal_mde = reader.ReadSingle();           //Metres
				correctionLatency = reader.ReadSingle();		//Seconds
				solAge = reader.ReadSingle();					//Seconds
				pdop = reader.ReadSingle();
				hdop = reader.ReadSingle();
				vdop = reader.ReadSingle();
				elevMaskDegrees = reader.ReadSingle();			//Degrees
				heading = reader.ReadSingle();					//Degrees
				headingStdDev = reader.ReadSingle();			//Degrees
				headingOffset = reader.ReadSingle();			//Degrees

				utcOffset = reader.ReadULong();                 //Multiple of 60 seconds
				status = reader.ReadULong();

				// Status bits 0 to 5 become separate flags: status 0x13 sets bestSolution,
				// ambiguitiesResolved and velAvail and clears the other three.
				bestSolution = ((status & 0x00000001) == 0x00000001);

				ambiguitiesResolved = ((status & 0x00000002) == 0x00000002);

				fTest = ((status & 0x00000004) == 0x00000004);

				wTest = ((status & 0x00000008) == 0x00000008);

				velAvail = ((status & 0x00000010) == 0x00000010);

				hdgAvail = ((status & 0x00000020) == 0x00000020);

				// Count of constellation records that follow; all of them are read before the
				// station list starts.
				numSatMasks = reader.ReadULong();

				// Parse the contstellations
				for (int i = 0; i < numSatMasks; i++)
				{
					constellation con = new constellation();

					if (con.SetFrom(reader))
					{
						constellations.Add(con);
					}
					else
					{
						// A truncated constellation record discards everything decoded so far
						// rather than keeping a partial solution.
						Zero();
						return false;
					}
				}

				numStations = reader.ReadULong();

				for (int i = 0; i < numStations; i++)
				{
					// Each station ID is a fixed four-byte ASCII field with NUL padding trimmed:
					// bytes 'A', 'B', 0, 0 give "AB".
					var bytes = new byte[4];
					for (int j = 0; j < 4; j++)
					{
						bytes[j] = reader.ReadByte();
					}
					this.stationIds.Add(Encoding.ASCII.GetString(bytes, 0, 4).Trim(new char[]{'\0'}));
				}

				// Runs last, after all masks are stored, to fill each constellation's prns and the
				// satsUsed total.
				satellitesUsed(this.constellations);
			}
			catch (System.Exception)
			{
				// A read past the end of the payload lands here, and Zero below then wipes the
				// partly filled fields.
				valid = false;
			}

			if (!valid)
			{
				Zero();
			}

			return valid;
		}

		/// <summary>
		/// Walks the 32 bit positions of both masks from the least significant bit up, and a set
		/// bit at position i in either mask adds PRN i+1 and increments satsUsed. For example, set1
		/// = 0x5 has bits 0 and 2 set, which adds "1" and "3" and counts 2. The foreach variable is
		/// a struct copy, but its prns list is the same object held in the stored entry, so the
		/// additions persist.
		/// </summary>
		private void satellitesUsed(List<constellation> local)
		{
			satsUsed = 0;

			// For each constellation...

			foreach (constellation con in local)
			{
				// Get the lower 64-bits. Bit set indicating used.

				uint set1 = con.set1;
				uint set2 = con.set2;

				for (int i = 0; i < 32; i++)
				{
					if ((set1 & 0x00000001) == 0x00000001)
					{
						con.prns.Add((i + 1).ToString());
						satsUsed++;
					}

					if ((set2 & 0x00000001) == 0x00000001)
					{
						con.prns.Add((i + 1).ToString());
						satsUsed++;
					}

					// Shifting both masks right each pass keeps the bit under test at position 0.
					set1 = set1 >> 1;
					set2 = set2 >> 1;

				}
			}
		}

		/// <summary>
		/// Builds a new Position on each call from the fields stored by SetFrom; the geodetic part
		/// and the times are filled only when solStat is not BAD.
		/// </summary>
		public Position GetPosition()
		{
			Position position = new Position();
			FixInfo fix = new FixInfo();

			bool glonass = false;
			bool galileo = false;
			bool beidou = false;
			bool qzss = false;

			if (solStat != LorlerixSolStatus.BAD)
			{
				Geog gDeg = new Geog();
				gDeg.Latitude = new Latitude(Angle.FromDegrees((double)latitude));
				gDeg.Longitude = new Longitude(Angle.FromDegrees((double)longitude));
				// The reported height plus the undulation becomes the Geog height: 50.0 m and 12.5
				// m give 62.5 m.
				gDeg.Height = (double)height + (float)undulation;

				position.Geog = gDeg;

				GPSTime tempTime = new GPSTime(wnc, TowScaleFactor * (double)tow);

				DateTime tempUTCTime = tempTime.UTC;

				position.UTCTime = tempUTCTime;

				fix.NmrSV = satsUsed;


				fix.UTCTime = tempUTCTime;
			}
			else
			{
				fix.Mode = Lorlerix.API.PositionMode.MODE_UNKNOWN;
				fix.Service = Lorlerix.API.PositionService.APS_UNARS_ONLY;

				// Forcing solType to UNKNOWN makes the switch below report MODE_UNKNOWN; it also
				// changes the stored field, so SolType reads UNKNOWN afterwards.
				solType = LorlerixSolType.UNKNOWN;
			}

			switch (solType)
			{
				case LorlerixSolType.UNKNOWN:
					fix.Mode = PositionMode.MODE_UNKNOWN;
					break;
				case LorlerixSolType.UNCORRECTED:
					fix.Mode = PositionMode.MODE_NORMAL;
					fix.Service = PositionService.APS_NO_CORRECTIONS;
					break;
				case LorlerixSolType.DIFFERENTIAL:
					fix.Mode = PositionMode.MODE_DGPS;

					// The differential service depends only on whether any constellation entry is
					// GLONASS.
					foreach (constellation con in this.constellations)
					{
						if (con.system == LorlerixSystemType.GLONASS)
						{
							glonass = true;
						}
					}

					if (glonass)
					{
						fix.Service = PositionService.APS_VAR_QZSS;
					}
					else
					{
						fix.Service = PositionService.APS_XCHANGE;
					}

					break;
				case LorlerixSolType.SBAS:
					fix.Mode = PositionMode.MODE_SBAS;
					break;
				case LorlerixSolType.APEX:
					fix.Mode = PositionMode.MODE_CLIENT;

					foreach (constellation con in this.constellations)
					{
						if (con.system == LorlerixSystemType.GLONASS)
						{
							glonass = true;
						}
						else if (con.system == LorlerixSystemType.GALILEO)
						{
							galileo = true;
						}
						else if (con.system == LorlerixSystemType.BEIDOU)
						{
							beidou = true;
						}
						if (con.system == LorlerixSystemType.QZSS)
						{
							qzss = true;
						}
					}
					// More than two entries plus at least one of Galileo, BeiDou or QZSS gives
					// APS_VAR_BOTH; otherwise GLONASS picks APS_VAR_AA and anything else APS_APEX.
					// For example, GPS, GLONASS and Galileo give APS_VAR_BOTH, while GPS and
					// Galileo alone give APS_APEX.
					if (constellations.Count > 2) //gps count as one
					{
						if (galileo || beidou || qzss) //Multiple constellations confirmed
						{
							fix.Service = PositionService.APS_VAR_BOTH;
							break;
						}
					}
					if (glonass)
					{
						fix.Service = PositionService.APS_VAR_AA;
					}
					else
					{
						fix.Service = PositionService.APS_APEX;
					}

					break;
				case LorlerixSolType.ULTRA:
					fix.Mode = PositionMode.MODE_RTK;

					if (glonass)
					{
						fix.Service = PositionService.APS_VAR_PX;
					}
					else
					{
						fix.Service = PositionService.APS_PXPLUSGA;
					}

					break;
				case LorlerixSolType.RTK:
					fix.Mode = PositionMode.MODE_RTK;
					break;
				default:
					fix.Mode = PositionMode.MODE_ESTIMATED;
					break;
			}

			position.FixInfo = fix;

			return position;
		}

		#endregion

		#region Public Properties

        public LorlerixSolType SolType
        {
            get { return this.solType; }  
        }

        /// <summary>
        /// The DOP getters narrow the stored value to float before returning it as double.
        /// </summary>
        public double HDOP
        {
            get { return (float)this.hdop; }
        }

        public double PDOP
        {
            get { return (float)this.pdop; }
        }

        public double VDOP
        {
            get { return (float)this.vdop; }
        }

        public Degree ElevMask
        {
            get { return this.elevMaskDegrees; }
        }
		#endregion

		#region Public Fields

		/// <summary>
		/// The message name that SetFrom compares against message.GetType().
		/// </summary>
		public static String Type = "LorlerixSolutions";
        public static int Ident = 2031;
        public int wnc { get; set; }
        /// <summary>
        /// Time of week in milliseconds, scaled by TowScaleFactor wherever a GPSTime is built.
        /// </summary>
        public TypeHolder<double> tow { get; set; }

		#endregion

		#region Public Variables to push to APX

		private LorlerixSolType solType;
		public LorlerixSolStatus solStat { get; set; }        //Integer 0=Solution not available, non-zero indicates a problem solution
		public TypeHolder<double> latitude { get; set; }				//Degrees
		public TypeHolder<double> longitude { get; set; }				//Degrees
		public TypeHolder<double> height { get; set; }					//Metres
		public TypeHolder<float> undulation {get; set; }			//Metres
		public TypeHolder<float> latStdDev {get; set; }			//Metres
		public TypeHolder<float> longStdDev {get; set; }			//Metres
		public TypeHolder<float> hgtStdDev {get; set; }			//Metres
		public TypeHolder<float> eastingNorthingCovariance {get; set; }	//Metres
		public TypeHolder<float> semiMajorAxis {get; set; }			//Metres
		public TypeHolder<float> semiMinorAxis {get; set; }			//Metres
		public TypeHolder<float> orientationDegrees {get; set; }	//Degrees
		public TypeHolder<float> horizontalSpeedKnots {get; set; }	//Knots
		public TypeHolder<float> cogDegrees {get; set; }			//Degrees
		public TypeHolder<float> verticalSpeedKnots {get; set; }	//Knots
        public TypeHolder<float> mde { get; set; }                  //Metres
        public TypeHolder<float> horizontal_mde { get; set; }     //Metres
		public TypeHolder<float> correctionLatency {get; set; }	//Seconds
		public TypeHolder<float> solAge {get; set; }				//Seconds
		public TypeHolder<float> pdop { get; set; }
		public TypeHolder<float> hdop { get; set; }
		public TypeHolder<float> vdop { get; set; }
		public Degree elevMaskDegrees {get; set; }	//Degrees
        public TypeHolder<float> heading {get; set; }				//Degrees
        public TypeHolder<float> headingStdDev { get; set; }		//Degrees
        public TypeHolder<float> headingOffset { get; set; }		//Degrees
		public UInt32 utcOffset {get; set; }				//Multiple of 60 seconds
		public UInt32 status {get; set; }
        public UInt32 numSatMasks { get; set; }
		/// <summary>
		/// Total from satellitesUsed, held in a byte.
		/// </summary>
		public byte satsUsed {get; set; }
		public List<constellation> constellations {get; set; }
		public UInt32 numStations {get; set; }
		public List<String> stationIds {get; set; }
        public bool ambiguitiesResolved { get; set; }
        public bool bestSolution { get; set; }
        public bool fTest { get; set; }
        public bool wTest { get; set; }
        public DateTime utc { get; set; }
        public bool velAvail { get; set; }
        public bool hdgAvail { get; set; }
		
		#endregion
	}
}
