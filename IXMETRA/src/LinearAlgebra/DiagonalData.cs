/*
 * Stores only the diagonal of a square matrix in a one-dimensional array, and the array is null
 * while the size is zero. The constructors all go through Set or SetSize, so every sizing path
 * follows the same rules. Set copies values from an array or from the main diagonal of any
 * IMatrix, and SetSize resizes while keeping existing entries.
 */
namespace IXMETRA.LinearAlgebra
{
  /// <summary>
  /// This class saves only the diagonal
  /// </summary>
  public class DiagonalData : IDiagonalData
  {
    #region data
    /// <summary>
    /// Null stands for a size of zero, and Size reports 0 in that case.
    /// </summary>
    private double[] matrix;
    #endregion

    #region constructor
    public DiagonalData()
    {
    }
    public DiagonalData(int size)
    {
      SetSize(size);
    }
    public DiagonalData(double[] newMatrix)
    {
      Set(newMatrix);
    }
    public DiagonalData(IMatrix _matrix)
    {
      Set(_matrix);
    }
    #endregion

    #region IData methods
    #region Set
    /// <summary>
    /// this function copies the values of newMatrix
    /// </summary>
    /// <param name="newMatrix"></param>
    public void Set(double[] newMatrix)
    {
      // When the sizes are equal the values are overwritten in place without reallocating. An
      // empty input releases the array. Any other size allocates a fresh array, so the caller's
      // array is never kept.
      int newSize = newMatrix.Length;
      int oldSize = Size;
      if (newSize == oldSize)
      {
        for (int col = 0; col < newSize; col++)
        {
          matrix[ col ] = newMatrix[col];
        }
      }
      else if (newSize == 0)
      {
        matrix = null;
      }
      else
      {
        matrix = new double[newSize];
        for (int col = 0; col < newSize; col++)
        {
          matrix[ col ] = newMatrix[ col ];
        }
      }
    }
    public void Set(IMatrix data)
    {
      int rowMax = data.NmrRow;
      int colMax = data.NmrCol;
      // Only the main diagonal up to the shorter dimension is taken, so a 2x3 matrix yields 2
      // entries.
      int size = (rowMax < colMax) ? rowMax : colMax;
      double[] temp = new double[size];
      for (int index = 0; index < size; index++)
      {
        temp[ index ] = data.GetValue(index, index);
      }
      Set(temp);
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
        if (this.matrix != null)
        {
          return this.matrix.Length;
        }
        return 0;
      }
      set
      {
        SetSize(value);
      }
    }
    #endregion
    #region GetValue
    public virtual double GetDiagValue(int i)
    {
      return matrix[ i ];
    }
    #endregion
    #region SetValue
    public virtual void SetDiagValue(int i, double value)
    {
      matrix[ i ] = value;
    }
    #endregion
    #endregion

    #region private methods
    #region SetSize
    /// <summary>
    /// Negative sizes are clamped to zero. Growing keeps the old entries and pads with zeros, and
    /// shrinking truncates, so resizing from 3 to 2 keeps entries 0 and 1.
    /// </summary>
    private void SetSize(int size)
    {
      if (size < 0)
      {
        size = 0;
      }
      int oldSize = Size;
      if (size == oldSize)
      {
        return;
      }
      if (size == 0)
      {
        matrix = null;
        return;
      }
      double[] newMatrix = new double[size];
      int copySize = (size < oldSize) ? size : oldSize;
      for (int col = 0; col < copySize; col++)
      {
        newMatrix[col] = matrix[col];
      }
      for (int col = copySize; col < size; col++)
      {
        newMatrix[col] = 0.0;
      }
      matrix = newMatrix;
    }
    #endregion
    #endregion
  }
}
