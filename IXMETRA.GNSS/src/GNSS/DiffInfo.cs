/*
 * Describes differential correction status: a used count, a composite identifier and a latency,
 * plus a list of per-station records. Each station record holds two identifiers, a baseline
 * length, validity and range flags, a latency and a satellite count. The outer type and the nested
 * Station follow one pattern: Encode sizes a buffer from BytesRequired and calls WriteTo, Decode
 * wraps bytes in a reader and calls ReadFrom, and Clone goes through the copy constructor and
 * Copy. The stream carries no field tags, so WriteTo and ReadFrom must keep the same field order
 * and widths. After the fixed header, the station list writes and reads itself through
 * RegularList.
 */
using System;
using System.IO;

using IXMETRA.IO;

namespace IXMETRA.GNSS {
	/// <summary>
	/// Summary description for DiffInfo.
	/// </summary>
	public class DiffInfo : IRegularClass<DiffInfo>, System.ICloneable, IFlattenable {
		public class Station : IRegularClass<Station>, System.ICloneable, IFlattenable {
			int				ident;
			int				rtcmID;
			double			baselineKM;
			bool			isValid;
			bool			withinRange;
			TimeSpan		gpsLatency;
			int				nSV;

			/// <summary>
			/// Default constructor.
			/// </summary>
			public Station() {
				Reset();
			}
			/// <summary>
			/// Reset runs before Copy so the copy starts from a known state; Copy then overwrites
			/// every field.
			/// </summary>
			public Station(Station st) {
				Reset();
				Copy(st);
			}
			public void Reset() {
				// Both identifiers start at -1, and every other field starts at zero or false.
				ident = -1;
				rtcmID = -1;
				baselineKM = 0.0;
				isValid = false;
				withinRange = false;
				gpsLatency = TimeSpan.Zero;
				nSV = 0;
			}
			public int				Ident		{ get { return ident; }       set { ident = value; }}
			public int				RtcmID		{ get { return rtcmID; }      set { rtcmID = value; }}
			public double			BaselineKM	{ get { return baselineKM; }  set { baselineKM = value; }}
			public bool				IsValid		{ get { return isValid; }     set { isValid = value; }}
			public bool				WithinRange	{ get { return withinRange; } set { withinRange = value; }}
			public TimeSpan			GpsLatency	{ get { return gpsLatency; }  set { gpsLatency = value; }}
			public int				NmrSV		{ get { return nSV; }         set { nSV = value; }}

			#region IRegularClass methods
			public Station CreateDefault() { return new Station(); }
			public Station Clone() { return new Station(this); }
			public void SetToDefault() { Reset(); }
			public void Copy(Station st) {
				ident		= st.ident;
				rtcmID		= st.rtcmID;
				baselineKM	= st.baselineKM;
				isValid		= st.isValid;
				withinRange	= st.withinRange;
				gpsLatency	= st.gpsLatency;
				nSV			= st.nSV;
			}	
			#endregion

			object System.ICloneable.Clone() {
				return Clone();
			}

			#region IFlattenable Members

			public int BytesRequired {
				get {
					// The 16 bytes are 2+2+4+1+1+4+2, from the Int16, Single and Boolean writes in
					// WriteTo, so the two must change together.
					return 16; // See WriteTo()
				}
			}

			public bool Decode(Bytes bytes) {
				Stream stream = new BytesReader(bytes);
				OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

				return ReadFrom(reader);
			}

			public Bytes Encode() {
				Bytes bytes = new Bytes();
				bytes.Capacity = BytesRequired;

				Stream stream = new BytesWriter(bytes);
				OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

				WriteTo(writer);

				return bytes;
			}

			public bool ReadFrom(BinaryReader reader) {
				try {
					// Fields are assigned as they are read, so if the stream ends partway the
					// method returns false with the earlier fields already overwritten.
					ident		= reader.ReadInt16();
					rtcmID		= reader.ReadInt16();
					baselineKM	= reader.ReadSingle();
					isValid		= reader.ReadBoolean();
					withinRange	= reader.ReadBoolean();
					gpsLatency	= TimeSpan.FromSeconds(reader.ReadSingle());
					nSV			= reader.ReadInt16();
					return true;
				} catch (Exception ) {
					return false;
				}
			}

