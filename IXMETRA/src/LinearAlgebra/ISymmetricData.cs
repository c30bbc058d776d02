namespace IXMETRA.LinearAlgebra
{
    /// <summary>
    /// This interface gives you direct access to the data, but only
    /// for the unique values: those where Row &lt;= Col
    /// </summary>
    public interface ISymmetricData
    {
        bool IsConst { get; }
        int Size { get; }
        /// <summary>
        /// Indices must satisfy row &lt;= col. The lower triangle is reached through the matrix by
        /// symmetry, not through this data view.
        /// </summary>
        double GetUpperValue(int row, int col);
        void SetUpperValue(int row, int col, double value);
    }
}
