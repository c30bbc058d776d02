/*
 * Kinds that IMatrix.Type can report for a matrix, Null through Diagonal.
 */
namespace IXMETRA.LinearAlgebra
{
    public enum MatrixType
    {
        Null,
        Rectangular,
        Square,
        Symmetric,
        Diagonal
    }
}
