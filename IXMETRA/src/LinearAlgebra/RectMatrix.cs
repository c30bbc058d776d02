/*
 * General dense matrix of any shape backed by an IRectData store, following the same null-return
 * convention for in-place updates as the other matrix types. The static Multiply is the product
 * routine that the square and symmetric types also call. It hands off to
 * DiagonalMatrix.DiagMultiply when either factor is a DiagonalMatrix and otherwise forms the full
 * triple-loop product. TimesByTranspose builds a matrix times its own transpose into a
 * SymmetricMatrix.
 */
using System;

namespace IXMETRA.LinearAlgebra
{
  public class RectMatrix : IMatrix
  {
    private IRectData data;
    public RectMatrix()
    {
      data = new RectData();
    }
    public RectMatrix(int nRow, int nCol)
    {
      data = new RectData(nRow, nCol);
    }
    public RectMatrix(double[,] grid)
    {
      data = new RectData(grid);
    }
    public RectMatrix(IMatrix matrix)
    {
      data = new RectData(matrix);
    }
    public RectMatrix(IRectData _data)
    {
      data = _data;
    }
    public virtual IMatrix CloneData()
    {
      return new RectMatrix(this);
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
        return MatrixType.Rectangular;
      }
    }
    public virtual bool IsSquare
    {
      get
      {
        return (NmrRow == NmrCol);
      }
    }
    public virtual int NmrRow
    {
      get
      {
        return data.NmrRow;
      }
    }
    public virtual int NmrCol
    {
      get
      {
        return data.NmrCol;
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
      int rowMax = NmrRow;
      int colMax = NmrCol;
      for (int row = 0; row < rowMax; row++)
      {
        for (int col = 0; col < colMax; col++)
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
    /// <summary>
    /// Writes both (row, col) and (col, row); on the diagonal both writes hit the same entry.
    /// </summary>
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
      return new RectMatrix(new MinusRectData(this.data));
    }
    public virtual IMatrix Transpose()
    {
      return new RectMatrix(new TransposeRectData(this.data));
    }
    /// <summary>
    /// Adds element by element in place and returns null. Both dimensions must match, otherwise
    /// nothing changes.
    /// </summary>
    public virtual IMatrix IncreaseBy(IMatrix toAdd)
    {
      int rowMax = NmrRow;
      int colMax = NmrCol;
      if (IsConst ||
          rowMax != toAdd.NmrRow ||
          colMax != toAdd.NmrCol)
      {
        return null;
      }
      for (int row = 0; row < rowMax; row++)
      {
        for (int col = 0; col < colMax; col++)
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
      return RectMatrix.Multiply(this, toTimesBy);
    }
    /// <summary>
    /// Only non-empty square shapes are inverted, by copying into a SquareMatrix. The result is a
    /// new matrix and this one is unchanged.
    /// </summary>
    public virtual IMatrix Inverse()
    {
      if (IsSquare == false || NmrRow <= 0)
      {
        return null;
      }
      SquareMatrix core = new SquareMatrix(this);
      return core.Inverse();
    }
    public virtual IMatrix SymTrans()
    {
      return RectMatrix.TimesByTranspose(this);
    }
    /// <summary>
    /// Forms body times this times the transpose of body. It first computes this times the
    /// transposed body, then multiplies by body on the left. A size mismatch in the first product
    /// yields null.
    /// </summary>
    public virtual IMatrix TransformBy(IMatrix body)
    {
      IMatrix oneSide = RectMatrix.Multiply(this, body.Transpose());
      if (oneSide == null)
      {
        return null;
      }
      return RectMatrix.Multiply(body, oneSide);
    }
    public static IMatrix Multiply(IMatrix one, IMatrix two)
    {
      int mid = one.NmrCol;
      if (mid != two.NmrRow)
      {
        return null;
      }
      // The check is on the concrete DiagonalMatrix class, so other IDiagonalMatrix
      // implementations fall through to the general loop.
      DiagonalMatrix preMul = one as DiagonalMatrix;
      if (preMul != null)
      {
        return preMul.DiagMultiply(two, true);
      }
      DiagonalMatrix postMul = two as DiagonalMatrix;
      if (postMul != null)
      {
        return postMul.DiagMultiply(one, false);
      }
      int rowMax = one.NmrRow;
      int colMax = two.NmrCol;
      IMatrix product;
      // A square result is stored as a SquareMatrix and any other shape as a RectMatrix; for
      // example, 2x3 times 3x2 gives a 2x2 SquareMatrix.
      if (rowMax == colMax)
      {
        product = new SquareMatrix(rowMax);
      }
      else
      {
        product = new RectMatrix(rowMax, colMax);
      }
      for (int row = 0; row < rowMax; row++)
      {
        for (int col = 0; col < colMax; col++)
        {
          double sum = 0.0;
          for (int index = 0; index < mid; index++)
          {
            sum += one.GetValue(row, index) * two.GetValue(index, col);
          }
          product.SetValue(row, col, sum);
        }
      }
      return product;
    }
    /// <summary>
    /// Entry (row, col) is the dot product of rows row and col, so a 2x3 input gives a 2x2
    /// symmetric result. Only col &gt;= row is computed, because SetSymValue fills the mirrored
    /// entry.
    /// </summary>
    public static IMatrix TimesByTranspose(IMatrix matrix)
    {
      int rowMax = matrix.NmrRow;
      int len = matrix.NmrCol;
      SymmetricMatrix product = new SymmetricMatrix(rowMax);
      for (int row = 0; row < rowMax; row++)
      {
        for (int col = row; col < rowMax; col++)
        {
          double sum = 0.0;
          for (int index = 0; index < len; index++)
          {
            sum +=
              matrix.GetValue(row, index) * matrix.GetValue(col, index);
          }
          product.SetSymValue(row, col, sum);
        }
      }
      return product;
    }
  }
}
