namespace IXMETRA.LinearAlgebra
{

/// <summary>
/// Diagonal data: an indexer for the data in a diagonal matrix.
/// </summary>

public interface IDiagonalData
{
  //// order
  int Size { get; }
  
  //// access
  double GetDiagValue(int i);
  /// <summary>
  /// Callers may check IsConst before setting values.
  /// </summary>
  void SetDiagValue(int i, double value);
  
  //// query
  bool IsConst { get; }
}

}
