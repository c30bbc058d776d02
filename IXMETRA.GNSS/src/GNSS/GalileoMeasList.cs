using System;
using System.IO;
using System.Collections.Generic;

using IXMETRA.IO;

namespace IXMETRA.GNSS
{
	/// <summary>
	/// Container of measurement entities for GPS SVs
	/// </summary>
	public class GalileoMeasList : IGalileoMeasList, System.ICloneable
	{
		/// <summary>
		/// Elements are kept in GalileoMeas.Compare order, PRN first and then frequency, by
		/// AddMeas. Encoding is delegated to RegularList, which creates new elements with
		/// GalileoMeas.Create.
		/// </summary>
		private RegularList<IGalileoMeas> meas;

		/// <summary>
		/// Default constructor
		/// </summary>
		public GalileoMeasList()
		{
			meas = new RegularList<IGalileoMeas>(GalileoMeas.Create);
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="measList">object to copy</param>
		public GalileoMeasList(IGalileoMeasList measList)
		{
			meas = new RegularList<IGalileoMeas>(GalileoMeas.Create);

			Copy(measList);
		}

		/// <summary>
		/// Remove all container members.
		/// </summary>
		public void Clear()
		{
			meas.Clear();
		}

		#region Basic Data Management
		/// <summary>
		/// Create an object with defalt values.
		/// </summary>
		/// <returns>an object with defalt values</returns>
		public IGalileoMeasList CreateDefault()
		{
			return new GalileoMeasList();
		}

		/// <summary>
		/// Create a copy of the object.
		/// </summary>
		/// <returns>Cloned object</returns>
		public IGalileoMeasList Clone()
		{
			return new GalileoMeasList(this);
		}

		object System.ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Set all parameters to default.
		/// </summary>
		public void SetToDefault()
		{
			meas.SetToDefault();
		}

		/// <summary>
		/// Make a copy of an object.
		/// </summary>
		/// <param name="measSet">object to copy</param>
		public void Copy(IGalileoMeasList measSet)
		{
			meas.Clear();

			foreach (IGalileoMeas m in measSet)
			{
				// Each element is cloned, so the copy shares no measurement objects with the
				// source.
				meas.Add(m.Clone());
			}			
		}
		#endregion

		#region Data Transfer
		/// <summary>
		/// Estimated number of bytes to represent an object.
		/// </summary>
		public int BytesRequired
		{
			get { return meas.BytesRequired; }
		}

		/// <summary>
		/// Decode data from a byte array.
		/// </summary>
		/// <param name="bytes">Input byte array</param>
		/// <returns>True if success, else false</returns>
		public bool Decode(Bytes bytes)
		{
			return meas.Decode(bytes);
		}

		/// <summary>
		/// Encode an object to bytes.
		/// </summary>
		/// <returns>Encoded byte array</returns>
		public Bytes Encode()
		{
			return meas.Encode();
		}

		/// <summary>
		/// Reconstruct the object by reading the data from a binary reader.
		/// </summary>
		/// <param name="reader">Input binary reader</param>
		/// <returns>True if success, else false</returns>
		public bool ReadFrom(BinaryReader reader)
		{
			return meas.ReadFrom(reader);
		}

		/// <summary>
		/// Copy the content of the object to a binary writer.
		/// </summary>
		/// <param name="writer">Output binary writer</param>
		public void WriteTo(BinaryWriter writer)
		{
			meas.WriteTo(writer);
		}
		#endregion

		#region Enumerator
		public IEnumerator<IGalileoMeas> GetEnumerator()
		{
			return meas.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return meas.GetEnumerator();
		}
		#endregion

		public int Count
		{
			get { return meas.Count; }
		}

		/// <summary>
		/// This is the same value as Count.
		/// </summary>
		public int NmrMeas
		{
			get { return meas.Count; }
		}

		public IGalileoMeas this[int i]
		{
			get { return meas[i]; }
		}

		public void AddMeas(GalileoMeas toAdd)
		{
			int n = meas.Count;
			for (int i = 0; i < n; ++i)
			{
				// A matching PRN and frequency is merged into the existing element; otherwise the
				// new entry goes before the first element for which Compare is negative.
				int diff = toAdd.Compare(meas[i]);
				if (diff == 0)
				{
					// The values are copied into the stored element, so toAdd itself is not kept.
					meas[i].Copy(toAdd);
					return;
				}
				if (diff < 0)
				{
					// Here toAdd itself is stored, not a copy, so later changes to it show up in
					// the list.
					meas.Insert(i, toAdd);
					return;
				}
			}

			meas.Add(toAdd);
		}
	}
}
