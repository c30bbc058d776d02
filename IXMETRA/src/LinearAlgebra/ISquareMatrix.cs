namespace IXMETRA.LinearAlgebra
{
    /// <summary>
    /// Square matrix - number of rows = number of columns
    /// </summary>
    public interface ISquareMatrix : IMatrix
    {
        /// <summary>
        /// Number of rows and columns of the matrix
        /// </summary>
        int Size { get; }
    }
}
