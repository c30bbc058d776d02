/*
 * Dense square matrix over an ISquareData store, with in-place updates that return null as in the
 * other matrix types. Products and transforms delegate to RectMatrix.Multiply and
 * TimesByTranspose. Inverse works on a copy using Gauss-Jordan elimination with full pivoting,
 * built from the row and column helpers below. Those helpers change this matrix directly and do
 * not check IsConst.
 */
using System;

namespace IXMETRA.LinearAlgebra
{
  public class SquareMatrix : ISquareMatrix
  {
    private ISquareData data;
    public SquareMatrix()
    {
      data = new SquareData();
    }
    public SquareMatrix(int size)
    {
      data = new SquareData(size);
    }
    public SquareMatrix(double[,] grid)
    {
      data = new SquareData(grid);
    }
    public SquareMatrix(IMatrix matrix)
    {
      data = new SquareData(matrix);
    }
    public SquareMatrix(ISquareData _data)
    {
      data = _data;
    }
    public virtual IMatrix CloneData()
    {
      return new SquareMatrix(this);
    }
    public virtual bool IsConst
    {
      get
      {
        return false;
      }
    }
    public virtual MatrixType Type
    {
      get
      {
        return MatrixType.Square;
      }
    }
    public virtual bool IsSquare
    {
      get
      {
        return true;
      }
    }
    public virtual int Size
    {
      get
      {
        return data.Size;
      }
    }
    public virtual int NmrRow
    {
      get
      {
        return data.Size;
      }
    }
    public virtual int NmrCol
    {
      get
      {
        return data.Size;
      }
    }
    public virtual double GetValue(int row, int col)
    {
      return data.GetValue(row, col);
    }
    public virtual void SetAllTo(double value)
    {
      if (IsConst)
      {
        return;
      }
      int max = Size;
      for (int row = 0; row < max; row++)
      {
        for (int col = 0; col < max; col++)
        {
          this.data.SetValue(row, col, value);
        }
      }
    }
    public virtual IMatrix SetValue(int row, int col, double value)
    {
      if (IsConst == false)
      {
        this.data.SetValue(row, col, value);
      }
      return null;
    }
    public virtual IMatrix SetSymValue(int row, int col, double value)
    {
      if (IsConst == false)
      {
        this.data.SetValue(row, col, value);
        this.data.SetValue(col, row, value);
      }
      return null;
    }
    public virtual IMatrix Minus()
    {
      return new SquareMatrix(new MinusSquareData(this.data));
    }
    public virtual IMatrix Transpose()
    {
      return new SquareMatrix(new TransposeSquareData(this.data));
    }
    public virtual IMatrix IncreaseBy(IMatrix toAdd)
    {
      int max = Size;
      if (IsConst ||
          toAdd.IsSquare == false ||
          max != toAdd.NmrRow)
      {
        return null;
      }
      // A diagonal addend only touches the diagonal, which skips the full double loop.
      IDiagonalMatrix diag = toAdd as IDiagonalMatrix;
      if (diag != null)
      {
        for (int row = 0; row < max; row++)
        {
          this.data.SetValue(row, row, this.data.GetValue(row, row) + diag.GetDiagValue(row) );
        }
        return null;
      }
      for (int row = 0; row < max; row++)
      {
        for (int col = 0; col < max; col++)
        {
          this.data.SetValue(
            row, col, this.data.GetValue(row, col) + toAdd.GetValue(row, col)
            );
        }
      }
      return null;
    }
    public virtual IMatrix Times(IMatrix toTimesBy)
    {
      return RectMatrix.Multiply( this, toTimesBy );
    }
    /// <summary>
    /// The elimination runs on a copy, so this matrix is unchanged. Null is returned for an empty
    /// matrix or when no usable pivot remains, which is how a singular input shows up.
    /// </summary>
    public virtual IMatrix Inverse()
    {
      int size = Size;
      if (size <= 0)
      {
        return null;
      }
      SquareMatrix inv = new SquareMatrix(this);
      // ipiv counts how often each column has been used as a pivot. irow and icol record each
      // step's pivot position so the column order can be restored at the end.
      int[] icol = new int[size], irow = new int[size];
      int[] ipiv = new int[size];

      for (int index = 0; index < size; index++)
      {
        ipiv[index] = 0;
      }
      for (int count = 0; count < size; count++)
      {
        double big = 0.0;
        int row = 0;
        int col = 0;
        // Searches all rows and columns not yet pivoted for the largest absolute value. If any
        // column shows a count above one, null is returned.
        for (int curRow = 0; curRow < size; curRow++)
        {
          if (ipiv[curRow] != 1)
          {
            for (int jcol = 0; jcol < size; jcol++)
            {
              if (ipiv[jcol] == 0)
              {
                double axs = System.Math.Abs(inv.GetValue(curRow, jcol) );
                if (axs > big)
                {
                  big = axs;
                  row = curRow;
                  col = jcol;
                }
              }
              else
              {
                if (ipiv[jcol] > 1)
                {
                  return null;
                }
              }
            }
          }
        }
        // All remaining candidates are zero, so the matrix is singular.
        if (big == 0.0)
        {
          return null;
        }
        ++(ipiv[col] );
        // Swapping rows moves the pivot onto the diagonal at (col, col).
        if (row != col)
        {
          inv.SwapRow(row, col);
        }
        irow[count] = row;
        icol[count] = col;
        double pivinv = inv.GetValue(col, col);
        if (pivinv == 0.0)
        {
          return null;
        }
        pivinv = 1.0 / pivinv;
        // Setting the pivot to 1 before scaling the row leaves 1/pivot in that slot. This builds
        // the inverse in the same storage instead of keeping a separate identity matrix.
        inv.SetValue(col, col, 1.0);
        inv.MultiplyRow(col, pivinv);
        // Every other row has its col entry set to zero and then subtracts dum times the pivot
        // row. That stores -dum/pivot in the column and eliminates the rest of the row.
        for (int rrow = 0; rrow < size; rrow++)
        {
          if (rrow != col)
          {
            double dum = inv.GetValue(rrow, col);
            inv.SetValue(rrow, col, 0.0);
            inv.SubtractRow(rrow, col, dum);
          }
        }
      }
      // Row swaps during elimination become column swaps of the inverse, and undoing them in
      // reverse order restores the original column order.
      for (int ell = size - 1; ell >= 0; ell--)
      {
        if (irow[ell] != icol[ell])
        {
          inv.SwapCol(irow[ell], icol[ell] );
        }
      }
      return inv;
    }
    public virtual IMatrix SymTrans()
    {
      return RectMatrix.TimesByTranspose( this );
    }
    public virtual IMatrix TransformBy(IMatrix body)
    {
      IMatrix oneSide = RectMatrix.Multiply(this, body.Transpose());
      if (oneSide == null)
      {
        return null;
      }
      return RectMatrix.Multiply(body, oneSide);
    }
    public void MultiplyRow(int row, double factor)
    {
      int max = Size;
      for (int col = 0; col < max; col++)
      {
        this.data.SetValue(row, col, data.GetValue(row, col) * factor);
      }
    }
    /// <summary>
    /// Subtracts factor times row toTake from row across all columns; for example, (5, 7) minus 2
    /// times (1, 1) gives (3, 5).
    /// </summary>
    public void SubtractRow(int row, int toTake, double factor)
    {
      int max = Size;
      for (int col = 0; col < max; col++)
      {
        this.data.SetValue(
          row, col, this.data.GetValue(row, col) - factor * this.data.GetValue(toTake, col)
          );
      }
    }
    public void SwapRow(int one, int two)
    {
      int max = Size;
      for (int col = 0; col < max; col++)
      {
        double oneValue = data.GetValue(one, col);
        double twoValue = data.GetValue(two, col);
        this.data.SetValue(one, col, twoValue);
        this.data.SetValue(two, col, oneValue );
      }
    }
    public void SwapCol(int one, int two)
    {
      int max = Size;
      for (int row = 0; row < max; row++)
      {
        double oneValue = data.GetValue(row, one);
        double twoValue = data.GetValue(row, two);
        this.data.SetValue(row, one, twoValue );
        this.data.SetValue(row, two, oneValue );
      }
    }
  }
}
