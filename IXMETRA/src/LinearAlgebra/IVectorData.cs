/*
 * Exposes a vector's size and its values, read and written by index.
 */
namespace IXMETRA.LinearAlgebra
{
    public interface IVectorData
    {
        bool IsConst { get; }
        int Size { get; }
        double GetValue(int i);
        void SetValue(int i, double value);
    }
}
