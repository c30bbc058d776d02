using IXMETRA;

namespace IXMETRA.LinearAlgebra
{
	/*
	 * Matrix
	 * ======
	 * 
	 * This class is very important.  A lot of its behaviour is interesting since
	 * it is often easier, cleaner, and faster to implement different types of
	 * matrices, each to do special things; however, it is convenient to have a
	 * common interface to all of the different types of matrix, as well as
	 * convenient handlers to determine the specific of a particular matrix.
	 * 
	 * We achieve this by declaring an interface IMatrix, but using Matrix as the
	 * exposed class.  Matrix itself holds a variable of type IMatrix, which may
	 * be SquareMatrix, RectMatrix, SymmetricMatrix, or DiagonalMatrix depending
	 * on the Matrix type.  In this way we can have different implementation of
	 * these interface functions, but use the Matrix class as the externally
	 * available type.
	 */
	/// <summary>
	/// Provides a family of matrices, including square, rectangular, symmetric,
	/// and diagonal matrices.  When possible the specialised types (square,
	/// symmetric and diagonal) are less memory intensive than the more general
	/// types.
	/// </summary>
	public class Matrix : System.Collections.Generic.IEnumerable<double>
	{
		/// <summary>
		/// Null while the Matrix is in its null state; most members test Exists or IsNull first,
		/// but IsSquare, NmrRow, NmrCol, Size, SetAllTo and SameDimensionAs dereference it directly
		/// and throw on a null matrix.
		/// </summary>
		private IMatrix matrix;

		/// <summary>
		/// Default constructor, initialises a null matrix.
		/// </summary>
		public Matrix ()
		{ matrix = null; }

		/// <summary>
		/// Initialises a square matrix of the given size.
		/// </summary>
		/// <param name="size">the size of the matrix</param>
		public Matrix (int size)
		{ matrix = new SquareMatrix (size); }

		/// <summary>
		/// Initialises a rectangular matrix of the given size (square if nRow = nCol).
		/// </summary>
		/// <param name="nRow">number of rows</param>
		/// <param name="nCol">number of columns</param>
		public Matrix (int nRow, int nCol)
		{
			// Equal dimensions give the square representation, so Matrix(3, 3) reports IsSquare
			// and prints as "squa:3" rather than "3x3".
			if (nRow == nCol)
			{ matrix = new SquareMatrix (nRow); }
			else
			{ matrix = new RectMatrix (nRow, nCol); }
		}

		/// <summary>
		/// Initialises a rectangular matrix with the given data.
		/// </summary>
		/// <param name="rect">the data to hold</param>
		public Matrix (IRectData rect)
		{ matrix = new RectMatrix (rect); }

		/// <summary>
		/// Initialises a square matrix with the given data.
		/// </summary>
		/// <param name="square">the data to hold</param>
		public Matrix (ISquareData square)
		{ matrix = new SquareMatrix (square); }

		/// <summary>
		/// Initialises a symmetric matrix with the given data.
		/// </summary>
		/// <param name="symmetric">the data to hold</param>
		public Matrix (ISymmetricData symmetric)
		{ matrix = new SymmetricMatrix (symmetric); }

		/// <summary>
		/// Initialises a diagonal matrix with the given data.
		/// </summary>
		/// <param name="diag">the data to hold</param>
		public Matrix (IDiagonalData diag)
		{ matrix = new DiagonalMatrix (diag); }

		/// <summary>
		/// Initialiseses a matrix of the given type.  (Used internally, but should
		/// probably be used by anyone else).
		/// </summary>
		/// <param name="_matrix">the data holder underlying the matrix</param>
		public Matrix (IMatrix _matrix)
		{ matrix = _matrix; }

		/// <summary>
		/// Chooses the representation from the array's shape: a 2x2 grid becomes square and a 2x3
		/// grid rectangular; symmetric or diagonal data is never detected here.
		/// </summary>
		public Matrix(double[,] grid)
		{
			// GetLength(0) is the row count and GetLength(1) the column count of the grid.
			if (grid.GetLength(0) == grid.GetLength(1))
			{ matrix = new SquareMatrix(grid); }
			else
			{ matrix = new RectMatrix(grid); }
		}

