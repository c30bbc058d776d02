namespace IXMETRA.LinearAlgebra
{
    /// <summary>
    /// A one-dimensional sequence of doubles indexed from 0 to Size - 1. IncreaseBy changes this
    /// vector in place, while Minus and Clone return new objects.
    /// </summary>
    public interface IVector
    {
        /// <summary>
        /// make a copy
        /// </summary>
        /// <returns></returns>
        IVector Clone();

        /// <summary>
        /// Gets a negative of this vector (-1)*this
        /// </summary>
        /// <returns></returns>
        IVector Minus();

        /// <summary>
        /// Vector dimension
        /// </summary>
        int Size { get; }

        /// <summary>
        /// Vector indexer
        /// </summary>
        double this[int i] { get; set; }

        /// <summary>
        /// Increment one vector by adding to it another vector of the same size. Returns the incremented vector. Supports chaining.
        /// </summary>
        /// <param name="toAdd"></param>
        /// <returns></returns>
        IVector IncreaseBy(IVector toAdd);
    }
}
