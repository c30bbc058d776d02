namespace IXMETRA.LinearAlgebra
{
/// <summary>
/// diagonal matrix
/// </summary>

public interface IDiagonalMatrix : ISymmetricMatrix
{
  //// access
  double GetDiagValue(int i);
  /// <summary>
  /// Only the diagonal is stored, so element i is the entry at (i, i).
  /// </summary>
  void SetDiagValue(int i, double value);
}

}
