namespace IXMETRA.LinearAlgebra
{
    /// <summary>
    /// Present the symmetric matrix interface to make the code more readable
    /// </summary>
    public interface ISymmetricMatrix : ISquareMatrix, IMatrix
    {
        /// <summary>
        /// Reads from the stored upper triangle directly, so callers should pass row &lt;= col.
        /// </summary>
        double GetUpperValue(int row, int col);
    }
}
