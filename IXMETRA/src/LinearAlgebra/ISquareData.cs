namespace IXMETRA.LinearAlgebra
{
    /// <summary>
    /// A matrix where Transpose() changes the data (for example a diagonal matrix)
    /// </summary>
    public interface ISquareData
    {
        bool IsConst { get; }
        int Size { get; }
        /// <summary>
        /// Unlike a rectangular store, a square store may hold only part of the grid, as with a
        /// diagonal. Reading a position that is not stored does not mean it can be written.
        /// </summary>
        double GetValue(int row, int col);
        void SetValue(int row, int col, double value);
    }
}
