namespace IXMETRA
{
/// <summary>
/// A read-only view: a count, an indexer and enumeration.
/// </summary>
public interface IArray<T> : System.Collections.Generic.IEnumerable<T>
{
    int Count { get; }
    T this[int index] { get; }
}


}
