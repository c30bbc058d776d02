/*
 * Dense square storage in a two-dimensional array, which is null while empty. Both Set overloads
 * copy only the top-left square block of the source, sized by its shorter dimension. SetSize
 * resizes while keeping the overlapping block.
 */
namespace IXMETRA.LinearAlgebra
{
  public class SquareData : ISquareData
  {
    private double[,] matrix;
    public SquareData()
    {
    }
    public SquareData(int size)
    {
      SetSize(size);
    }
    public SquareData(double[,] data)
    {
      Set(data);
    }
    public SquareData(IMatrix _matrix)
    {
      Set(_matrix);
    }
    public void Set(IMatrix data)
    {
      int rowMax = data.NmrRow;
      int colMax = data.NmrCol;
      // A 2x3 source gives a 2x2 store holding its first two columns.
      int size = (rowMax < colMax) ? rowMax : colMax;
      this.matrix = new double[size, size];
      for (int row = 0; row < size; row++)
      {
        for (int col = 0; col < size; col++)
        {
          this.matrix[ row, col ] = data.GetValue(row, col);
        }
      }
    }
    public void Set(double[,] data)
    {
      int rowMax = data.GetLength(0);
      int colMax = data.GetLength(1);
      int size = (rowMax < colMax) ? rowMax : colMax;
      this.matrix = new double[size, size];
      for (int row = 0; row < size; row++)
      {
        for (int col = 0; col < size; col++)
        {
          this.matrix[ row, col ] = data[ row, col ];
        }
      }
    }
    public virtual bool IsConst
    {
      get
      {
        return false;
      }
    }
    public virtual int Size
    {
      get
      {
        if (this.matrix != null)
        {
          return this.matrix.GetLength(0);
        }
        return 0;
      }
      set
      {
        SetSize(value);
      }
    }
    /// <summary>
    /// Does no index check of its own, so out-of-range indices raise the array's exception.
    /// </summary>
    public virtual double GetValue(int row, int col)
    {
      return this.matrix[row, col];
    }
    public virtual void SetValue(int row, int col, double value)
    {
      this.matrix[row, col] = value;
    }
    /// <summary>
    /// Keeps the top-left block shared by the old and new sizes. A fresh array already starts at
    /// zero, so new rows and columns read as zero; growing from 2 to 3 keeps the four old entries.
    /// </summary>
    private void SetSize(int value)
    {
      if (Size == value)
      {
        return;
      }
      double[,] newMatrix = new double[value, value];
      int oldSize = Size;
      int copySize = (value < oldSize) ? value : oldSize;
      for (int row = 0; row < copySize; row++)
      {
        for (int col = 0; col < copySize; col++)
        {
          newMatrix[row, col] = this.matrix[ row, col ];
        }
      }
      for (int row = copySize; row < value; row++)
      {
        for (int col = copySize; col < value; col++)
        {
          newMatrix[row, col] = 0;
        }
      }
      this.matrix = newMatrix;
    }
  }
}
