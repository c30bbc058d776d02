using System;
using System.Collections.Generic;
using System.IO;
using System.Text;


using IXMETRA.Coord;

using IXMETRA.IO;
using IXMETRA.IO.RTCM;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Statistics of RINEX LSQ
	/// </summary>
	public class UKOOAStatistics : IUKOOAStatistics
	{
		// variables...
		private LLSqConfidence confidence;
		private LLSqPower power;
		private int nFreedom;
		private double unitVar;
		private FTest fTest;
		private double rms;
		private Grid.SD sd;
		private Ellipse errorEllipse;
		private int nUsedStation;
		private RegularList<Resid> resids;
		private ExtRel extRel2D;

		// constructors...
		public UKOOAStatistics()
		{
			sd = new Grid.SD();
			errorEllipse = new Ellipse();
			resids = new RegularList<Resid>(new Creator<Resid>(Resid.Create));
			extRel2D = new ExtRel();
			Reset();
		}
		public UKOOAStatistics(UKOOAStatistics stats)
		{
			sd = new Grid.SD();
			errorEllipse = new Ellipse();
			resids = new RegularList<Resid>(new Creator<Resid>(Resid.Create));
			extRel2D = new ExtRel();
			Reset();
			Copy(stats);
		}
		public void Reset()
		{
			// Defaults to 95% confidence and 80% test power when nothing has been read.
			confidence = LLSqConfidence.C95;
			power = LLSqPower.P80;
			nFreedom = 0;
			unitVar = 0;
			fTest = FTest.NoFTest;
			rms = 0;
			nUsedStation = 0;
			sd.Reset();
			errorEllipse.Reset();
			resids.Clear();
			extRel2D.SetToDefault();
		}

		// clone
		public IUKOOAStatistics Clone() { return new UKOOAStatistics(this); }
		Object ICloneable.Clone() { return Clone(); }

		// copy
		public void Copy(IUKOOAStatistics stats)
		{
			// Copies through the interface, so any IUKOOAStatistics implementation can be the
			// source.
			confidence = stats.Confidence;
			power = stats.Power;
			nFreedom = stats.DegreesOfFreedom;
			unitVar = stats.UnitVariance;
			fTest = stats.FTest;
			rms = stats.RMS;
			nUsedStation = stats.NmrRefStation;

			sd.Copy(stats.SD);
			errorEllipse.Copy(stats.ErrorEllipse);

			// Clears first so a copy replaces the residual list instead of appending to it.
			resids.Clear();
			// Entries come from a cloned list, so this object never shares Resid instances with
			// the source.
			RegularList<Resid> copy = stats.Resids.Clone();
			resids.AddRange(copy);

			extRel2D.Copy(stats.ExtRel2D);
		}

		// constructor
		public IUKOOAStatistics CreateDefault() { return new UKOOAStatistics(); }

		// set to default values
		public void SetToDefault() { Reset(); }

		// IFlattenable methods...

		// encoding/decoding of object
		public int BytesRequired
		{
			get
			{
				// Sum must match the byte widths in WriteTo exactly, or the Encode capacity and
				// any fixed-size framing will be wrong.
				return	1 +	// confidence
						1 +	// power
						2 + // nFreedom
						8 + // unitVar
						1 + // ftest
						8 + // rms
						2 + // nUsedStation
						sd.BytesRequired +
						errorEllipse.BytesRequired +
						resids.BytesRequired +
					    extRel2D.BytesRequired;
			}
		}

		public Bytes Encode() 
		{
			Bytes bytes = new Bytes();
			bytes.Capacity = BytesRequired;

			Stream s = new BytesWriter(bytes);
			OrderedBinaryWriter writer = new OrderedBinaryWriter(s, ByteOrder.PC);

			WriteTo(writer);
			return bytes;
		}

		public bool Decode(Bytes bytes) 
		{
			Stream s = new BytesReader(bytes);
			OrderedBinaryReader reader = new OrderedBinaryReader(s, ByteOrder.PC);
			return ReadFrom(reader);
		}

		// read: caller must catch exceptions
		public bool ReadFrom(BinaryReader reader) 
		{			
			// read confidence level
			try 
			{
				// Enum values are stored as single bytes, so any enum member above 255 would not
				// round-trip.
				confidence = (LLSqConfidence)reader.ReadByte();

				// read power
				power = (LLSqPower)reader.ReadByte();

				// read freedom
				nFreedom = reader.ReadInt16();

				// read global variance
				unitVar = reader.ReadDouble();

				// read F test
				fTest = (FTest)reader.ReadByte();

				// read RMSE
				rms = reader.ReadDouble();

				// read nmr used stations
				nUsedStation = reader.ReadInt16();
			}
			catch (Exception) { return false; }

			// read SDs
			if (!sd.ReadFrom(reader)) return false;

			// read error ellipse
			if (!errorEllipse.ReadFrom(reader))
				return false;

			// read residual data
			resids.Clear();
			// The list is cleared first so a decode never mixes old residuals with the ones read.
			if (!resids.ReadFrom(reader))
				return false;

			// read HERL/VERL
			if (!extRel2D.ReadFrom(reader)) return false;

			// good read
			return true;
		}

		// write
		public void WriteTo(BinaryWriter writer) 
		{
			// write confidence
			writer.Write((byte)confidence);

			// write power
			writer.Write((byte)power);

			// write degrees of freedom
			writer.Write((short)nFreedom);

			// write global
			writer.Write(unitVar);

			// write f test
			writer.Write((byte)fTest);

			// write rms
			writer.Write(rms);

			// write nmr of used stations
			writer.Write((short)nUsedStation);

			// write SDs
			sd.WriteTo(writer);

			// write error ellipse
			errorEllipse.WriteTo(writer);

			// write resids
			resids.WriteTo(writer);

			// write HERL/VERL
			extRel2D.WriteTo(writer);
		}

		// the statistics...
		/// <summary>
		/// Confidence level for Confidence Regions
		/// </summary>
		public LLSqConfidence Confidence
		{
			get { return confidence; }
			set { confidence = value; }
		}

		/// <summary>
		/// Power of test
		/// </summary>
		public LLSqPower Power
		{
			get { return power; }
			set { power = value; }
		}

		/// <summary>
		/// Degrees of freedom
		/// </summary>
		public int DegreesOfFreedom
		{
			get { return nFreedom; }
			set { nFreedom = value; }
		}

		/// <summary>
		/// Uniit Variance
		/// </summary>
		public double UnitVariance
		{
			get { return unitVar; }
			set { unitVar = value; }
		}

		/// <summary>
		/// Overall model test statistic F
		/// </summary>
		public FTest FTest
		{
			get { return fTest; }
			set { fTest = value; }
		}

		/// <summary>
		/// RMSE
		/// </summary>
		public double RMS
		{
			get { return rms; }
			set { rms = value; }
		}

		/// <summary>
		/// Nmr of Reference Stations
		/// </summary>
		public int NmrRefStation
		{
			get { return nUsedStation; }
			set { nUsedStation = value; }
		}

		/// <summary>
		/// Error Ellipse
		/// </summary>
		public Ellipse ErrorEllipse
		{
			get { return errorEllipse; }
			// Copies into the existing ellipse instead of taking the reference, unlike Resids and
			// ExtRel2D below, which keep the caller's object.
			set { errorEllipse.Copy(value); }
		}

		/// <summary>
		/// Standard Devisations
		/// </summary>
		public Grid.SD SD
		{
			get { return sd; }
			set { sd.Copy(value); }
		}
		
		/// <summary>
		/// Data Residuals
		/// </summary>
		public RegularList<Resid> Resids
		{
			get { return resids; }
			// Assigning stores the caller's list itself, so later changes to that list show here.
			set { resids = value; }
		}

		/// <summary>
		/// Extended Reliability Data
		/// </summary>
		public ExtRel ExtRel2D
		{
			get { return extRel2D; }
			set { extRel2D = value; }
		}

		/// <summary>
		/// Description of the redidual accompanied by additional statistical
		/// information
		/// </summary>
		public class Resid : IRegularClass<Resid>, IFlattenable
		{
			// info...
			public Desc desc;
			public bool isRejected;
			public double sd;
			public double resid;
			public double residSD;
			public double mde;		// least detectable error
			public double wStat;	// what success rate is in UKOOA?
			public WTest wTest;
			/// <summary>
			/// Only X and Y carry values; Z is unused.
			/// </summary>
			public Grid extRel;		// X: tr/herl, Y: vert/verl, Z: not used

			// constructors
			public Resid()
			{
				desc = new Desc();
				extRel = new Grid();
			}
			public Resid(Desc _desc, bool _isRejected, double _sd, double _resid, double _residSD, double _mde, double _wStat, WTest _wTest, Grid _extRel)
			{
				desc = _desc;
				isRejected = _isRejected;
				sd = _sd;
				resid = _resid;
				residSD = _residSD;
				mde = _mde;
				wStat = _wStat;
				wTest = _wTest;
				extRel = _extRel;
			}
			public Resid(Resid toCopy)
			{
				desc = new Desc();
				extRel = new Grid();
				Copy(toCopy);
			}
			public static Resid Create() { return new Resid(); }
			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(desc.ToString());
				sb.AppendFormat(", r:{0:E3}, rSD:{1:F3}, SD:{2:F3}, mde:{3:F3}, wStat:{4:F3}", resid, residSD, sd, mde, wStat);
				return sb.ToString();
			}

			// Object...
			// constructor
			public Resid CreateDefault() { return new Resid(); }

			// clone
			public Resid Clone() { return new Resid(this); }
			Object ICloneable.Clone() { return Clone(); }

			// set to default values
			public void SetToDefault()
			{
				desc.SetToDefault();
				isRejected = false;
				sd = 0;
				resid = 0;
				residSD = 0;
				mde = 0;
				wStat = 0;
				wTest = WTest.NoWTest;
				extRel.Reset();
			}

			// copy
			public void Copy(Resid toCopy)
			{
				desc.Copy(toCopy.desc);
				isRejected = toCopy.isRejected;
				sd = toCopy.sd;
				resid = toCopy.resid;
				residSD = toCopy.residSD;
				mde = toCopy.mde;
				wStat = toCopy.wStat;
				wTest = toCopy.wTest;
				extRel.Copy(toCopy.extRel);
			}

			// IFlattenable methods...
			// encoding/decoding of object
			public int BytesRequired { get { return desc.BytesRequired + 2 + 20 + extRel.BytesRequired; } }

			public Bytes Encode()
			{
				Bytes bytes = new Bytes();
				bytes.Capacity = BytesRequired;

				Stream s = new BytesWriter(bytes);
				OrderedBinaryWriter writer = new OrderedBinaryWriter(s, ByteOrder.PC);

				WriteTo(writer);
				return bytes;
			}
			public bool Decode(Bytes bytes)
			{
				Stream s = new BytesReader(bytes);
				OrderedBinaryReader reader = new OrderedBinaryReader(s, ByteOrder.PC);
				return ReadFrom(reader);
			}

			// read: caller must catch exceptions
			public bool ReadFrom(BinaryReader reader)
			{
				// read info
				if (!desc.ReadFrom(reader)) return false;

				// read isRejected
				try
				{
					// Field order here must mirror WriteTo; the desc block comes first and extRel
					// last.
					isRejected = reader.ReadBoolean();

					// read sd
					sd = reader.ReadSingle();

					// read resid
					resid = reader.ReadSingle();
				
					// read residSD
					residSD = reader.ReadSingle();

					// read mde
					mde = reader.ReadSingle();

					// read wStat
					wStat = reader.ReadSingle();

					// read wTest
					wTest = (WTest)reader.ReadByte();
				}
				catch (Exception) { return false; }

				// read extRel...
				return extRel.ReadFrom(reader);
			}

			// write
			public void WriteTo(BinaryWriter writer)
			{
				// write info
				desc.WriteTo(writer);

				// write isRejected
				writer.Write(isRejected);

				// write sd
				writer.Write((float)sd);

				// write resid
				writer.Write((float)resid);

				// write stdv
				writer.Write((float)residSD);

				// write mde
				writer.Write((float)mde);

				// write wStat
				writer.Write((float)wStat);

				// write wTest
				writer.Write((byte)wTest);

				// write extRel
				extRel.WriteTo(writer);
			}

			/// <summary>
			/// Get observation variance
			/// </summary>
			/// <returns>observation variance</returns>
			public double GetResidVar()
			{
				// A negative residSD marks a missing value; -1 is returned as a sentinel rather
				// than a variance.
				if (residSD >= 0)
					return residSD * residSD;
				return -1;
			}
			public bool WTestFailed()
			{
				return ((wTest == WTest.Fail) || (wTest == WTest.FarFail));
			}
		}
		
		public class Desc : IRegularClass<Desc>, IFlattenable
		{
			/// <summary>
			/// Station ID encodes the kind of observation: positive = corrected, 0 = uncorrected,
			/// -1 = height, -2 = not set.
			/// </summary>
			public static int UnCorrID = 0;
			public static int HeightID = -1;
			public static int InvalidID = -2;

			private int stationID;
			private bool isGPS;
			/// <summary>
			/// Only one of prn or slot is meaningful, chosen by isGPS.
			/// </summary>
			private PRN prn;
			private Slot slot;

			public Desc()
			{
				stationID = InvalidID;
			}
			public Desc(int ident, PRN _prn)
			{
				stationID = ident;
				isGPS = true;
				prn = _prn;
			}
			public Desc(int ident, Slot _slot)
			{
				stationID = ident;
				isGPS = false;
				slot = _slot;
			}
			public Desc(Desc toCopy)
			{ Copy(toCopy); }

			// overloads
			// constructor		
			public Desc CreateDefault() { return new Desc(); }

			// clone
			public Desc Clone() { return new Desc(this); }
			Object ICloneable.Clone() { return Clone(); }

			// set to default values
			public void SetToDefault() { stationID = InvalidID; }

			// copy
			public void Copy(Desc desc)
			{
				stationID = desc.stationID;
				isGPS = desc.isGPS;
				// Copies only the member that isGPS selects; the other keeps whatever this
				// instance held.
				if (isGPS)
					prn = desc.prn;
				else
					slot = desc.slot;
			}

			// equality
			public static bool operator == (Desc desc1, Desc desc2)
			{
				if (Object.ReferenceEquals(desc1, desc2))
					return true;
				if (Object.ReferenceEquals(desc1, null) || Object.ReferenceEquals(desc2, null))
					return false;
				return (desc1.IsTheSame(desc2));
			}
			public static bool operator != (Desc desc1, Desc desc2) { return !(desc1 == desc2); }
			public override bool Equals(Object obj) 
			{
				Desc desc = obj as Desc;
				if (Object.ReferenceEquals(null, desc))
					return false;
				return IsTheSame(desc);
			}

			/// <summary>
			/// Hash is the station ID alone, which stays consistent with IsTheSame because equal
			/// descriptors share a station ID.
			/// </summary>
			public override int GetHashCode()
			{ return stationID; }

			public override string ToString()
			{
				StringBuilder sb = new StringBuilder();
				if (isGPS)
					sb.AppendFormat("PRN: {0}", prn);
				else
					sb.AppendFormat("Slot: {0}", slot.Value);
				sb.AppendFormat(" [{0}]", stationID);
				return sb.ToString();
			}

			// IFlattenable methods...
			// encoding/decoding of object
			public int BytesRequired { get { return 4 + slot.BytesRequired; } }

			public Bytes Encode()
			{
				Bytes bytes = new Bytes();
				bytes.Capacity = BytesRequired;

				Stream s = new BytesWriter(bytes);
				OrderedBinaryWriter writer = new OrderedBinaryWriter(s, ByteOrder.PC);

				WriteTo(writer);
				return bytes;
			}
			public bool Decode(Bytes bytes)
			{
				Stream s = new BytesReader(bytes);
				OrderedBinaryReader reader = new OrderedBinaryReader(s, ByteOrder.PC);
				return ReadFrom(reader);
			}

			// read: caller must catch exceptions
			public bool ReadFrom(BinaryReader reader) 
			{
				try 
				{
					// read station ID
					stationID = reader.ReadInt16();

					// read GPS
					isGPS = reader.ReadBoolean();

					// read PRN
					prn = new PRN(reader.ReadByte());

				}
				catch (Exception) { return false; }

				// read Slot
				if (!slot.ReadFrom(reader)) return false;

				// good read
				return true;
			}

			// write
			public void WriteTo(BinaryWriter writer) 
			{
				// write station ID;
				writer.Write((short)stationID);

				// write gps
				writer.Write(isGPS);

				// write PRN
				writer.Write((byte)prn.Value);

				// write Slot
				slot.WriteTo(writer);
			}

			/// <summary>
			/// Exact match: same station and same satellite.
			/// </summary>
			public bool IsTheSame(Desc desc)
			{
				// The station ID is compared first, so a GPS descriptor and a slot-based one with
				// the same station are told apart only by prn or slot.
				if (stationID != desc.stationID) 
					return false;
				if (isGPS)
					return (prn == desc.prn);
				return (slot == desc.slot);
			}
			/// <summary>
			/// Matches by satellite only, ignoring the station; height entries match only other
			/// height entries.
			/// </summary>
			public bool IsTheSameSV(Desc desc)
			{
				if (IsHeight())
					return desc.IsHeight();
				if (desc.IsHeight())
					return false;
				if (isGPS)
					return (prn == desc.prn);
				return (slot == desc.slot);
			}

			// test
			public bool IsValid() { return (stationID != InvalidID); }
			public bool IsCorrected() { return (stationID > UnCorrID); }
			public bool IsUncorrected() { return (stationID == UnCorrID); }
			public bool IsHeight() { return (stationID == HeightID); }
			public bool IsPRNBased() { return (!IsHeight() && isGPS); }
			public bool IsSlotBased() { return (!IsHeight() && !isGPS); }
		
			// access
			public int GetStationID() { return stationID; }
			public PRN GetPRN() { return prn; }
			public Slot GetSlot() { return slot; }

			// A list of Desc
			public class List : IRegularClass<List>
			{
				private RegularList<Desc> desc;

				public List() { desc = new RegularList<Desc>(); }
				public List(List lst)
				{ 
					desc = new RegularList<Desc>();
					Copy(lst);
				}

				// IRegularClass methods..
				// constructor		
				public List CreateDefault() { return new List(); }

				// clone
				public List Clone() { return new List(this); }
				Object ICloneable.Clone() { return Clone(); }

				// set to default values
				public void SetToDefault() { Reset(); }

				// copy
				public void Copy(List lst) { desc.Copy(lst.desc); }

				// encoding/decoding
				public int BytesRequired { get { return desc.BytesRequired; } }

				public Bytes Encode()
				{
					Bytes bytes = new Bytes();
					bytes.Capacity = BytesRequired;

					Stream s = new BytesWriter(bytes);
					OrderedBinaryWriter writer = new OrderedBinaryWriter(s, ByteOrder.PC);

					WriteTo(writer);
					return bytes;
				}

				public bool Decode(Bytes bytes)
				{
					Stream s = new BytesReader(bytes);
					OrderedBinaryReader reader = new OrderedBinaryReader(s, ByteOrder.PC);
					return ReadFrom(reader);
				}

				// read: caller must catch exceptions
				public bool ReadFrom(BinaryReader reader)
				{ return desc.ReadFrom(reader); }

				// write
				public void WriteTo(BinaryWriter writer)
				{ desc.WriteTo(writer); }

				// the list functions...
				public void Reset() { desc.Clear(); }
				public void AddCorrected(int stationID, PRN prn) { desc.Add(new Desc(stationID, prn)); }
				public void AddUnCorrected(PRN prn) { desc.Add(new Desc(UnCorrID, prn)); }

				// access
				public int NmrDesc() { return desc.Count; }
				public Desc GetDesc(int i) { return desc[i]; }
				public Desc this[int i] { get { return desc[i]; } }
			}
		}
	}
}
