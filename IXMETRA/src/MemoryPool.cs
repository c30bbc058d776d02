/*
 * Recycles objects of type T through a list. Recover runs the optional Reseter on an object and
 * appends it, and Obtain hands out the oldest stored object from the front of the list. Otherwise
 * Obtain returns default(T) for value types and new T() for reference types.
 */
namespace IXMETRA
{
    public class MemoryPool<T> where T : new()
    {
        public delegate void Reseter(T t);
        
        int                 depth;

        ArrayList<T>        pool;
        Reseter             reseter;

        public MemoryPool(int _depth)
        {
            Init(_depth, null);
        }

        public MemoryPool(int _depth, Reseter _reseter)
        {
            Init(_depth, _reseter);
        }

        private void Init(int _depth, Reseter _reseter)
        {
            depth = _depth;

            pool = new ArrayList<T>();
            // depth only presets the list's capacity here; the list itself can grow past it.
            pool.List.Capacity = depth;

            reseter = _reseter;
        }

        public T Obtain()
        {
            if (pool.Count > depth)
            {
                T t = pool.First;
                pool.List.RemoveAt(0);
                return t;
            }
            if (default(T) != null)
                return default(T);
            return new T();
        }

        public void Recover(T t)
        {
            if (reseter != null)
                reseter(t);
            pool.Add(t);
        }
    }
}
