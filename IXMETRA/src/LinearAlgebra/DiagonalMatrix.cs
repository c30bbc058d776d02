/*
 * Represents a diagonal matrix over an IDiagonalData store and returns zero for every off-diagonal
 * entry. Mutating operations share one convention: a null return means the change was made in
 * place or refused because the matrix is constant. A non-null return is a new, more general square
 * or symmetric matrix that holds the result when it cannot stay diagonal. Products with a diagonal
 * factor go through DiagMultiply, which scales rows or columns instead of forming a full product.
 */
using System;

namespace IXMETRA.LinearAlgebra
{
  public class DiagonalMatrix : IDiagonalMatrix
  {
    private IDiagonalData data;
    public DiagonalMatrix()
    {
      data = new DiagonalData();
    }
    public DiagonalMatrix(int size)
    {
      data = new DiagonalData(size);
    }
    public DiagonalMatrix(double[] matrix)
    {
      data = new DiagonalData(matrix);
    }
    public DiagonalMatrix(IMatrix matrix)
    {
      data = new DiagonalData(matrix);
    }
    /// <summary>
    /// The supplied store is used directly rather than copied, so later changes to it show through
    /// this matrix.
    /// </summary>
    public DiagonalMatrix(IDiagonalData _data)
    {
      data = _data;
    }
    public virtual IMatrix CloneData()
    {
      return new DiagonalMatrix(this);
    }
    public virtual bool IsConst
    {
      get
      {
        return data.IsConst;
      }
    }
    public virtual MatrixType Type
    {
      get
      {
        return MatrixType.Diagonal;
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
      if (row != col)
      {
        return 0.0;
      }
      return data.GetDiagValue(row);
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
        data.SetDiagValue(row, value);
      }
    }
    /// <summary>
    /// An off-diagonal write cannot stay diagonal, so the values are copied into a new SquareMatrix
    /// and the entry is set there. That copy is returned and this matrix is left unchanged, so
    /// callers must use the returned matrix whenever it is not null.
    /// </summary>
    public virtual IMatrix SetValue(int row, int col, double value)
    {
      if (IsConst)
      {
        return null;
      }
      if (row == col)
      {
        SetDiagValue(row, value);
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
    /// Follows the same pattern as SetValue, but the copy is a SymmetricMatrix, so the off-diagonal
    /// value lands in both mirrored positions.
    /// </summary>
    public virtual IMatrix SetSymValue(int row, int col, double value)
    {
      if (IsConst)
      {
        return null;
      }
      if (row == col)
      {
        SetDiagValue(row, value);
        return null;
      }
      SymmetricMatrix sym = new SymmetricMatrix(this);
      IMatrix retStat = sym.SetSymValue(row, col, value);
      if (retStat != null)
      {
        return retStat;
      }
      return sym;
    }
    public virtual IMatrix Minus()
    {
      return new DiagonalMatrix(new MinusDiagonalData(this.data));
    }
    public virtual IMatrix Transpose()
    {
      return this;
    }
    /// <summary>
    /// Adding another diagonal updates this one in place and returns null. A symmetric or other
    /// square addend instead gives a new matrix: a copy of the addend with this diagonal added to
    /// its diagonal, leaving this matrix unchanged. Non-square or mismatched sizes return null.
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
          this.data.SetDiagValue(row, this.data.GetDiagValue(row) + diag.GetDiagValue(row) );
        }
        return null;
      }
      ISymmetricMatrix sym = toAdd as ISymmetricMatrix;
      if (sym != null)
      {
        IMatrix newSym = new SymmetricMatrix(toAdd);
        // NOTE
        // there is no need to copy our values into newSym,
        // because since we are symmetric, we can just increment what is there already
        for (int row = 0; row < max; row++)
        {
          newSym.SetSymValue(row, row, newSym.GetValue(row, row) + this.data.GetDiagValue(row) );
        }
        return newSym;
      }
      IMatrix sq = new SquareMatrix(toAdd);
      for (int row = 0; row < max; row++)
      {
        sq.SetSymValue(row, row, sq.GetValue(row, row) + this.data.GetDiagValue(row) );
      }
      return sq;
    }
    public virtual IMatrix Times(IMatrix toTimesBy)
    {
      // preMultiply
      return DiagMultiply(toTimesBy, true);
    }
    /// <summary>
    /// Inverts each diagonal entry, so diag(2, 4) becomes diag(0.5, 0.25). An empty matrix or any
    /// zero entry yields null.
    /// </summary>
    public virtual IMatrix Inverse()
    {
      int size = Size;
      if (size <= 0)
      {
        return null;
      }
      DiagonalMatrix retVal = new DiagonalMatrix(size);
      for (int index = 0; index < size; index++)
      {
        double dum = GetDiagValue(index);
        if (dum == 0.0)
        {
          return null;
        }
        retVal.SetDiagValue(index, 1.0 / dum);
      }
      return retVal;
    }
    /// <summary>
    /// With itself as body, DiagMultiply takes its elementwise diagonal branch and gives the
    /// squares: diag(2, 3) becomes diag(4, 9).
    /// </summary>
    public virtual IMatrix SymTrans()
    {
      return DiagMultiply(this, false);
    }
    public virtual IMatrix TransformBy(IMatrix body)
    {
      return SymmetricMatrix.SymmetricTransform(this, body);
    }
    public virtual double GetUpperValue(int row, int col)
    {
      return GetValue(row, col);
    }
    public virtual double GetDiagValue(int i)
    {
      return data.GetDiagValue(i);
    }
    public virtual void SetDiagValue(int i, double value)
    {
      data.SetDiagValue(i, value);
    }
    /// <summary>
    /// ordering matters: this function calculates product = lhs * rhs
    /// if preMultiply is true, lhs is this
    /// if preMultiply is false, rhs is this
    /// </summary>
    /// <param name="body"></param>
    /// <param name="preMultiply"></param>
    /// <returns></returns>
    public IMatrix DiagMultiply(IMatrix body, bool preMultiply)
    {
      int rowMax = body.NmrRow;
      int colMax = body.NmrCol;
      // On the left, the diagonal must match body's row count, and on the right its column count;
      // otherwise null is returned.
      if (preMultiply && rowMax != Size)
      {
        return null;
      }
      if (!preMultiply && colMax != Size)
      {
        return null;
      }
      // Two diagonal factors multiply entry by entry into a new DiagonalMatrix.
      DiagonalMatrix dg = body as DiagonalMatrix;
      if (dg != null)
      {
        DiagonalMatrix retVal = new DiagonalMatrix(rowMax);
        for (int index = 0; index < rowMax; index++)
        {
          retVal.SetDiagValue(index, this.data.GetDiagValue(index) * dg.GetDiagValue(index) );
        }
        return retVal;
      }
      IMatrix product;
      bool isSquare = (rowMax == colMax);
      if (isSquare)
      {
        product = new SquareMatrix(rowMax);
      }
      else
      {
        product = new RectMatrix(rowMax, colMax);
      }
      // Pre-multiplying scales each row of body by the matching diagonal entry, and
      // post-multiplying scales each column. With diagonal (2, 3) and an all-ones 2x2 body, pre
      // gives rows (2, 2) and (3, 3), while post gives rows (2, 3) and (2, 3).
      for (int row = 0; row < rowMax; row++)
      {
        for (int col = 0; col < colMax; col++)
        {
          if (preMultiply)
          {
            double sum = 0.0;
            sum = GetDiagValue(row) * body.GetValue(row, col);
            product.SetValue(row, col, sum);
          }
          else
          {
            double sum = 0.0;
            sum = body.GetValue(row, col) * GetDiagValue(col);
            product.SetValue(row, col, sum);
          }
        }
      }
      return product;
    }
  }
}