		/// <summary>
		/// Initialises a rectangular matrix of the given size (square if nRow = nCol).
		/// </summary>
		/// <param name="nRow">number of rows</param>
		/// <param name="nCol">number of columns</param>
		/// <returns>the created matrix</returns>
		public static Matrix Create (int nRow, int nCol) { return new Matrix (nRow, nCol); }

		/// <summary>
		/// Initialises a square matrix of the given size.
		/// </summary>
		/// <param name="size">the size of the matrix</param>
		/// <returns>the created matrix</returns>
		public static Matrix CreateSquare (int size) { return new Matrix (size); }

		/// <summary>
		/// Initialises a symmetric matrix of the given size.
		/// </summary>
		/// <param name="size">the size of the matrix</param>
		/// <returns>the created matrix</returns>
		public static Matrix CreateSymmetric (int size) { return new Matrix (new SymmetricMatrix (size)); }

		/// <summary>
		/// Initialises a diagonal matrix of the given size.
		/// </summary>
		/// <param name="size">the size of the matrix</param>
		/// <returns>the created matrix</returns>
		public static Matrix CreateDiagonal (int size) { return new Matrix (new DiagonalMatrix (size)); }

		/// <summary>
		/// Initialises a diagonal matrix with the given elements.
		/// </summary>
		/// <param name="diag">the elements to insert in the diagonal</param>
		/// <returns>the created matrix</returns>
		public static Matrix CreateDiagonal (double[] diag) { return new Matrix (new DiagonalMatrix (diag)); }

		/// <summary>
		/// Creates a copy of this matrix
		/// </summary>
		/// <returns>the copy</returns>
		public Matrix Clone ()
		{
			// A null matrix clones to a new null matrix rather than sharing this instance.
			if (!Exists)
			{ return new Matrix (); }

			// CloneData yields a separate holder, so later writes to either matrix do not reach
			// the other.
			return new Matrix (matrix.CloneData ());
		}

		/// <summary>
		/// Returns true if this matrix is null.
		/// </summary>
		public bool IsNull { get { return (matrix == null); } }

		/// <summary>
		/// Returns true if this matrix is not null.
		/// </summary>
		public bool Exists { get { return (matrix != null); } }

		/// <summary>
		/// Copies the data from the toCopy matrix to this matrix.
		/// </summary>
		/// <param name="toCopy">the matrix to copy from</param>
		public void Assign (Matrix toCopy)
		{
			// Copying a null matrix makes this one null too, dropping whatever it held.
			if (toCopy.IsNull)
			{ matrix = null; return; }

			// Takes a copy, not the same holder, so toCopy and this can change independently
			// afterwards.
			matrix = toCopy.matrix.CloneData ();
		}

		/// <summary>
		/// Returns true if this is a square matrix (square, symmetric, or
		/// diagonal).
		/// </summary>
		public bool IsSquare { get { return matrix.IsSquare; } }

		/// <summary>
		/// Returns true if this is a symmetric matrix (symmetric, or diagonal).
		/// </summary>
		public bool IsSymmetric { get { return (matrix is ISymmetricMatrix); } }

		/// <summary>
		/// Returns true if this is a diagonal matrix.
		/// </summary>
		public bool IsDiagonal { get { return (matrix is IDiagonalMatrix); } }

		/// <summary>
		/// Returns the size of the matrix:  if this is square, symmetric, or
		/// diagonal this returns the number of rows.  Otherwise returns 0.
		/// </summary>
		public int Size
		{ get { if (!IsSquare) { return 0; } return NmrRow; } }

		/// <summary>
		/// Returns the number of rows in this matrix.
		/// </summary>
		public int NmrRow { get { return matrix.NmrRow; } }

		/// <summary>
		/// Returns the number of columns in this matrix.
		/// </summary>
		public int NmrCol { get { return matrix.NmrCol; } }

		/// <summary>
		/// Removes the underlying matrix leaving just a null matrix.
		/// </summary>
		public void Reset ()
		{ matrix = null; }

