using System;
using System.Collections.Generic;
using System.Collections;

namespace IXMETRA
{
	/// <summary>
	/// An array list that implements IList so will work with .Net binding lists, as well
	/// as basic IXMETRA array functionality.  This array cannot be null, so use the binding
	/// helpers maybe to allow null arrays in this case (a null is shown, but can't actually
	/// be set by the user).
	/// </summary>
	public class ObservableArrayList<T> : IObservableArray<T>, IList where T : class
	{
		/// <summary>
		/// The items are held in an ArrayList.
		/// </summary>
		ArrayList<T> arrayList;
		/// <summary>
		/// Never set, so IsReadOnly always reports false.
		/// </summary>
		bool isReadOnly;

		/// <summary>
		/// Creates a new observable list.
		/// </summary>
		public ObservableArrayList ()
		{
			// Starts empty.
			arrayList = new ArrayList<T> ();
		}

		/// <summary>
		/// Returns a reference to the underlying list.
		/// </summary>
		public List<T> List
		{ get { return arrayList.List; } }

		/// <summary>
		/// A value that is not a T is stored as null rather than rejected.
		/// </summary>
		public int Add (object value)
		{
			// Adds at the end.
			arrayList.Add (value as T);
			// The IList contract returns the new item's index, which is the last.
			return arrayList.Count - 1;
		}

		/// <summary>
		/// A value that is not a T is looked up as null.
		/// </summary>
		public bool Contains (object value)
		{
			// Checks the underlying list.
			return arrayList.List.Contains (value as T);
		}

		/// <summary>
		/// A value that is not a T is looked up as null.
		/// </summary>
		public int IndexOf (object value)
		{
			// Returns -1 when not found.
			return arrayList.List.IndexOf (value as T);
		}

		/// <summary>
		/// A value that is not a T is inserted as null.
		/// </summary>
		public void Insert (int index, object value)
		{
			// Inserts into the underlying list.
			arrayList.List.Insert (index, value as T);
		}

		/// <summary>
		/// The list can grow and shrink.
		/// </summary>
		public bool IsFixedSize
		{
			// Always false.
			get { return false; }
		}

		/// <summary>
		/// A value that is not a T is removed as null.
		/// </summary>
		public void Remove (object value)
		{
			// Removes the first match only.
			arrayList.List.Remove (value as T);
		}

		/// <summary>
		/// Clears the array to empty.
		/// </summary>
		public void Clear ()
		{ arrayList.Clear (); }

		/// <summary>
		/// Always false, since isReadOnly is never set.
		/// </summary>
		public bool IsReadOnly
		{
			// Returns the stored flag.
			get { return isReadOnly; }
		}

		/// <summary>
		/// Later items move down by one.
		/// </summary>
		public void RemoveAt (int index)
		{
			// Removes from the underlying list.
			arrayList.List.RemoveAt (index);
		}

		/// <summary>
		/// The IList indexer; a value that is not a T is stored as null.
		/// </summary>
		object System.Collections.IList.this[int index]
		{
			// Reads from the underlying array.
			get { return arrayList[index]; }
			// Writes into the underlying list.
			set { arrayList.List[index] = value as T; }
		}

		/// <summary>
		/// Copies every item into the target, starting at target position index.
		/// </summary>
		public void CopyTo (Array array, int index)
		{
			// An empty list copies nothing.
			if (arrayList.Count == 0)
			{ return; }
			// The list's count sets how many items are read.
			int len = arrayList.Count;
			// Fills target positions index to index + len - 1.
			for (int i = 0; i < len; i++)
			{ array.SetValue (arrayList[i], i + index); }
		}

		/// <summary>
		/// Not synchronised.
		/// </summary>
		public bool IsSynchronized
		{
			// Always false.
			get { return false; }
		}

		/// <summary>
		/// No synchronisation object is provided.
		/// </summary>
		public object SyncRoot
		{
			// Always null.
			get { return null; }
		}

		#region IObservableArray<T> Members

		/// <summary>
		/// Implementation function - do not use.  Returns enumerator.
		/// </summary>
		/// <returns>enumerator</returns>
		IEnumerator<T> System.Collections.Generic.IEnumerable<T>.GetEnumerator ()
		{
			// Enumerates the underlying array.
			return arrayList.GetEnumerator ();
		}

		/// <summary>
		/// Returns the count()
		/// </summary>
		public int Count
		{ get { return arrayList.Count; } }

		/// <summary>
		/// Gets or sets indexed element
		/// </summary>
		/// <param name="index">the index</param>
		/// <returns>the element</returns>
		public T this[int index]
		{ get { return arrayList[index]; } set { arrayList.List[index] = value; } }

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns thr enumerator.
		/// </summary>
		/// <returns>the enumerator</returns>
		public IEnumerator GetEnumerator ()
		{
			// Enumerates the underlying array.
			return arrayList.GetEnumerator ();
		}

		#endregion
	}
}
