/*
 * Keeps a list of Beidou measurements on top of a RegularList built with BeidouMeas.Create as its
 * factory, and passes serialization and enumeration straight through to it. AddMeas keeps entries
 * ordered by PRN and then frequency, and merges a measurement whose key already exists. Copy fills
 * the list with clones of another list's entries.
 */
using System;
using System.Collections;
using System.IO;

using IXMETRA.IO;

using System.Collections.Generic;

namespace IXMETRA.GNSS
{
	public class BeidouMeasList : IBeidouMeasList
	{
		private	RegularList<IBeidouMeas> meas;

		public BeidouMeasList()
		{
			meas = new RegularList<IBeidouMeas>(new Creator<IBeidouMeas>(BeidouMeas.Create));
		}
		public BeidouMeasList(IBeidouMeasList measList)
		{
			meas = new RegularList<IBeidouMeas>(new Creator<IBeidouMeas>(BeidouMeas.Create));
			Copy(measList);
		}
		
		public void Clear()
		{
			meas.Clear();
		}

		#region IRegularClass Members
		public IBeidouMeasList					CreateDefault()
		{
			return new BeidouMeasList();
		}
		public IBeidouMeasList					Clone()
		{
			return new BeidouMeasList(this);
		}
		object System.ICloneable.Clone()
		{
			return Clone();
		}

        public void					SetToDefault()
		{
			meas.SetToDefault();
		}

		public void Copy(IBeidouMeasList measSet)
		{
			meas.Clear();
			// Each entry is cloned, so later changes to the source list's entries do not reach
			// this one.
			foreach ( IBeidouMeas prnMeas in measSet )
			{
				meas.Add( prnMeas.Clone() );
			}
		}


		#endregion

		#region IFlattenable Members
		public int BytesRequired
		{
			get { return meas.BytesRequired; }
		}

        public bool Decode( Bytes bytes )
		{
			return meas.Decode(bytes);
		}
		public Bytes Encode()
		{
			return meas.Encode();
		}

		public bool ReadFrom( BinaryReader reader )
		{
			return meas.ReadFrom( reader );
		}
		public void WriteTo( BinaryWriter writer )
		{
			meas.WriteTo( writer );
		}
		#endregion

		#region IEnumerable Members
        public System.Collections.Generic.IEnumerator<IBeidouMeas>
                                            GetEnumerator()
		{
			return meas.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return meas.GetEnumerator();
		}
		#endregion

		#region IPRNMeasList Members

		public int		Count
		{
            get { return meas.Count; }
		}
		/// <summary>
		/// Same value as Count.
		/// </summary>
		public int	NmrMeas
		{
            get { return meas.Count; }
		}
		public IBeidouMeas this[int i]
		{
            get	{ return meas[i]; }
		}
		public void AddMeas( BeidouMeas toAdd )
		{
			// Linear scan for the first entry not smaller than toAdd. An equal key copies toAdd
			// into the stored entry and does not keep toAdd itself; a larger key inserts toAdd
			// before that entry; otherwise toAdd is appended. With keys A and C, adding B inserts
			// at index 1. Order holds only if the list was already ordered, since Copy and Decode
			// do not sort.
			int	nMeas = meas.Count;
			for (int i=0; i<nMeas; i++)
			{
				int comp = toAdd.Compare( meas[i] );
				if (comp == 0)
				{
					meas[i].Copy( toAdd );
					return;
				}
				else
				if (comp < 0)
				{
					meas.Insert( i, toAdd );
					return;
				}
			}
			meas.Add( toAdd );
		}
		#endregion

	}
}