		/// <summary>
		/// Returns true if this matrix has the same dimension as matrix, that is,
		/// has the same number of rows and columns.
		/// </summary>
		/// <param name="matrix">the matrix to compare to</param>
		/// <returns>same dimension</returns>
		public bool SameDimensionAs (Matrix matrix)
		{ return ((NmrRow == matrix.NmrRow) && (NmrCol == matrix.NmrCol)); }

		/// <summary>
		/// The value at [row, col] (the same as calling GetValue).  If this matrix
		/// is a symmetric matrix, then the value at [row,col] is the same as the
		/// value at [col,row], whichever parameter order you give.
		/// </summary>
		public double this[int row, int col]
		{
			// Reads go through GetValue, so a null matrix reads as 0.0 instead of throwing.
			get { return GetValue (row, col); }
			// Writes go through SetExpectedValue, so on a symmetric matrix assigning [r, c] also
			// makes [c, r] read back the same value.
			set { SetExpectedValue (row, col, value); }
		}

		/// <summary>
		/// Returns the value at row, col index (zero based).  If this matrix
		/// is a symmetric matrix, then the value at [row,col] is the same as the
		/// value at [col,row], whichever parameter order you give.
		/// </summary>
		/// <param name="row">the row index</param>
		/// <param name="col">the column index</param>
		/// <returns>the value at row, col index.</returns>
		public double GetValue (int row, int col)
		{
			// A null matrix reads as zero at every index, whatever the indices.
			if (!Exists)
			{ return 0.0; }
			return matrix.GetValue (row, col);
		}

		/// <summary>
		/// Sets the value at [row, col].  If this matrix is a symmetric matrix
		/// then the expect side effects are automatically applied.
		/// </summary>
		/// <param name="row">the row index</param>
		/// <param name="col">the column index</param>
		/// <param name="value">the value</param>
		public void SetExpectedValue (int row, int col, double value)
		{
			// Symmetric also covers diagonal holders, since IsSymmetric is a type test on
			// ISymmetricMatrix.
			if (IsSymmetric)
			{ SetSymmetricValue (row, col, value); }
			else
			{ SetValue (row, col, value); }
		}

		/// <summary>
		/// Sets the value at [row, col].  If this matrix is a symmetric matrix
		/// then the value will be different than expected because there is no
		/// provision for the [col, row] element.  Use SetExpectedValue instead of
		/// this to avoid problem.
		/// </summary>
		/// <param name="row">the row index</param>
		/// <param name="col">the column index</param>
		/// <param name="value">the value</param>
		public void SetValue (int row, int col, double value)
		{
			// Writes to a null matrix are silently dropped.
			if (IsNull)
			{ return; } // do nothing

			// else ...
			IMatrix nextType = matrix.SetValue (row, col, value);
			// A non-null return means the holder could not hold the value in its current shape and
			// handed back a different representation; it replaces the old one.
			if (nextType != null)
			{ matrix = nextType; }
		}

		/// <summary>
		/// Sets the value at [row, col].  If this matrix is a symmetric matrix
		/// then the side effect is implemented, that is the same data is set at
		/// [row, col] and [col,row].  For this reason this function is a little
		/// slower than SetValue, and you should you have prior knowledge of the
		/// type of matrix you have.
		/// </summary>
		/// <param name="row">the row index</param>
		/// <param name="col">the column index</param>
		/// <param name="value">the value</param>
		public void SetSymmetricValue (int row, int col, double value)
		{
			// Writes to a null matrix are silently dropped.
			if (IsNull)
			{ return; } // do nothing

			// else ...
			IMatrix nextType = matrix.SetSymValue (row, col, value);
			// As in SetValue, a non-null return replaces the holder with the representation able
			// to keep the value.
			if (nextType != null)
			{ matrix = nextType; }
		}

		/// <summary>
		/// Sets all of the values of this matrix to zero.
		/// </summary>
		public void SetAllZero ()
		{ SetAllTo (0.0); }

		/// <summary>
		/// Sets all of the values of this matrix to the given value.
		/// </summary>
		/// <param name="value">the value to set</param>
		public void SetAllTo (double value)
		{ matrix.SetAllTo (value); }

