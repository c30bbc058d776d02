namespace IXMETRA.LinearAlgebra
{
    /// <summary>
    /// Direct access to a rectangular dataset
    /// </summary>
    public interface IRectData
    {
        /// <summary>
        /// When true, the underlying storage is read-only and SetValue must not be used.
        /// </summary>
        bool IsConst { get; }
        int NmrRow { get; }
        int NmrCol { get; }
        double GetValue(int row, int col);
        void SetValue(int row, int col, double value);
    }
}
