using System.Collections.Generic;

namespace IXMETRA
{
/// <summary>
/// Refers to the data for an n = Count() array.
/// </summary>
	public class InterfaceArray<T, S> : IArray<T> where S : T
	{
		/// <summary>
		/// Wrapped, not copied, so changes to the source array show through.
		/// </summary>
		IArray<S> array;

		/// <summary>
		/// Returns a new interface array
		/// </summary>
		public InterfaceArray(IArray<S> _array)
		{
			// Keeps a reference to the source array.
			array = _array;
		}

		/// <summary>
		/// Returns the count()
		/// </summary>
		public int Count
		{ get { return array.Count; } }

		/// <summary>
		/// Read-only; S converts to T implicitly because of the S : T constraint.
		/// </summary>
		public T this[int index]
		{ get { return array[index]; } }

		/// <summary>
		/// Yields each source item as T.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			// Iterates the source array lazily.
			foreach(S item in array)
				yield return item;
		}

		/// <summary>
		/// The non-generic enumerator comes straight from the source array.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Returns the source array's own enumerator.
			return array.GetEnumerator();
		}
	}

	/// <summary>
	/// Refers to the data for an n = Count() array.
	/// </summary>
	public class SuperClassArray<T, S> : IArray<T> where T : class
	{
		/// <summary>
		/// Wrapped, not copied; items are not required to be T.
		/// </summary>
		IArray<S> array;

		/// <summary>
		/// Returns a new interface array
		/// </summary>
		public SuperClassArray(IArray<S> _array)
		{
			// Keeps a reference to the source array.
			array = _array;
		}

		/// <summary>
		/// Returns the count()
		/// </summary>
		public int Count
		{ get { return array.Count; } }

		/// <summary>
		/// An item that is not a T reads as null, but still counts towards Count.
		/// </summary>
		public T this[int index]
		{ get { return array[index] as T; } }

		/// <summary>
		/// Items that are not a T yield null.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			// Iterates the source array lazily.
			foreach(S item in array)
				yield return item as T;
		}

		/// <summary>
		/// Same conversion as the generic enumerator.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Iterates the source array lazily.
			foreach(S item in array)
				yield return item as T;
		}
	}

	/// <summary>
	/// Refers to the data for an n = Count() array.  But only for elements of the
	/// array that are of type T.
	/// </summary>
	public class StrictSuperClassArray<T, S> : IArray<T> where T : class
	{
		/// <summary>
		/// The source array, used only by Refresh.
		/// </summary>
		IArray<S> array;
		/// <summary>
		/// A snapshot of the matching items; later changes to the source are seen only after
		/// Refresh.
		/// </summary>
		ArrayList<T> strict;

		/// <summary>
		/// Returns a new interface array
		/// </summary>
		public StrictSuperClassArray(IArray<S> _array)
		{
			// Keeps a reference to the source array.
			array = _array;
			// Starts the snapshot empty.
			strict = new ArrayList<T>();
			// Fills the snapshot straight away.
			Refresh();
		}

		/// <summary>
		/// Rebuilds the snapshot in source order, skipping items that are not a T.
		/// </summary>
		public void Refresh()
		{
			// Clears first so repeated calls do not duplicate items.
			strict.Clear();
			// Holds each converted item.
			T elt;
			// Walks the source array in order.
			foreach(S data in array)
			{
				// A failed cast gives null.
				elt = data as T;
				// Null items and non-T items are both left out.
				if (elt != null)
				{ strict.Add(elt); }
			}
		}

		/// <summary>
		/// Returns the count()
		/// </summary>
		public int Count
		{ get { return strict.Count; } }

		/// <summary>
		/// Indexes into the snapshot, so indices differ from the source's when items were skipped.
		/// </summary>
		public T this[int index]
		{ get { return strict[index]; } }

		/// <summary>
		/// Enumerates the snapshot, not the source.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{ return strict.GetEnumerator (); }

		/// <summary>
		/// Enumerates the snapshot, not the source.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{ return strict.GetEnumerator (); }
	}
}
