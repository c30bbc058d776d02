namespace IXMETRA.LinearAlgebra
{
  /// <summary>
  /// Storage of a dense matrix of any shape.
  /// </summary>
  public class RectData : IRectData
  {
    private double[,] matrix;

    public RectData()
    {
      matrix = new double[0, 0];
    }

    public RectData(int nRow, int nCol)
    {
      matrix = new double[nRow, nCol];
    }

    public RectData(double[,] data)
    {
      matrix = (double[,])data.Clone();
    }

    public RectData(IMatrix data)
    {
      matrix = new double[data.NmrRow, data.NmrCol];
      for (int row = 0; row < data.NmrRow; row++)
        for (int col = 0; col < data.NmrCol; col++)
          matrix[row, col] = data.GetValue(row, col);
    }

    public virtual bool IsConst { get { return false; } }
    public virtual int NmrRow { get { return matrix.GetLength(0); } }
    public virtual int NmrCol { get { return matrix.GetLength(1); } }

    public virtual double GetValue(int row, int col)
    {
      return matrix[row, col];
    }

    public virtual void SetValue(int row, int col, double value)
    {
      matrix[row, col] = value;
    }
  }

  /// <summary>
  /// Negation of the values in another matrix's storage (a view: no copy).
  /// </summary>
  public class MinusRectData : IRectData
  {
    private IRectData data;
    public MinusRectData(IRectData _data) { data = _data; }
    public virtual bool IsConst { get { return data.IsConst; } }
    public virtual int NmrRow { get { return data.NmrRow; } }
    public virtual int NmrCol { get { return data.NmrCol; } }
    public virtual double GetValue(int row, int col) { return -data.GetValue(row, col); }
    public virtual void SetValue(int row, int col, double value) { data.SetValue(row, col, -value); }
  }

  /// <summary>
  /// Transpose of another matrix's storage (a view: no copy).
  /// </summary>
  public class TransposeRectData : IRectData
  {
    private IRectData data;
    public TransposeRectData(IRectData _data) { data = _data; }
    public virtual bool IsConst { get { return data.IsConst; } }
    public virtual int NmrRow { get { return data.NmrCol; } }
    public virtual int NmrCol { get { return data.NmrRow; } }
    public virtual double GetValue(int row, int col) { return data.GetValue(col, row); }
    public virtual void SetValue(int row, int col, double value) { data.SetValue(col, row, value); }
  }

  /// <summary>
  /// Negation of the values in another square matrix's storage (a view: no copy).
  /// </summary>
  public class MinusSquareData : ISquareData
  {
    private ISquareData data;
    public MinusSquareData(ISquareData _data) { data = _data; }
    public virtual bool IsConst { get { return data.IsConst; } }
    public virtual int Size { get { return data.Size; } }
    public virtual double GetValue(int row, int col) { return -data.GetValue(row, col); }
    public virtual void SetValue(int row, int col, double value) { data.SetValue(row, col, -value); }
  }

  /// <summary>
  /// Transpose of another square matrix's storage (a view: no copy).
  /// </summary>
  public class TransposeSquareData : ISquareData
  {
    private ISquareData data;
    public TransposeSquareData(ISquareData _data) { data = _data; }
    public virtual bool IsConst { get { return data.IsConst; } }
    public virtual int Size { get { return data.Size; } }
    public virtual double GetValue(int row, int col) { return data.GetValue(col, row); }
    public virtual void SetValue(int row, int col, double value) { data.SetValue(col, row, value); }
  }

  /// <summary>
  /// Negation of the values in another symmetric matrix's storage (a view: no copy).
  /// </summary>
  public class MinusSymmetricData : ISymmetricData
  {
    private ISymmetricData data;
    public MinusSymmetricData(ISymmetricData _data) { data = _data; }
    public virtual bool IsConst { get { return data.IsConst; } }
    public virtual int Size { get { return data.Size; } }
    public virtual double GetUpperValue(int row, int col) { return -data.GetUpperValue(row, col); }
    public virtual void SetUpperValue(int row, int col, double value) { data.SetUpperValue(row, col, -value); }
  }

  /// <summary>
  /// Negation of the values in another diagonal matrix's storage (a view: no copy).
  /// </summary>
  public class MinusDiagonalData : IDiagonalData
  {
    private IDiagonalData data;
    public MinusDiagonalData(IDiagonalData _data) { data = _data; }
    public virtual bool IsConst { get { return data.IsConst; } }
    public virtual int Size { get { return data.Size; } }
    public virtual double GetDiagValue(int i) { return -data.GetDiagValue(i); }
    public virtual void SetDiagValue(int i, double value) { data.SetDiagValue(i, -value); }
  }
}