		/// <summary>
		/// Returns a new matrix that is the transpose of this.  If this matrix is
		/// null then the returned matrix is also null
		/// </summary>
		/// <returns>the tansposed matrix</returns>
		public Matrix Transpose ()
		{
			// A null matrix transposes to a new null matrix.
			if (!Exists)
			{ return new Matrix (); }

			return new Matrix (matrix.Transpose ());
		}

		/// <summary>
		/// Returns a new matrix that is a -ve of this.  If this matrix is
		/// null then the returned matrix is also null
		/// </summary>
		/// <returns>a -ve matrix</returns>
		public Matrix Negate ()
		{
			// A null matrix negates to a new null matrix.
			if (!Exists)
			{ return new Matrix (); }

			return new Matrix (matrix.Minus ());
		}

		/// <summary>
		/// Returns a new matrix that is a -ve of this.  If this matrix is
		/// null then the returned matrix is also null
		/// </summary>
		/// <param name="m">the matrix to negate</param>
		/// <returns>a -ve matrix</returns>
		public static Matrix operator - (Matrix m)
		{
			// Null stays null, which lets one - two with a null two reduce to one + null.
			if (!m.Exists)
			{ return new Matrix (); }

			return new Matrix (m.matrix.Minus ());
		}

		/// <summary>
		/// Adds the toAdd matrix to this matrix ("this += toAdd").  If this is
		/// null then makes this the same as the toAdd matrix.  If the toAdd
		/// matrix is null then this matrix is unchanged.
		/// </summary>
		/// <param name="toAdd">the matrix to add</param>
		public void AddTo (Matrix toAdd)
		{ AddTo (this, toAdd); }

		/// <summary>
		/// Adds the rhs to the lhs matrix ("lhs += rhs").  If lhs is null then
		/// makes lhs the same as the rhs matrix.  If the rhs matrix is null then
		/// the lhs matrix is unchanged.
		/// </summary>
		/// <param name="lhs">a matrix</param>
		/// <param name="rhs">the matrix to add to lhs</param>
		public static void AddTo (Matrix lhs, Matrix rhs)
		{
			// Null lhs takes a copy of rhs's holder, so the two matrices can change independently
			// afterwards.
			if (lhs.IsNull)
			{ lhs.matrix = (rhs.IsNull ? null : rhs.matrix.CloneData ()); return; }

			// else ...

			if (rhs.Exists)
			{
				// IncreaseBy works in place; a non-null result is a new holder that replaces
				// lhs's, for instance when the sum no longer fits the old shape.
				IMatrix type = lhs.matrix.IncreaseBy (rhs.matrix);
				if (type != null)
				{ lhs.matrix = type; }
			}
		}

		/// <summary>
		/// Returns a sum of the two matrices.  If either matrix is null then
		/// returns the other matrix.  If both matrix are null returns a
		/// null matrix.
		/// </summary>
		/// <param name="one">a matrix</param>
		/// <param name="two">another matrix</param>
		/// <returns> one + two</returns>
		public static Matrix Add (Matrix one, Matrix two)
		{
			// Returns the other operand itself, not a copy, so changing the result of null + m
			// also changes m.
			if (one.IsNull)
			{ return two; }
			if (two.IsNull)
			{ return one; }

			// Clone first so that AddTo changes the copy and neither operand.
			Matrix ret = one.Clone ();
			ret.AddTo (two);
			return ret;
		}

		/// <summary>
		/// Returns the product of this matrix with a given matrix using the normal
		/// rules of matrix multiplication.  If both matrices are square, symmetric
		/// (or diagonal) the the returned matrix is square, symmetric (or
		/// diagonal).
		/// </summary>
		/// <param name="one">this matrix</param>
		/// <param name="two">the matrix to transform this with</param>
		/// <returns>a transformed matrix</returns>
		public static Matrix Times (Matrix one, Matrix two)
		{
			// Any null operand gives a null product.
			if (one.IsNull || two.IsNull)
			{ return new Matrix (); }

			// The result's representation is decided by the holder's Times.
			return new Matrix (one.matrix.Times (two.matrix));
		}

