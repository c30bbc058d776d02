using System;

namespace IXMETRA.LinearAlgebra
{
  /// <summary>
  /// This class saves only the upper tri part of the matrix
  /// </summary>
  public class SymmetricMatrix : ISymmetricMatrix
  {
    private ISymmetricData data;
    public SymmetricMatrix()
    {
      data = new SymmetricData();
    }
    public SymmetricMatrix(int size)
    {
      data = new SymmetricData(size);
    }
    public SymmetricMatrix(IMatrix matrix)
    {
      data = new SymmetricData(matrix);
    }
    public SymmetricMatrix(ISymmetricData _data)
    {
      data = _data;
    }
    public virtual IMatrix CloneData()
    {
      return new SymmetricMatrix(this);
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
        return MatrixType.Symmetric;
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
      if (row > col)
      {
        return data.GetUpperValue(col, row);
      }
      return data.GetUpperValue(row, col);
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
        for (int col = row; col < max; col++)
        {
          this.data.SetUpperValue(row, col, value);
        }
      }
    }
    /// <summary>
    /// Off-diagonal writes cannot stay symmetric. They return a new SquareMatrix with the change,
    /// and this matrix is left untouched.
    /// </summary>
    public virtual IMatrix SetValue(int row, int col, double value)
    {
      if (IsConst)
      {
        return null;
      }
      if (row == col)
      {
        this.data.SetUpperValue(row, col, value);
        return null;
      }
      SquareMatrix sq = new SquareMatrix(this);
      IMatrix retStat = sq.SetValue(row, col, value);
      if (retStat != null)
      {
        return retStat;
      }
      return sq;
    }
    /// <summary>
    /// One packed cell holds both (row, col) and (col, row), so a single write sets both.
    /// </summary>
    public virtual IMatrix SetSymValue(int row, int col, double value)
    {
      if (IsConst == false)
      {
        this.data.SetUpperValue(row, col, value);
      }
      return null;
    }
    public virtual IMatrix Minus()
    {
      return new SymmetricMatrix(new MinusSymmetricData(this.data));
    }
    public virtual IMatrix Transpose()
    {
      return this;
    }
    /// <summary>
    /// Returns null when it adds in place (a diagonal or symmetric addend). A general square addend
    /// gives a new SquareMatrix sum, and this matrix is left unchanged.
    /// </summary>
    public virtual IMatrix IncreaseBy(IMatrix toAdd)
    {
      int max = Size;
      if (IsConst ||
          toAdd.IsSquare == false ||
          max != toAdd.NmrRow)
      {
        return null;
      }
      IDiagonalMatrix diag = toAdd as IDiagonalMatrix;
      if (diag != null)
      {
        for (int row = 0; row < max; row++)
        {
          this.data.SetUpperValue(row, row, this.data.GetUpperValue(row, row) + diag.GetDiagValue(row) );
        }
        return null;
      }
      ISymmetricMatrix sym = toAdd as ISymmetricMatrix;
      if (sym != null)
      {
        for (int row = 0; row < max; row++)
        {
          for (int col = row; col < max; col++)
          {
            this.data.SetUpperValue(
              row, col, this.data.GetUpperValue(row, col) + sym.GetUpperValue(row, col)
              );
          }
        }
        return null;
      }
      IMatrix sq = new SquareMatrix(toAdd);
      for (int row = 0; row < max; row++)
      {
        for (int col = 0; col < max; col++)
        {
          sq.SetValue(row, col, sq.GetValue(row, col) + this.GetValue(row, col) );
        }
      }
      return sq;
    }
    public virtual IMatrix Times(IMatrix toTimesBy)
    {
      return RectMatrix.Multiply( this, toTimesBy );
    }
    /// <summary>
    /// The inverse of a symmetric matrix is symmetric; rewrapping averages the mirrored cells,
    /// which removes small round-off mismatches.
    /// </summary>
    public virtual IMatrix Inverse()
    {
      SquareMatrix core = new SquareMatrix(this);
      IMatrix result = core.Inverse();
      if (result == null)
      {
        return null;
      }
      return new SymmetricMatrix(result);
    }
    public virtual IMatrix SymTrans()
    {
      return RectMatrix.TimesByTranspose( this );
    }
    public virtual IMatrix TransformBy(IMatrix body)
    {
      return SymmetricMatrix.SymmetricTransform( this, body );
    }
    public virtual double GetUpperValue(int row, int col)
    {
      return data.GetUpperValue( row, col );
    }
    /// <summary>
    /// Computes body·core·bodyᵀ; only the upper triangle is computed, since the result is
    /// symmetric.
    /// </summary>
    public static IMatrix SymmetricTransform(ISymmetricMatrix core, IMatrix body)
    {
      IMatrix oneSide = RectMatrix.Multiply(core, body.Transpose() );
      if (oneSide == null)
      {
        return null;
      }
      return SymmetricProduct(body, oneSide);
    }
    /// <summary>
    /// this function is provided so i can do T * Core * T^t easily
    /// although i could do this with two calls to Core.Times
    /// I could use this in other methods, but i want it to be useful for the public,
    /// so i chose a different name, with its own interface
    /// </summary>
    /// <param name="one">This is a Rect or a Diag matrix</param>
    /// <param name="two">This is a rect matrix</param>
    /// <returns></returns>
    private static IMatrix SymmetricProduct(IMatrix one, IMatrix two)
    {
      int rowMax = one.NmrRow;
      int mid = one.NmrCol;
      // Requires two to have one's column count as its row count and one's row count as its column
      // count. The result is square with one's row count as its size.
      if (mid != two.NmrRow || rowMax != two.NmrCol)
      {
        return null;
      }
      SymmetricMatrix product = new SymmetricMatrix(rowMax);
      for (int row = 0; row < rowMax; row++)
      {
        // since the result, by problem, must be symmetric, like Core, there is no need to calc when col<row
        // further more, we could specialize our access to the upper part if we wanted to.
        for (int col = row; col < rowMax; col++)
        {
          double sum = 0.0;
          for (int index = 0; index < mid; index++)
          {
            sum +=
              one.GetValue(row, index) * two.GetValue(index, col );
          }
          // the result is symmetric, so help the object a little
          product.SetSymValue(row, col, sum);
        }
      }
      return product;
    }
  }
}