			public void WriteTo(BinaryWriter writer) {
				// The identifiers and satellite count are narrowed to Int16, so values outside
				// -32768..32767 do not survive a round trip; baseline and latency go out as single
				// precision, latency in seconds.
				writer.Write((Int16) ident);
				writer.Write((Int16) rtcmID);
				writer.Write((Single) baselineKM);
				writer.Write(isValid);
				writer.Write(withinRange);
				writer.Write((Single) gpsLatency.TotalSeconds);
				writer.Write((Int16) nSV);
			}
			#endregion
		} // END DiffInfo.Station class

		// Member data
		int							nUsed;
		TimeSpan					gpsLatency;
		int							compositeID;
		RegularList<Station>	stations;

		/// <summary>
		/// Constructor
		/// </summary>
		public DiffInfo() {
			// The list receives CreateStation as its factory for new Station entries.
			stations = new RegularList<Station>(new Creator<Station>(CreateStation));
			Reset();
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		public DiffInfo(DiffInfo di) {
			// The list must exist before Copy, which copies into it; Reset is not called because
			// Copy assigns every scalar field itself.
			stations = new RegularList<Station>(new Creator<Station>(CreateStation));
			Copy(di);
		}

		public void Reset() {
			nUsed = 0;
			gpsLatency = TimeSpan.Zero;
			compositeID = -1;
			stations.SetToDefault();
		}

		// Public accessor methods
		public int			NmrUsed		{ get { return nUsed;				} set { nUsed = value;			} }
		public TimeSpan		GPSLatency	{ get { return gpsLatency;			} set { gpsLatency = value;		} }
		public int			CompositeID	{ get { return compositeID;			} set { compositeID = value;	} }
		public RegularList<Station> Stations	{ get { return stations;			} set { stations = value;		} }

		#region IRegularClass methods
		public DiffInfo CreateDefault() { return new DiffInfo(); }
		public DiffInfo Clone() { return new DiffInfo(this); }
		object System.ICloneable.Clone() {
			return Clone();
		}

		public void SetToDefault() {
			Reset();
		}

		public void Copy(DiffInfo di) {
			nUsed = di.nUsed;
			gpsLatency = di.gpsLatency;
			compositeID = di.compositeID;
			stations.Copy(di.stations);
		}
		#endregion

		#region IFlattenable Members

		public int BytesRequired {
			get {
				// Starts from 16 and adds each station's fixed 16 bytes, so three stations give
				// 64; Encode uses the total as the buffer capacity.
				int nStations = 16;
				foreach (Station station in stations) {
					nStations += station.BytesRequired;
				}
				return nStations; // See WriteTo()
			}
		}

		public bool Decode(Bytes bytes) {
			Stream stream = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(stream, ByteOrder.PC);

			return ReadFrom(reader);
		}

		public Bytes Encode() {
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;

			Stream stream = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(stream, ByteOrder.PC);

			WriteTo(writer);

			return bytes;
		}

		public bool ReadFrom(BinaryReader reader) {
			try {
				// The header order is the used count as Int16, the composite ID as Int32, then
				// latency as single-precision seconds, matching WriteTo; on failure, fields read
				// so far stay overwritten.
				nUsed = reader.ReadInt16();
				compositeID = reader.ReadInt32();
				gpsLatency = TimeSpan.FromSeconds(reader.ReadSingle());

				stations.Clear();
				stations.ReadFrom(reader);
			} catch (Exception ) {
				return false;
			}

			return true;
		}
 
		public void WriteTo(BinaryWriter writer) {
			// The used count is narrowed to Int16 while the composite ID keeps all 32 bits.
			writer.Write((Int16) nUsed);
			writer.Write(compositeID);
			writer.Write((Single) gpsLatency.TotalSeconds);

			stations.WriteTo(writer);
		}

		#endregion
		/// <summary>
		/// Static factory handed to the station list by both constructors.
		/// </summary>
		public static Station CreateStation() { return new Station(); }
	}
}
