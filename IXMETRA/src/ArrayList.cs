using System;
using System.Collections.Generic;
using System.Text;

namespace IXMETRA
{
	/// <summary>
	/// Provides a public class for arrays of IXMETRA classes.  This is a wrapper from
	/// the List type but includes IXMETRA support.
	/// </summary>
	public class ArrayList<T> : IArray<T>
	{
		/// <summary>
		/// Wrapped list; the List constructor shares the caller's list instead of copying it.
		/// </summary>
		List<T> list;

		/// <summary>
		/// Creates a new empty array.
		/// </summary>
		public ArrayList()
		{ list = new List<T>(); }

		/// <summary>
		/// Creates a new array using the given List of T's.
		/// </summary>
		/// <param name="_list">the List to use</param>
		public ArrayList(List<T> _list)
		{ list = _list; }

		/// <summary>
		/// Values are initialised the the given collection.
		/// </summary>
		/// <param name="collection">the new items</param>
		public ArrayList(IEnumerable<T> collection)
		{ list = new List<T> (collection); }

		/// <summary>
		/// Copy constructor.  Copies all elements of the given array.
		/// </summary>
		/// <param name="array">the array to copy</param>
		public ArrayList(ArrayList<T> array)
		{ list = new List<T> (array.list); }

		/// <summary>
		/// Creates a "clone" of this array.
		/// </summary>
		/// <returns>the clone</returns>
		public ArrayList<T> Clone()
		{ return new ArrayList<T>(this); }

		/// <summary>
		/// Sets the array to precisely the given collection.  The items in the
		/// existing array are removed.
		/// </summary>
		/// <param name="collection">the collection to copy</param>
		public void Set(IEnumerable<T> collection)
		{
			// Clears before copying in; passing this array itself would therefore leave it empty.
			list.Clear();
			// Copies in the collection's order.
			foreach (T t in collection)
				list.Add(t);
		}

		/// <summary>
		/// Sets the array to precisely the given array (same as Set).
		/// </summary>
		/// <param name="array">the array to copy</param>
		public void Copy(ArrayList<T> array)
		{ Set(array); }

		/// <summary>
		/// Returns the underlying List for this array
		/// </summary>
		public List<T> List
		{ get { return list; } }

		/// <summary>
		/// Returns the first index of the given item, or -1 if the index
		/// is not found.
		/// </summary>
		/// <param name="item">the item to find</param>
		public int IndexOf(T item)
		{
			// Returns -1 when the item is absent.
			return list.IndexOf(item);
		}

		/// <summary>
		/// Removes all elements from this array
		/// </summary>
		public void Clear()
		{ list.Clear(); }

		/// <summary>
		/// Adds the given item to the end of this array and returns the item added.
		/// </summary>
		/// <param name="toAdd">the item to add</param>
		/// <returns>the value that was added</returns>
		public T Add(T toAdd)
		{
			// Adds at the end.
			list.Add(toAdd);
			// Returns the item so calls can be chained.
			return toAdd;
		}

		/// <summary>
		/// Inserts the given item at the given index in this array and returns the
		/// item that was inserted.
		/// </summary>
		/// <param name="at">the index where to insert the item</param>
		/// <param name="toInsert">the item to insert</param>
		/// <returns>the value that was inserted</returns>
		public T Insert(int at, T toInsert)
		{
			// Existing items from index at onward move up by one.
			list.Insert(at, toInsert);
			// Returns the item so calls can be chained.
			return toInsert;
		}

		/// <summary>
		/// Prints this array in conventional C# form { items delimiting with a comma }
		/// </summary>
		/// <returns>the string version of this array.</returns>
		public override string ToString()
		{
			// Builds the text in one buffer.
			StringBuilder str = new StringBuilder();
			// Starting capacity only; the builder still grows if needed.
			str.Capacity = 300;
			// Opening brace.
			str.Append("{ ");
			// Decides between full and shortened output.
			int nList = list.Count;
			// Six or more items print as the first three and the last, e.g. "{ 1, 2, 3, ... 9 }".
			if (nList > 5)
			{
				// First item.
				str.Append(list[0].ToString());
				// Separator.
				str.Append(", ");
				// Second item.
				str.Append(list[1].ToString());
				// Separator.
				str.Append(", ");
				// Third item.
				str.Append(list[2].ToString());
				// Marks the items left out.
				str.Append(", ... ");
				// Last item.
				str.Append(list[Count - 1].ToString());
			}
			else
			{
				// Puts a separator before every item but the first.
				bool beenHere = false;
				// All items are printed when there are five or fewer.
				foreach (T obj in list)
				{
					// No separator before the first item.
					if (beenHere)
					{ str.Append(", "); }
					// A null item throws here.
					str.Append(obj.ToString());
					// Later items get a leading separator.
					beenHere = true;
				}
			}

			// Closing brace.
			str.Append(" }");
			// Returns the text.
			return str.ToString();
		}

		/// <summary>
		/// Returns, or sets, the first element of the array
		/// </summary>
		public T First
		{ get { return list[0]; } set { list[0] = value; } }

		/// <summary>
		/// Returns, or sets, the last element of the array.  Equivalent to
		/// this[Count() - 1]
		/// </summary>
		public T Last
		{ get { return list[list.Count - 1]; } set { list[list.Count - 1] = value; } }

		/// <summary>
		/// Returns true iff this array is empty.
		/// </summary>
		public bool IsEmpty
		{ get { return (list.Count == 0); } }

		/// <summary>
		/// The count of the number of items in the array n = Count() (n is user given name)
		/// </summary>
		public int Count
		{ get { return list.Count; } }

		/// <summary>
		/// Gets the item at the given index.
		/// </summary>
		/// <param name="index">the required 0-based index</param>
		/// <returns>the value at the given index.</returns>
		public T this[int index]
		{ get { return list[index]; } }

		#region IEnumerable<T> Members
		/// <summary>
		/// Creates an enumerator for an instance of this array.
		/// </summary>
		/// <returns>the new enumerator</returns>
		public IEnumerator<T> GetEnumerator()
		{
			// The List enumerator throws if the list changes during enumeration.
			return list.GetEnumerator();
		}
		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// Same enumerator as the generic version.
			return list.GetEnumerator();
		}
		#endregion

	}
}