		/// <summary>
		/// Returns a sum of the two matrices.  If either matrix is null then
		/// returns the other matrix.  If both matrix are null returns a
		/// null matrix.
		/// </summary>
		/// <param name="one">a matrix</param>
		/// <param name="two">another matrix</param>
		/// <returns> one + two</returns>
		public static Matrix operator + (Matrix one, Matrix two)
		{ return Add (one, two); }

		/// <summary>
		/// Returns a difference of the two matrices.  If one is null then returns
		/// -two, if two is null then returns one.
		/// </summary>
		/// <param name="one">a matrix</param>
		/// <param name="two">another matrix</param>
		/// <returns> one - two</returns>
		public static Matrix operator - (Matrix one, Matrix two)
		{ return Add (one, -two); }

		/// <summary>
		/// Returns a product of the two matrices.  If either matrix is null then
		/// returns null.
		/// </summary>
		/// <param name="one">a matrix</param>
		/// <param name="two">another matrix</param>
		/// <returns> one * two</returns>
		public static Matrix operator * (Matrix one, Matrix two)
		{ return Times (one, two); }

		/// <summary>
		/// Returns a new matrix that is the inverse of this matrix.  If this
		/// matrix is null then the returned matrix is also null.
		/// </summary>
		/// <returns>the inverse matrix</returns>
		public Matrix Inverse ()
		{
			// A null matrix inverts to a null matrix.
			if (!Exists)
			{ return new Matrix (); }

			return new Matrix (matrix.Inverse ());
		}

		/// <summary>
		/// Returns a new Matrix that is this matrix times its transpose.  The
		/// returned matrix is always symmetric.  Useful for eg covariance
		/// calculations.  If this matrix is null then the result is also null.
		/// </summary>
		/// <returns>the new symmetric matrix</returns>
		public Matrix TimesByTranspose ()
		{
			// A null matrix gives a null result.
			if (!Exists)
			{ return new Matrix (); }

			// SymTrans is expected to return a symmetric holder for this times its transpose.
			return new Matrix (matrix.SymTrans ());
		}

		/// <summary>
		/// Returns a new Matrix equal to the transform of this matrix by the
		/// matrix transform.  If either matrix is null then the result is also
		/// null.
		/// </summary>
		/// <param name="transform">The Matrix to transform this matrix with</param>
		/// <returns>the transformed matrix</returns>
		public Matrix TransformBy (Matrix transform)
		{
			// If either side is null the result is null.
			if (!Exists || !transform.Exists)
			{ return new Matrix (); }

			return new Matrix (matrix.TransformBy (transform.matrix));
		}

		/// <summary>
		/// Calculates the product of matrix a times vector b.  This is matrix
		/// multiplication, with (conventionally) the vector being the column
		/// matrix.  The multiplication will be performed if the number of
		/// columns of a are equal to the size of b.  The size of the resulting
		/// vector is the number of rows of matrix a.
		/// </summary>
		/// <param name="a">the matrix</param>
		/// <param name="b">the column vector</param>
		/// <returns>the c, the product of the matrix operation</returns>
		public static Vector Times (Matrix a, Vector b)
		{
			// Null on either side, or a size mismatch below, returns Vector.Null rather than
			// throwing.
			if (a.IsNull || b.IsNull)
			{ return Vector.Null; }
			// Example: a 2x3 matrix needs a vector of size 3 and gives a vector of size 2.
			int nR = a.NmrRow;
			// nC must equal b.Size for the product to be defined.
			int nC = a.NmrCol;
			// A size mismatch returns Vector.Null rather than throwing.
			if (nC != b.Size)
			{ return Vector.Null; } // dimensions don't match

			// The result has one entry per row of a.
			Vector c = new Vector (nR);
			// Each entry is the dot product of row r with b: c[r] = sum over j of a[r, j] * b[j].
			for (int r = 0; r < nR; r++)
			{
				// Reset for each row so every entry starts from zero.
				double sum = 0;
				// Loops over the columns of a, which match the entries of b.
				for (int j = 0; j < nC; j++)
				{ sum += a[r, j] * b[j]; }
				// Stores the finished dot product for row r.
				c[r] = sum;
			}
			// Returns the column vector of length nR.
			return c;
		}

