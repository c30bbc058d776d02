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

/// <summary>
/// An array whose elements can also be set.
/// </summary>
public interface IObservableArray<T> : IArray<T>
{
    new T this[int index] { get; set; }
}

}
