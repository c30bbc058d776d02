/*
 * Stores a symmetric matrix as its upper triangle, packed row by row into an array of
 * size*(size+1)/2 values. CalcOffset maps (row, col) with row <= col into that array, and
 * SafeOffset swaps the indices first so either triangle can be addressed. The size and the array
 * are cleared together, and resizing remaps every entry because packed offsets depend on the size.
 */
namespace IXMETRA.LinearAlgebra
{
  /// <summary>
  /// this class saves only
  /// the upper tri part of a symmetric matrix
  /// </summary>
  public class SymmetricData : ISymmetricData
  {
    #region data
    /// <summary>
    /// Offset and Total read this field, so it must match the layout of matrix.
    /// </summary>
    private int size;
    private double[] matrix;
    #endregion

    #region constructor
    public SymmetricData()
    {
      size = 0;
      matrix = null;
    }
    public SymmetricData(int _size)
    {
      size = 0;
      matrix = null;
      SetSize(_size);
    }
    public SymmetricData(IMatrix data)
    {
      size = 0;
      matrix = null;
      Set(data);
    }
    #endregion

    #region IData methods
    #region Set
    public void Set(IMatrix data)
    {
      if (data == null)
      {
        // set to an empty matrix
        SetSize(-1);
        return;
      }
      ISymmetricMatrix sym = data as ISymmetricMatrix;
      if (sym != null)
      {
        // The size is set before allocating, since both Total and the Offset calls in the loop are
        // derived from it.
        size = sym.Size;
        matrix = new double[Total];
        for (int row = 0; row < size; row++)
        {
          for (int col = row; col < size; col++)
          {
            matrix[Offset(row, col)] = sym.GetUpperValue(row, col);
          }
        }
      }
      else
      {
        // now, we could have a non-square matrix.  handle that
        int rowMax = data.NmrRow;
        int colMax = data.NmrCol;
        size = (rowMax < colMax) ? rowMax : colMax;
        matrix = new double[Total];
        for (int row = 0; row < size; row++)
        {
          for (int col = row; col < size; col++)
          {
            // A non-symmetric source is made symmetric by averaging mirrored entries: 1 at (0,1)
            // and 3 at (1,0) give 2. Only the top-left square of the shorter dimension is used.
            matrix[Offset(row, col)] = 0.5 * (data.GetValue(row, col) + data.GetValue(col, row));
          }
        }
      }
    }
    #endregion
    #region IsConst
    public virtual bool IsConst
    {
      get
      {
        return false;
      }
    }
    #endregion
    #region Size
    public virtual int Size
    {
      get
      {
        return size;
      }
      set
      {
        SetSize(value);
      }
    }
    #endregion
    #region GetValue
    public virtual double GetUpperValue(int row, int col)
    {
      return matrix[SafeOffset(row, col)];
    }
    #endregion
    #region SetValue
    public virtual void SetUpperValue(int row, int col, double value)
    {
      matrix[ SafeOffset(row, col) ] = value;
    }
    #endregion
    #endregion

    #region private methods
    #region SetSize
    private void SetSize(int _size)
    {
      if (_size < 0)
      {
        _size = 0;
      }
      if (size == _size)
      {
        return;
      }
      if (_size == 0)
      {
        size = 0;
        matrix = null;
        return;
      }

      int total = CalcTotal(_size);
      double[] newMatrix = new double[total];
      // Each upper entry is copied by index because offsets shift with size: going from 2 to 3,
      // entry (1,1) moves from offset 2 to offset 3. size is updated only after the loop, because
      // Offset must still use the old layout while reading.
      for (int row = 0; row < _size; row++)
      {
        for (int col = row; col < _size; col++)
        {
          int newOffset = CalcOffset(row, col, _size);
          if (row < size && col < size)
          {
            newMatrix[ newOffset ] = matrix[Offset(row, col)];
          }
          else
          {
            newMatrix[ newOffset ] = 0.0;
          }
        }
      }
      matrix = newMatrix;
      size = _size;
    }
    #endregion
    #region Total
    private int Total
    {
      get
      {
        return CalcTotal(size);
      }
    }
    #endregion
    #region static CalcTotal
    private static int CalcTotal(int inSize)
    {
      return (inSize * (inSize + 1) ) / 2;
    }
    #endregion
    #region static CalcOffset
    /// <summary>
    /// For size 3 the offsets are (0,0)=0, (0,1)=1, (0,2)=2, (1,1)=3, (1,2)=4, (2,2)=5; for
    /// example, (1,2) gives 3 - 1 + 2 = 4.
    /// </summary>
    private static int CalcOffset(int row, int col, int inSize)
    {
      // valid for row <= col
      return row * inSize - (row * (row + 1) ) / 2 + col;
    }
    #endregion
    #region SafeOffset
    private int SafeOffset(int row, int col)
    {
      if (row > col)
      {
        return Offset(col, row);
      }
      return Offset(row, col);
    }
    #endregion
    #region Offset
    private int Offset(int row, int col)
    {
      return CalcOffset(row, col, size);
    }
    #endregion
    #endregion
  }
}