		/// <summary>
		/// Calculates the product of vector b times matrix a.  This is matrix
		/// multiplication, with the vector being the row matrix.  The
		/// multiplication will be performed if the number of rows of a are
		/// equal to the size of b.  The size of the resulting vector is the
		/// number of columns of matrix a.
		/// </summary>
		/// <param name="b">the row vector</param>
		/// <param name="a">the matrix</param>
		/// <returns>the product vector</returns>
		public static Vector Times (Vector b, Matrix a)
		{
			// Null on either side, or a size mismatch below, returns Vector.Null.
			if (a.IsNull || b.IsNull)
			{ return Vector.Null; }
			// Example: a 2x3 matrix needs a vector of size 2 and gives a vector of size 3.
			int nR = a.NmrRow;
			// nR must equal b.Size for the product to be defined.
			int nC = a.NmrCol;
			// A size mismatch returns Vector.Null rather than throwing.
			if (nR != b.Size)
			{ return Vector.Null; } // dimensions don't match

			// The result has one entry per column of a.
			Vector c = new Vector (nC);
			// Each entry is the dot product of b with column c_col: c[c_col] = sum over b_row of
			// b[b_row] * a[b_row, c_col].
			for (int c_col = 0; c_col < nC; c_col++)
			{
				// Reset for each column so every entry starts from zero.
				double sum = 0;
				// Loops over the rows of a, which match the entries of b.
				for (int b_row = 0; b_row < nR; b_row++)
				{ sum += b[b_row] * a[b_row, c_col]; }
				// Stores the finished dot product for column c_col.
				c[c_col] = sum;
			}
			// Returns the row vector of length nC.
			return c;
		}

		/// <summary>
		/// Calculates the product of matrix a times vector b.  This is matrix
		/// multiplication, with (conventionally) the vector being the column
		/// matrix.  The multiplication will be performed if the number of
		/// columns of a are equal to the size of b.  The size of the resulting
		/// vector is the number of rows of matrix a.
		/// </summary>
		/// <param name="a">the matrix</param>
		/// <param name="b">the column vector</param>
		/// <returns>the c, the product of the matrix operation</returns>
		public static Vector operator * (Matrix a, Vector b)
		{ return Times (a, b); }

		/// <summary>
		/// Calculates the product of vector b times matrix a.  This is matrix
		/// multiplication, with the vector being the row matrix.  The
		/// multiplication will be performed if the number of rows of a are
		/// equal to the size of b.  The size of the resulting vector is the
		/// number of columns of matrix a.
		/// </summary>
		/// <param name="b">the row vector</param>
		/// <param name="a">the matrix</param>
		/// <returns>the product vector</returns>
		public static Vector operator * (Vector b, Matrix a)
		{ return Times (b, a); }

		/// <summary>
		/// Returns a short string describing this matrix.  Only expect this
		/// function to be used as a debugging aid.
		/// </summary>
		/// <returns>the string</returns>
		public override string ToString ()
		{
			// Same text Print gives for a null matrix with no name.
			if (IsNull)
			{ return "[ null ]"; }

			// Builds the short debug description in one buffer.
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			// Starting capacity only; the builder still grows if the text is longer.
			sb.Capacity = 200;

			// Opens the bracketed description.
			sb.Append ("[");
			// Diagonal is tested before symmetric, and symmetric before square, because a diagonal
			// holder also counts as symmetric and both count as square.
			if (IsDiagonal)
			{ sb.Append (string.Format (" diag:{0}", NmrCol)); }
			else if (IsSymmetric)
			{ sb.Append (string.Format (" symm:{0}", NmrCol)); }
			else if (IsSquare)
			{ sb.Append (string.Format (" squa:{0}", NmrCol)); }
			else
			{ sb.Append (string.Format (" {0}x{1}", NmrRow, NmrCol)); }

			// Counts the values written so far.
			int nE = 0;
			// Uses this class's enumerator, so symmetric matrices list only the upper triangle and
			// diagonal ones only the diagonal.
			foreach (double dbl in this)
			{
				// Appends the value with a leading space.
				sb.Append (string.Format (" {0}", dbl));
				// The test happens after the append, so up to seven values are shown before " ...
				// ]" ends the string.
				if (++nE > 6)
				{
					// Closes with an ellipsis to mark values left out.
					sb.Append (" ... ]");
					// Returns early so no further values are read.
					return sb.ToString ();
				}
			}
			// Reached when the matrix has seven or fewer listed values.
			sb.Append (" ]");
			// Returns the full short description.
			return sb.ToString ();
		}

