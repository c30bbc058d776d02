/*
 * Wraps a RegularList of IGPSMeas measurements built with GPSMeas.Create as its element factory.
 * Clearing, defaulting, sizing, encoding, reading and writing all go straight to that inner list.
 * AddMeas keeps the entries in the order set by GPSMeas.Compare, provided the list was already in
 * that order.
 */
using System;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Summary description for GPSMeasList.
	/// </summary>
	public class GPSMeasList : IGPSMeasList
	{
		private RegularList<IGPSMeas> meas;

		public GPSMeasList()
		{
			meas = new RegularList<IGPSMeas>(GPSMeas.Create);
		}

		public GPSMeasList(IGPSMeasList measList)
		{
			meas = new RegularList<IGPSMeas>(GPSMeas.Create);
			Copy(measList);
		}

		public void Clear()
		{
			meas.Clear();
		}

		// IRegularClass implementation
		public IGPSMeasList CreateDefault()
		{
			return new GPSMeasList();
		}

		public IGPSMeasList Clone()
		{
			return new GPSMeasList(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		public void SetToDefault()
		{
			meas.SetToDefault();
		}

		/// <summary>
		/// The list is cleared first and then refilled with the Clone of each entry of measSet, so
		/// the source entries themselves are not stored here.
		/// </summary>
		public void Copy(IGPSMeasList measSet)
		{
			meas.Clear();
			foreach (IGPSMeas measure in measSet)
			{
				meas.Add(measure.Clone());
			}
		}

		// properties

		public int BytesRequired
		{
			get { return meas.BytesRequired; }
		}

		public bool Decode(IXMETRA.IO.Bytes bytes)
		{
			return meas.Decode(bytes);
		}

		public IXMETRA.IO.Bytes Encode()
		{
			return meas.Encode();
		}

		public bool ReadFrom(System.IO.BinaryReader reader)
		{
			return meas.ReadFrom(reader);
		}

		public void WriteTo(System.IO.BinaryWriter writer)
		{
			meas.WriteTo(writer);
		}

		// IEnumable
		public System.Collections.Generic.IEnumerator<IGPSMeas> GetEnumerator()
		{
			return meas.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return meas.GetEnumerator();
		}

		// properties
		public int Count
		{
			get { return meas.Count; }
		}

		/// <summary>
		/// Same value as Count.
		/// </summary>
		public int NmrMeas
		{
			get { return meas.Count; }
		}

		public IGPSMeas this[int i]
		{
			get { return meas[i]; }
		}

		// specific methods
		public void AddMeas(GPSMeas toAdd)
		{
			// Scans in order for the first entry that toAdd does not sort after. If A < C is
			// stored and B is added, B compares greater than A and less than C, so it is inserted
			// at index 1. If the two compare equal, the stored entry takes toAdd's values through
			// Copy and toAdd itself is not kept. If nothing sorts after toAdd, it is appended.
			for (int i = 0, n = meas.Count; i < n; i++)
			{
				int compare = toAdd.Compare(meas[i]);
				if (compare == 0)
				{
					meas[i].Copy(toAdd);
					return;
				}
				if (compare < 0)
				{
					meas.Insert(i, toAdd);
					return;
				}
			}
			meas.Add(toAdd);
		}

	}
}
