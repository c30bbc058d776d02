/*
 * Holds one set of GPS measurements: a GPS time, the per-satellite list, and four flat lists (C/A,
 * L1, L2 and all) derived from that list. InternalAddMeas adds a measurement to both the satellite
 * list and the flat lists. Copy, ReadFrom and AddFreq instead rebuild the flat lists from scratch
 * with AssertMeasLists. The binary form is the week as Int32, the seconds as Double, then the
 * satellite list, with Decode and Encode using PC byte order. The Glonass, Galileo, Beidou, QZSS
 * and Other constellation properties return null.
 */
using System;
using System.Text;
using System.IO;
using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Summary description for GPSMeasSet.
	/// </summary>
	public class GPSMeasSet : IGPSMeasSet
	{
		private GPSTime when;
		private GPSMeasSVList sv;
		/// <summary>
		/// These lists stay consistent with sv only if every change to sv is followed by
		/// InternalAddToList or AssertMeasLists; HasCA, HasL1, HasL2 and HasMeas read only these
		/// lists.
		/// </summary>
		private GPSMeasList measCA, measL1, measL2, measAll;

		public GPSMeasSet()
		{
			Init();
		}

		public GPSMeasSet(IGPSMeasSet set)
		{
			Init();
			Copy(set);
		}

		public void Init()
		{
			when = new GPSTime();
			sv = new GPSMeasSVList();
			measCA = new GPSMeasList();
			measL1 = new GPSMeasList();
			measL2 = new GPSMeasList();
			measAll = new GPSMeasList();
		}

		public void Reset()
		{
			ResetSVs();
			when = IXMETRA.GNSS.GPSTime.Zero;
			ClearMeasLists();
		}

		public void Copy(IGPSMeasSet set)
		{
			// Copy writes into the existing time object, whereas SetTime stores the object it is
			// given.
			when.Copy(set.GPSTime);
			sv.Copy(set.SV);
			// sv.Copy replaced every satellite, so the flat lists are rebuilt from the new
			// contents.
			AssertMeasLists();
		}

		void IRegularClass<IConstellation>.Copy(IConstellation constellation)
		{
			if (constellation is IGPSMeasSet)
			{
				Copy(constellation as IGPSMeasSet);
			}
			else throw new InvalidOperationException("Cannot copy a GPSMeasSet from a IConstellation");
		}

		public IGPSMeasSet Clone()
		{
			return new GPSMeasSet(this);
		}

		IConstellation IRegularClass<IConstellation>.Clone()
		{
			return new GPSMeasSet(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		// IRegularClass implementation
		public void SetToDefault()
		{
			Reset();
		}

		public IGPSMeasSet CreateDefault()
		{
			return new GPSMeasSet();
		}

		IConstellation IRegularClass<IConstellation>.CreateDefault()
		{
			return new GPSMeasSet();
		}

		// properties
		public int BytesRequired
		{
			// 12 bytes cover the Int32 week and the Double seconds that ReadFrom reads back,
			// followed by the satellite list.
			get { return 12 + sv.BytesRequired; }
		}

		public bool Decode(IXMETRA.IO.Bytes bytes)
		{
			System.IO.Stream st = new BytesReader(bytes);
			OrderedBinaryReader r = new OrderedBinaryReader(st, ByteOrder.PC);
			return ReadFrom(r);
		}

		public IXMETRA.IO.Bytes Encode()
		{
			IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
			bytes.Capacity = BytesRequired;
			System.IO.Stream st = new BytesWriter(bytes);
			OrderedBinaryWriter w = new OrderedBinaryWriter(st, ByteOrder.PC);
			WriteTo(w);
			return bytes;
		}

		public void WriteTo(System.IO.BinaryWriter writer)
		{
			writer.Write(when.Week);
			writer.Write((double)when.Seconds);
			sv.WriteTo(writer);
		}

		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			try
			{
				// Decoding into a new set keeps this one unchanged if any read fails or throws.
				GPSMeasSet newMeasSet = new GPSMeasSet();
				int tempWeek = reader.ReadInt32();
				double tempSeconds = reader.ReadDouble();
				newMeasSet.when = new GPSTime(tempWeek, tempSeconds);
				if (!newMeasSet.sv.ReadFrom(reader)) return false;
				newMeasSet.AssertMeasLists();
				Copy(newMeasSet);
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		// IEnumerable - readonly
		public System.Collections.Generic.IEnumerator<IGPSMeasSV> GetEnumerator()
		{
			return sv.GetEnumerator();
		}

		// IConstellation implementation
		public IGPSSVInfoSet GPS { get { return sv; } }
		public IGlonassSVInfoSet Glonass { get { return null; } }
		public IGalileoSVInfoSet Galileo { get { return null; } }
		public IBeidouSVInfoSet Beidou { get { return null; } }
		public IQZSSSVInfoSet QZSS { get { return null; } }
		public SVInfoSet<int> Other { get { return null; } }

		public int NmrSV { get { return sv.NmrSV; } }

		public IGPSMeasSV GetSV(int i) { return sv[i]; }

		public int Find(PRN prn) { return sv.Find(prn); }

		public ISVInfo<PRN> this[int i] { get { return sv[i]; } }

		public GPSTime Time { get { return when; } }

		public void SetTime(GPSTime _when) { when = _when; }

		public void ResetSVs() { sv.Clear(); }

		// more
		public void UpdateMeasSet(IGPSMeasSet newMeasSet)
		{
			Copy(newMeasSet);
		}

		public bool HasMeas()
		{
			return measAll.Count > 0;
		}

		public void Clear()
		{
			Reset();
		}

		public void AddSV(PRN prn)
		{
			sv.AddSV(prn);
		}

		public void AddSV(PRN prn, SAngle elev, SAngle azi)
		{
			sv.AddSV(prn, elev, azi);
		}

		public GPSMeas AddMeas(PRN prn, GPSFreqy freqy)
		{
			// A null PRN or null frequency adds nothing and returns null.
			if (prn.IsNull || freqy.IsNull) return null;
			GPSMeas newMeas = new GPSMeas(prn, freqy);
			InternalAddMeas(newMeas);
			return newMeas;
		}

		public void AddMeas(IGPSMeas iMeas)
		{
			if (iMeas.PRN.IsNull || iMeas.Freqy.IsNull) return;
			// A new GPSMeas built from iMeas is stored, not iMeas itself.
			GPSMeas newMeas = new GPSMeas(iMeas);
			InternalAddMeas(newMeas);
		}

		private void ClearMeasLists()
		{
			measCA.Clear();
			measL1.Clear();
			measL2.Clear();
			measAll.Clear();
		}

		/// <summary>
		/// The foreach casts require every satellite to be a GPSMeasSV and every measurement a
		/// GPSMeas; anything else throws InvalidCastException.
		/// </summary>
		public void AssertMeasLists()
		{
			ClearMeasLists();
			foreach (GPSMeasSV measSV in sv)
			{
				foreach (GPSMeas meas in measSV)
				{
					InternalAddToList(meas);
				}
			}
		}

		private void InternalAddToList(GPSMeas meas)
		{
			// A measurement enters at most one frequency list and always measAll, and
			// GPSMeasList.AddMeas keeps each list ordered.
			if (meas.Freqy == GPSFreqy.CA) measCA.AddMeas(meas);
			if (meas.Freqy == GPSFreqy.L1) measL1.AddMeas(meas);
			if (meas.Freqy == GPSFreqy.L2) measL2.AddMeas(meas);
			measAll.AddMeas(meas);
		}

		private void InternalAddMeas(GPSMeas meas)
		{
			sv.AddMeas(meas);
			InternalAddToList(meas);
		}

		// more properties
		public GPSMeas AddFreq(PRN prn, GPSFreqy freq)
		{
			// ObtainFreq may have added a measurement to a satellite without touching the flat
			// lists, so they are rebuilt afterwards.
			GPSMeas meas = sv.AddFreq(prn, freq);
			AssertMeasLists();
			return meas;
		}

		public void AddElevAzi(PRN prn, SAngle elev, SAngle azi)
		{
			sv.AddSV(prn, elev, azi);
		}

		public bool HasCA
		{
			get { return measCA.Count > 0; }
		}

		public bool HasL1
		{
			get { return measL1.Count > 0; }
		}

		public bool HasL2
		{
			get { return measL2.Count > 0; }
		}

		public IGPSMeasList CA
		{
			get { return measCA; }
		}

		public IGPSMeasList L1
		{
			get { return measL1; }
		}

		public IGPSMeasList L2
		{
			get { return measL2; }
		}

		public IGPSMeasList All
		{
			get { return measAll; }
		}

		public GPSTime GPSTime
		{
			get	{ return when; }
		}

		public IGPSMeasSVList SV
		{
			get { return sv; }
		}

		public override string ToString()
		{
			// Produces text such as "SV (2): " followed by each PRN in list order, each preceded
			// by a space.
			StringBuilder sb = new StringBuilder(string.Format("SV ({0}):",sv.NmrSV));
			foreach (GPSMeasSV measSV in sv)
			{
				sb.Append(" " + measSV.PRN);
			}
			return sb.ToString();
		}
	}
}