		/// <summary>
		/// Returns a symmetric matrix whose diagonal holds the standard
		/// deviations sqrt (c[i,i]) of the covariance matrix, and whose other
		/// elements are the correlation coefficients
		/// n[i,j] = c[i,j] / sqrt (c[i,i]*c[j,j]).
		/// </summary>
		/// <returns>the resulting standard deviation (correlation coefficient) martix</returns>
		public static Matrix CovarToSD (Matrix covar)
		{
			// A null covariance gives a null result.
			if (covar.IsNull)
			{ return new Matrix (); }
			// Only symmetric or diagonal holders pass; a plain square matrix with symmetric values
			// still throws.
			if (!covar.IsSymmetric)
			{ throw new System.ArgumentException ("Covariance matrix must be symmetric", "covar"); }

			// Size is the row count here, since symmetric matrices are square.
			int size = covar.Size;
			// The result is itself symmetric, so only the upper triangle is written below.
			Matrix retval = Matrix.CreateSymmetric (size);
			// All diagonal standard deviations are set first because the loop below reads them
			// back from retval.
			for (int k = 0; k < size; k++)
			{ retval[k, k] = Number.Root (covar[k, k]); }
			// Walks each row of the upper triangle.
			for (int i = 0; i < size; i++)
			{
				// Starts at j = i + 1 because the diagonal is already set and the symmetric setter
				// mirrors each [i, j] to [j, i].
				for (int j = i + 1; j < size; j++)
				{
					// Standard deviation of variable i, read back from the diagonal set above.
					double ii = retval[i, i];
					// Standard deviation of variable j.
					double jj = retval[j, j];
					// A zero variance would divide by zero, so its correlations are set to 0.
					if (ii == 0.0 || jj == 0.0)
					{ retval[i, j] = 0; }
					else
					{ retval[i, j] = covar[i, j] / (ii * jj); }
				}
			}
			// Returns the matrix of standard deviations and correlations.
			return retval;
		}

		/// <summary>
		/// Returns a string that you can print to see the values of this
		/// matrix.  Each scalar is printed with maximum front digits before the
		/// decimal point, and maximum dp after the decimal point.  Arranged in
		/// rows, columns with delimiters | for rows.
		/// </summary>
		/// <param name="front">the maximum front digits</param>
		/// <param name="dp">the maximum decimal places</param>
		/// <returns>the formatted string</returns>
		public string Print (int front, int dp)
		{ return Print (string.Empty, front, dp); }

