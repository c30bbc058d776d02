using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace IXMETRA.LinearAlgebra
{
	/// <summary>
	/// Individually indexed method. Use for matrix T * V() types
	/// </summary>
	public interface IVectorData
	{
		/// <summary>
		/// Return true if the vector is const
		/// </summary>
		bool IsConst {get;}

		/// <summary>
		/// Get the number of elements
		/// </summary>
		int Size {get;}

		/// <summary>
		/// Get a specific value
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		double GetValue(int i);

		/// <summary>
		/// Set a specific value
		/// </summary>
		/// <param name="i"></param>
		/// <param name="value"></param>
		void SetValue(int i, double value);
	}

	/// <summary>
	/// Negation of the value in another vector
	/// </summary>
	public class MinusVectorData : IVectorData
	{
		/// <summary>
		/// Construct the negation of _data
		/// </summary>
		/// <param name="_data"></param>
		public MinusVectorData(IVectorData _data)
		{
			// Wraps the source without copying it, so later changes to the source show through
			// negated.
			data = _data;
		}

		// IVectorData interface members
		/// <summary>
		/// Is the vector const?
		/// </summary>
		public virtual bool IsConst {get{ return data.IsConst;}}

		/// <summary>
		/// Get the vector size
		/// </summary>
		public virtual int Size {get{ return data.Size;}}

		/// <summary>
		/// Get the value at a specific slot in the vector
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public virtual double GetValue(int i)
		{
			// A view: reading negates the source value, for example a source of 3 gives -3.
			return -data.GetValue(i);
		}

		/// <summary>
		/// Set the value at a specific slot in the vector
		/// </summary>
		/// <param name="i"></param>
		/// <param name="value"></param>
		public virtual void SetValue(int i, double value)
		{
			// Writing stores the negated value, so reading back through this view returns value.
			data.SetValue(i, -value);
		}

		// private data
		private IVectorData data;
	}

	/// <summary>
	/// Data holder for IVector implementations.
	/// </summary>
	public class VectorData: IVectorData
	{
		/// <summary>
		/// Construct empty
		/// </summary>
		public VectorData()
		{
			// An empty vector keeps a null array; Size reports 0 for it.
			SetSize(0);
		}

		/// <summary>
		/// Constuct with a given size
		/// </summary>
		/// <param name="size"></param>
		public VectorData(int size)
		{
			 SetSize(size);
		}

		/// <summary>
		/// Constuct with a copy of the given data
		/// </summary>
		/// <param name="_data"></param>
		public VectorData(double[] _data)
		{
			// Always copies the elements, so later changes to the caller's array do not affect
			// this vector.
			Set(_data);
		}

		/// <summary>
		/// Constuct with a copy of the given vector
		/// </summary>
		/// <param name="vector"></param>
		public VectorData(IVector vector)
		{
			Set(vector);
		}

		/// <summary>
		/// Copy the given array of data into our data
		/// </summary>
		/// <param name="newData"></param>
		public void Set(double[] newData)
		{
			int newSize = newData.Length;
			int size = Size;
			// An equal length reuses the existing array in place, which avoids allocating on
			// repeated Sets.
			if (newSize == size)
			{
				// reuse our data
				for (int i = 0; i < newSize; i++)
				{
					data[i] = newData[i];
				}
				return;
			}
			// different sizes
			if (newSize == 0)
			{
				// but zero means dump current
				data = null;
				// A zero-length input drops the array instead of keeping an empty one.
				return;
			}
			data = new double[newSize];
			for (int i = 0; i < newSize; i++)
			{
				data[i] = newData[i];
			}
		}

		/// <summary>
		/// Copy the given vector into our data
		/// </summary>
		/// <param name="vector"></param>
		public void Set(IVector vector)
		{
			int vecSize = vector.Size;
			if (vecSize == 0)
			{
				data = null;
				return;
			}
			// Copies through the indexer so any IVector works, then reuses the array path above.
			double[] newData = new double[vecSize];
			for (int i = 0; i < vecSize; i++)
			{
				newData[i] = vector[i];
			}
			Set(newData);
		}

		// IVectorData interface members
		/// <summary>
		/// Is the vector const?
		/// </summary>
		public virtual bool IsConst {get{ return false;}}

		/// <summary>
		/// Get the vector size
		/// </summary>
		public virtual int Size
		{
			get
			{
				if (data == null)
				{
					return 0;
				}
				return data.Length;
			}
			set
			{
				SetSize(value);
			}
		}

		/// <summary>
		/// Vector-like indexer
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public double this[int i]
		{
			get
			{
				return GetValue(i);
			}
			set
			{
				SetValue(i, value);
			}
		}

		/// <summary>
		/// Get the value at a specific slot in the vector
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public virtual double GetValue(int i)
		{
			return data[i];
		}

		/// <summary>
		/// Set the value at a specific slot in the vector
		/// </summary>
		/// <param name="i"></param>
		/// <param name="value"></param>
		public virtual void SetValue(int i, double value)
		{
			data[i] = value;
		}

		/// <summary>
		/// Change the size of the data
		/// </summary>
		/// <param name="size"></param>
		public void SetSize(int size)
		{
			// Negative sizes are treated as zero.
			if (size < 0)
			{
				size = 0;
			}
			int mySize = Size;
			if (size == mySize)
			{
				return;
			}
			if (size == 0)
			{
				data = null;
				return;
			}
			double[] newData = new double[size];
			// Growing keeps old values and zero-fills the rest; shrinking truncates, for example
			// [1,2,3] resized to 2 becomes [1,2].
			int toCopy = (size < mySize) ? size : mySize;
			for (int i = 0; i < toCopy; i++)
			{
				newData[i] = data[i];
			}
			// fill with 0
			for (int i = toCopy; i < size; i++)
			{
				newData[i] = 0.0;
			}
			data = newData;
		}

		// private data
		private double[] data;
	}

	/// <summary>
	/// Standard implementation of IVector
	/// </summary>
	public class StandardVector : IVector
	{
		/// <summary>
		/// Construct empty
		/// </summary>
		public StandardVector()
		{
			data = new VectorData();
		}

		/// <summary>
		/// Construct with a zero vector of the given size
		/// </summary>
		/// <param name="size"></param>
		public StandardVector(int size)
		{
			data = new VectorData(size);
		}

		/// <summary>
		/// Construct with a copy of the given data
		/// </summary>
		/// <param name="arrayData"></param>
		public StandardVector(double[] arrayData)
		{
			data = new VectorData(arrayData);
		}

		/// <summary>
		/// Construct using the given data source. Use if you've implemented IVectorData.
		/// </summary>
		/// <param name="_data"></param>
		public StandardVector(IVectorData _data)
		{
			data = _data;
		}

		/// <summary>
		/// Construct with a copy of the given vector
		/// </summary>
		/// <param name="vector"></param>
		public StandardVector(IVector vector)
		{
			data = new VectorData(vector);
		}

		// IVector interface members

		/// <summary>
		/// Return a copy of this vector
		/// </summary>
		/// <returns></returns>
		public virtual IVector Clone()
		{
			// A deep copy; a negating view is copied into plain values.
			return new StandardVector(this);
		}

		/// <summary>
		/// Return the negation of this vector
		/// </summary>
		/// <returns></returns>
		public virtual IVector Minus()
		{
			// Returns a view over the same data, not a copy: writes to the negation change this
			// vector's values, stored negated.
			return new StandardVector(new MinusVectorData(data));
		}

		/// <summary>
		/// Get the number of elements
		/// </summary>
		public virtual int Size {get{return data.Size;}}

		/// <summary>
		/// Vector-like indexer
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public virtual double this[int i]
		{
			get
			{
				return data.GetValue(i);
			}
			set
			{
				data.SetValue(i, value);
			}
		}

		/// <summary>
		/// Add the given vector to this one
		/// </summary>
		/// <param name="toAdd"></param>
		/// <returns>null if worked on this vector, otherwise return the one we couldn't change</returns>
		public virtual IVector IncreaseBy(IVector toAdd)
		{
			// Adds over this vector's size only; a shorter toAdd throws, and extra elements in a
			// longer toAdd are ignored.
			int size = Size;
			for (int i = 0; i < size; i++)
			{
				data.SetValue(i, data.GetValue(i) + toAdd[i]);
			}
			// Always works in place and returns null, which tells the caller to keep this vector.
			return null;
		}

		// private data

		private IVectorData data;
	}

	/// <summary>
	/// The valued ordered set of doubles. 
	/// </summary>
	public class Vector : IEnumerable<double>
	{
		/// <summary>
		/// Construct empty
		/// </summary>
		public Vector()
		{
			// A null Vector differs from a size-zero one: it has no body, indexing returns 0, and
			// SetValue does nothing.
			vector = null;
		}

		/// <summary>
		/// Construct given the number of elements
		/// </summary>
		/// <param name="size"></param>
		public Vector(int size)
		{
			vector = new StandardVector(size);
		}

		/// <summary>
		/// Construct with a copy of the given data
		/// </summary>
		/// <param name="data"></param>
		public Vector(double[] data)
		{
			vector = new StandardVector(data);
		}

		/// <summary>
		/// Construct with a given vector
		/// </summary>
		/// <param name="body"></param>
		public Vector(IVector body)
		{
			vector = new StandardVector(body);
		}

		/// <summary>
		/// Construct with a given vector
		/// </summary>
		/// <param name="inVector"></param>
		/// <param name="negate"></param>
		public Vector(Vector inVector, bool negate)
		{
			if (inVector.IsNull)
			{
				return;
			}
			if (negate)
			{
				// Negation wraps the source vector's body, so the result shares storage with
				// inVector.
				vector = inVector.vector.Minus();
			}
			else
			{
				vector = inVector.vector.Clone();
			}
		}

		/// <summary>
		/// Return a reasonable copy of us
		/// </summary>
		/// <returns></returns>
		public Vector Clone()
		{
			return new Vector(this, false);
		}

		/// <summary>
		/// Negation
		/// </summary>
		/// <param name="vect"></param>
		/// <returns></returns>
		public static Vector operator-(Vector vect)
		{
			return new Vector(vect, true);
		}

		/// <summary>
		/// Add to this vector
		/// </summary>
		/// <param name="inVector"></param>
		public void AddTo(Vector inVector)
		{
			AddTo(this, inVector);
		}

		/// <summary>
		/// Add to this vector
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		public static void AddTo(Vector lhs, Vector rhs)
		{
			if (lhs.IsNull)
			{
				// Adding into a null Vector copies rhs's body, so later in-place changes to
				// either do not affect the other.
				lhs.vector = rhs.Exists ? rhs.vector.Clone() : null;
				return;
			}
			if (rhs.Exists)
			{
				IVector result = lhs.vector.IncreaseBy(rhs.vector);
				if (result != null)
				{
					// A non-null result means the body could not be changed in place, so it is
					// replaced by the returned vector.
					lhs.vector = result;
				}
			}
		}

		/// <summary>
		/// Add two Vectors (returns a true Vector)
		/// </summary>
		/// <param name="one"></param>
		/// <param name="two"></param>
		/// <returns></returns>
		public static Vector Add(Vector one, Vector two)
		{
			if (one.IsNull)
			{
				// With one operand null this returns the other operand itself, not a copy, so
				// mutating the result changes that input.
				return two;
			}
			if (two.IsNull)
			{
				return one;
			}
			Vector rValue = one.Clone();
			rValue.AddTo(two);
			return rValue;
		}

		/// <summary>
		/// Add to this Vector
		/// </summary>
		/// <param name="one"></param>
		/// <param name="two"></param>
		/// <returns></returns>
		public static Vector operator+(Vector one, Vector two)
		{
			return Add(one, two);
		}

		/// <summary>
		/// Add to this Vector (returns a true Vector)
		/// </summary>
		/// <param name="one"></param>
		/// <param name="two"></param>
		/// <returns></returns>
		public static Vector operator-(Vector one, Vector two)
		{
			// Subtraction adds a negation view of two; the clone of one in Add keeps one
			// unchanged.
			return Add(one, -two);
		}

		/// <summary>
		/// Return true if there is not vector
		/// </summary>
		public bool IsNull
		{
			get
			{
				return vector == null;
			}
		}

		/// <summary>
		/// Return true if there is a vector
		/// </summary>
		public bool Exists
		{
			get
			{
				return vector != null;
			}
		}

		/// <summary>
		/// Get the number of elements
		/// </summary>
		public int Size
		{
			get
			{
				if (!Exists)
				{
					return 0;
				}
				return vector.Size;
			}
		}

		/// <summary>
		/// Vector-like indexer
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public double this[int i]
		{
			get
			{
				return GetValue(i);
			}
			set
			{
				SetValue(i, value);
			}
		}

		/// <summary>
		/// Get the Euclidean (Dot) product of two Vectors
		/// </summary>
		/// <param name="inVector"></param>
		/// <returns></returns>
		public double Dot(Vector inVector)
		{
			if (IsNull || inVector.IsNull)
			{
				// nullity
				return 0.0;
			}
			// Mismatched sizes give 0 rather than an error, the same result as a null operand.
			if (Size != inVector.Size)
			{
				// badity
				return 0.0;
			}
			int size = Size;
			double rValue = 0;
			for (int i = 0; i < size; i++)
			{
				rValue += vector[i] * inVector[i];
			}
			return rValue;
		}

		/// <summary>
		/// Decompose our Vector into it's composite covariance Matrix
		/// </summary>
		/// <returns></returns>
		public Matrix VTV()
		{
			if (IsNull)
			{
				return new Matrix();
			}
			int size = vector.Size;
			Matrix rValue = Matrix.CreateSymmetric(size);
			for (int i = 0; i < size; i++)
			{
				// Only the upper triangle j >= i is filled; Matrix.CreateSymmetric is relied on to
				// supply the lower half, for example [1,2] gives 1, 2, 4 for entries (0,0), (0,1),
				// (1,1).
				for (int j = i; j < size; j++)
				{
					rValue[i, j] = vector[i] * vector[j];
				}
			}
			return rValue;
		}

		/// <summary>
		/// Norm of Vector (largest element)
		/// </summary>
		public double Norm
		{
			// This is the infinity norm, the largest absolute element; for example [3,-7,2] gives
			// 7.
			get
			{
				if (IsNull)
				{
					return 0.0;
				}
				double rValue = 0.0;
				int size = Size;
				for (int i = 0; i < size; i++)
				{
					double value = vector[i];
					double dAbs = (value < 0.0) ? -value : value;
					if (dAbs > rValue)
					{
						rValue = dAbs;
					}
				}
				return rValue;
			}
		}

		/// <summary>
		/// Magnitude (squared) of Vector (Length squared)
		/// </summary>
		public double Magnitude2
		{
			get
			{
				if (IsNull)
				{
					return 0.0;
				}
				double rValue = 0.0;
				int size = Size;
				for (int i = 0; i < size; i++)
				{
					double value = vector[i];
					rValue += value * value;
				}
				return rValue;
			}
		}

		/// <summary>
		/// Magnitude of Vector (Length)
		/// </summary>
		public double Magnitude
		{
			get
			{
				// For example [3,4] has Magnitude2 25 and Magnitude 5.
				return Number.Root(Magnitude2);
			}
		}

		/// <summary>
		/// Reset to NULL
		/// </summary>
		public void Reset()
		{
			vector = null;
		}

		/// <summary>
		/// Get a specified element
		/// </summary>
		/// <param name="i"></param>
		/// <returns></returns>
		public double GetValue(int i)
		{
			if (!IsNull)
			{
				return vector[i];
			}
			return 0.0;
		}

		/// <summary>
		/// Set a specified element
		/// </summary>
		/// <param name="i"></param>
		/// <param name="value"></param>
		public void SetValue(int i, double value)
		{
			if (IsNull)
			{
				return;
			}
			vector[i] = value;
		}

		/// <summary>
		/// Increment a single element
		/// </summary>
		/// <param name="i">The element</param>
		/// <param name="dValue">The amount to increase</param>
		public void IncrementValue(int i, double dValue)
		{
			if (IsNull)
			{
				return;
			}
			vector[i] = vector[i] + dValue;
		}

		/// <summary>
		/// Set all elements to zero
		/// </summary>
		public void SetAllZero()
		{
			SetAllTo(0.0);
		}

		/// <summary>
		/// Set all elements to a specific value
		/// </summary>
		/// <param name="value"></param>
		public void SetAllTo(double value)
		{
			if (IsNull)
			{
				return;
			}
			int size = Size;
			for (int i = 0; i < size; i++)
			{
				vector[i] = value;
			}
		}

		/// <summary>
		/// Create a null Vector
		/// </summary>
		/// <returns></returns>
		public static Vector Null
		{
			get
			{
				return new Vector();
			}
		}

		/// <summary>
		/// Return a Vector of zeros
		/// </summary>
		public static Vector GetZero(int size)
		{
			return new Vector(size);
		}

		/// <summary>
		/// Convert this Vector to a string (Single line)
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			if (IsNull)
			{
				return "[ null ]";
			}
			StringBuilder rValue = new StringBuilder();
			rValue.Append("[");
			int size = vector.Size;
			const int MaxPrint = 6;
			// Prints only the first 6 values, then how many were left out; for example 10 values
			// end with " ... (4)".
			if (size > MaxPrint)
			{
				for (int i = 0; i < MaxPrint; i++)
				{
					rValue.Append(string.Format(" {0}", vector[i]));
				}
				rValue.Append(string.Format(" ... ({0})", size - MaxPrint));
			}
			else
			{
				for (int i = 0; i < size; i++)
				{
					rValue.Append(string.Format(" {0}", vector[i]));
				}
			}
			rValue.Append(" ]");
			return rValue.ToString();
		}

		/// <summary>
		/// Print Vector vertically (As a column)
		/// </summary>
		/// <param name="name"></param>
		/// <param name="front"></param>
		/// <param name="dp"></param>
		/// <returns></returns>
		public string PrintVert(string name, int front, int dp)
		{ 
			if (IsNull)
			{
				if (string.IsNullOrEmpty(name))
				{
					return "[ null ]";
				}
				return name + " = [ null ]";
			}
			// use this format per value
			string format = Utility.CreateFormatString(0, front, dp, false) + " ";
			// Estimated width of one formatted value: front digits plus a point and dp decimals
			// when dp is above zero, used only to size the builder.
			int tsLength = front;
			if (dp > 0)
			{
				tsLength += 1 + dp;
			}
			int size = Size;
			StringBuilder rValue = new StringBuilder();
			// Only a starting capacity; the builder still grows if values print wider than the
			// estimate.
			rValue.Capacity = (size * (tsLength + 6)) + (name == null ? 0 : name.Length) + 10;
			if (!string.IsNullOrEmpty(name))
			{
				rValue.AppendLine(name + ":");
			}
			for (int row = 0; row < size; row++)
			{
				double value = GetValue(row);
				rValue.Append("| ");

				rValue.AppendFormat(format, value);

				rValue.Append("|");
				rValue.AppendLine();
			}
			return rValue.ToString();
		}

		/// <summary>
		/// Print Vector horizontally (As a row)
		/// </summary>
		/// <param name="name"></param>
		/// <param name="front"></param>
		/// <param name="dp"></param>
		/// <returns></returns>
		public string PrintHoriz(string name, int front, int dp)
		{ 
			if (IsNull)
			{
				if (string.IsNullOrEmpty(name))
				{
					return "[ null ]";
				}
				return name + " = [ null ]";
			}
			// use this format per value
			string format = Utility.CreateFormatString(0, front, dp, false) + " ";
			int tsLength = front;
			if (dp > 0)
			{
				tsLength += 1 + dp;
			}
			int size = Size;
			StringBuilder rValue = new StringBuilder();
			rValue.Capacity = (size * (tsLength + 6)) + (name == null ? 0 : name.Length) + 10;
			if (!string.IsNullOrEmpty(name))
			{
                rValue.Append(name + ": | ");
			}
			for (int row = 0; row < size; row++)
			{
				double value = GetValue(row);

				rValue.AppendFormat(format, value);
			}
			rValue.Append("|");
			return rValue.ToString();
		}

		/// <summary>
		/// A null Vector enumerates as empty rather than throwing.
		/// </summary>
		public IEnumerator<double> GetEnumerator()
		{
			// doesn't freak if (IsNull)...
			if (Exists)
			{
				int size = vector.Size;
				for (int i = 0; i < size; i++)
				{
					yield return vector[i];
				}
			}
		}

		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Private data
		/// </summary>
		private IVector vector;
	}
}
