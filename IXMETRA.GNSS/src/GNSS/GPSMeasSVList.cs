/*
 * Keeps one GPSMeasSV per satellite, ordered by PRN.Compare, in a RegularList whose element
 * factory is GPSMeasSV.Create. ObtainSV is the single path that finds or inserts a satellite.
 * AddSV, AddMeas and AddFreq all route through it, so the PRN order holds as long as entries are
 * added that way. Serialization goes to the RegularList, and ReadFrom decodes into a temporary
 * list so that a failed read leaves this one unchanged.
 */
using System;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Summary description for GPSMeasSVList.
	/// </summary>
	public class GPSMeasSVList : IGPSMeasSVList
	{
		private RegularList<IGPSMeasSV> sv;

		public GPSMeasSVList()
		{
			Init();
		}

		public GPSMeasSVList(IGPSMeasSVList svList)
		{
			Init();
			Copy(svList);
		}

		private void Init()
		{
			sv = new RegularList<IGPSMeasSV>(GPSMeasSV.Create);
		}

		public void Reset()
		{
			ResetSVs();
		}

		public void ResetSVs()
		{
			sv.Clear();
		}

		public void Clear()
		{
			sv.Clear();
		}

		// IRegularClass implementation
		public IGPSMeasSVList CreateDefault()
		{
			return new GPSMeasSVList();
		}

		IGPSSVInfoSet IRegularClass<IGPSSVInfoSet>.CreateDefault()
		{
			return CreateDefault();
		}

		public void SetToDefault()
		{
			Reset();
		}

		public IGPSMeasSVList Clone()
		{
			return new GPSMeasSVList(this);
		}

		IGPSSVInfoSet IRegularClass<IGPSSVInfoSet>.Clone()
		{
			return new GPSMeasSVList(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public void Copy(IGPSMeasSVList svList)
		{
			sv.Copy(svList);
		}

		void IRegularClass<IGPSSVInfoSet>.Copy(IGPSSVInfoSet infoSet)
		{
			// A non-IGPSMeasSVList argument becomes null after the cast and is passed on as null.
			IGPSMeasSVList cast = infoSet as IGPSMeasSVList;
			sv.Copy(cast);
		}

		// properties
		public int BytesRequired
		{
			get { return sv.BytesRequired; }
		}

		public bool Decode(IXMETRA.IO.Bytes bytes)
		{
			System.IO.Stream st = new IXMETRA.IO.BytesReader(bytes);
			IXMETRA.IO.OrderedBinaryReader r = new IXMETRA.IO.OrderedBinaryReader(st, ByteOrder.PC);
			return ReadFrom(r);
		}

		public IXMETRA.IO.Bytes Encode()
		{
			IXMETRA.IO.Bytes bytes = new IXMETRA.IO.Bytes();
			bytes.Capacity = BytesRequired;
			System.IO.Stream st = new IXMETRA.IO.BytesWriter(bytes);
			IXMETRA.IO.OrderedBinaryWriter w = new IXMETRA.IO.OrderedBinaryWriter(st, ByteOrder.PC);
			WriteTo(w);
			return bytes;
		}

		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			try
			{
				// Reading into a new list means a false return or an exception leaves the current
				// satellites untouched.
				GPSMeasSVList newSet = new GPSMeasSVList();
				if (!newSet.sv.ReadFrom(reader)) return false;
				Copy(newSet);
				return true;
			}
			catch (System.Exception)
			{
				return false;
			}
		}

		public void WriteTo(System.IO.BinaryWriter writer)
		{
			sv.WriteTo(writer);
		}

		// IEnumerable - readonly
		public System.Collections.Generic.IEnumerator<IGPSMeasSV> GetEnumerator()
		{
			return sv.GetEnumerator();
		}

		/// <summary>
		/// Yields the same entries, one at a time, typed as IGPSSVInfo.
		/// </summary>
		System.Collections.Generic.IEnumerator<IGPSSVInfo> System.Collections.Generic.IEnumerable<IGPSSVInfo>.GetEnumerator()
		{
			foreach (IGPSMeasSV meas in sv)
			{
				yield return meas;
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return sv.GetEnumerator();
		}

		// more properties
		public IGPSSVInfo GetSV(int i)
		{
			return sv[i];
		}

		// ISVInfoSet
		public int Count
		{
			get { return sv.Count; }
		}

		public int NmrSV
		{
			get { return sv.Count; }
		}


		/// <summary>
		/// Linear scan using PRN equality; it does not depend on the sort order and returns -1 when
		/// the PRN is absent.
		/// </summary>
		public int Find(PRN prn)
		{
			for (int i = Count, j = 0; j < i; j ++)
			{
				if (sv[j].PRN == prn) return j;
			}
			return -1;
		}

		public IGPSMeasSV this[int i]
		{
			get { return sv[i]; }
		}

		// specific methods
		public GPSMeasSV ObtainSV(PRN prn)
		{
			// With stored PRNs 3 and 9, asking for 5 inserts a new satellite at index 1, asking
			// for 9 returns the stored one, and asking for 12 appends. A stored entry that is not
			// a GPSMeasSV comes back as null through the 'as' cast.
			for (int i = sv.Count, j = 0; j < i; j++)
			{
				int compare = prn.Compare(sv[j].PRN);
				if (compare == 0)
				{
					return sv[j] as GPSMeasSV;
				}
				if (compare < 0)
				{
					GPSMeasSV added = new GPSMeasSV(prn);
					sv.Insert(j, added);
					return added;
				}
			}
			GPSMeasSV result = new GPSMeasSV(prn);
			sv.Add(result);
			return result;
		}

		public void AddSV(PRN prn)
		{
			ObtainSV(prn);
		}

		public void AddSV(PRN prn, SAngle elev, SAngle azi)
		{
			GPSMeasSV obtained = ObtainSV(prn);
			obtained.SetInfo(elev, azi);
		}

		/// <summary>
		/// Append meas to the correct sv, and append sv if none exisit
		/// </summary>
		/// <param name="meas"></param>
		public void AddMeas(GPSMeas meas)
		{
			// The measurement's own PRN picks the satellite; GPSMeasSV.AddMeas then stamps that
			// same PRN onto it again.
			GPSMeasSV obtained = ObtainSV(meas.PRN);
			obtained.AddMeas(meas);
		}

		public GPSMeas AddFreq(PRN prn, GPSFreqy freq)
		{
			GPSMeasSV obtained = ObtainSV(prn);
			return obtained.ObtainFreq(freq);
		}
	}
}