		/// <summary>
		/// Returns a string that you can print to see the values of this
		/// matrix.  Each scalar is printed with maximum front digits before the
		/// decimal point, and maximum dp after the decimal point.  Arranged in
		/// rows, columns with delimiters | for rows.
		/// </summary>
		/// <param name="name">name of the matrix for printing</param>
		/// <param name="front">the maximum front digits</param>
		/// <param name="dp">the maximum decimal places</param>
		/// <returns>the formatted string</returns>
		public string Print (string name, int front, int dp)
		{
			// The label, if given, is still shown for a null matrix.
			if (IsNull)
			{
				// An empty or null name gives just the bracketed null marker.
				if (string.IsNullOrEmpty(name))
				{ return "[ null ]"; }
				// Otherwise the name prefixes the null marker.
				return name + " = [ null ]";
			}

			// else ...
			string fstr = Utility.CreateFormatString (0, front, dp, false) + " ";

			// Width of one cell: front digits, plus a point and dp decimals when dp > 0; front 3
			// and dp 2 give 6.
			int strideX = front;
			// With no decimals there is no decimal point, so no extra width.
			if (dp > 0)
			{ strideX += 1 + dp; }

			// Blank cells take strideX + 1 spaces, the cell width plus the separator, so columns
			// stay aligned.
			string spaces = new string (' ', strideX + 1);

			// Row count used for the loops and the capacity estimate.
			int nRow = NmrRow;
			// Column count used for the loops and the capacity estimate.
			int nCol = NmrCol;
			// Square matrices print like rectangular ones; only diagonal and symmetric get blanked
			// cells.
			MatrixType type = MatrixType.Rectangular;
			// Diagonal is tested first because a diagonal holder is also symmetric.
			if (this.IsDiagonal)
			{ type = MatrixType.Diagonal; }
			else if (this.IsSymmetric)
			{ type = MatrixType.Symmetric; }

			// Builds the whole printout in one buffer.
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			// Capacity estimate only: cells times width, about five characters of bars and newline
			// per row, the name, and slack; the builder still grows if this is short.
			sb.Capacity = (nRow * nCol) * (strideX + 1) + (5 * nRow) + (name == null ? 0 : name.Length) + 10;
			// A name line is added only when a name is given.
			if (!string.IsNullOrEmpty (name))
			{ sb.AppendLine (name + ":"); }
			// One printed line per matrix row.
			for (int r = 0; r < nRow; r++)
			{
				// Opening bar for the row.
				sb.Append ("| ");
				// One cell per column.
				for (int c = 0; c < nCol; c++)
				{
					// Decides whether this cell is left blank.
					bool doBlank = false;
					// Blanking depends on the representation chosen above.
					switch (type)
					{
						// Diagonal matrices show only the [r, r] cells.
						case MatrixType.Diagonal:
							// Every cell off the diagonal is blank.
							if (r != c)
							{ doBlank = true; }
							// Leaves the switch for diagonal matrices.
							break;
						// Symmetric matrices show the diagonal and upper triangle only.
						case MatrixType.Symmetric:
							// Cells below the diagonal are blank since they mirror the upper ones.
							if (c < r)
							{ doBlank = true; }
							// Leaves the switch for symmetric matrices.
							break;
					}
					// Blank cells print spaces of the same width as a value.
					if (doBlank)
					{ sb.Append (spaces); }
					else
					{ sb.AppendFormat (fstr, GetValue (r, c)); }
				}
				// Closing bar for the row.
				sb.Append ("|");
				// Each row ends on its own line.
				sb.AppendLine ();
			}
			// Returns the formatted printout.
			return sb.ToString ();
		}

		#region IEnumerable<double> Members

		/// <summary>
		/// An iterator for the scalars in a matrix.  If the matrix is rectangular,
		/// all scalars are iterated in row major mode.  If the matrix is symmetric
		/// only the diagonal and upper part are iterated in row major mode.  If
		/// the matrix is diagonal only the diagonal is iterated.
		/// </summary>
		/// <returns>the iterator</returns>
		public System.Collections.Generic.IEnumerator<double> GetEnumerator ()
		{
			// A null matrix yields an empty sequence.
			if (Exists)
			{
				// Read once when enumeration starts, so the bounds stay fixed while it runs.
				int nRow = NmrRow, nCol = NmrCol;
				// Diagonal is tested before symmetric since a diagonal holder also counts as
				// symmetric; the counts differ, e.g. 3 values for a 3x3 diagonal, 6 for symmetric,
				// 9 otherwise.
				if (IsDiagonal)
				{ for (int row = 0; row < nRow; row++) { yield return matrix.GetValue (row, row); } }
				else if (IsSymmetric)
				{ for (int row = 0; row < nRow; row++) { for (int col = row; col < nCol; col++) { yield return matrix.GetValue (row, col); } } }
				else
				{ for (int row = 0; row < nRow; row++) { for (int col = 0; col < nCol; col++) { yield return matrix.GetValue (row, col); } } }
			}
		}

		#endregion

		#region IEnumerable Members

		/// <summary>
		/// Returns the enumerator
		/// </summary>
		/// <returns>the enumerator</returns>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator ()
		{ return GetEnumerator (); }

		#endregion
	}
} // IXMETRA.LinearAlgebra
