/*
 * Pools arrays in buckets keyed by power-of-two length. Obtain rounds the requested length up and
 * returns an array from that bucket or a new one of the rounded size. Recover files any array into
 * a bucket whose key never exceeds the array's length.
 */
using System.Collections.Generic;

namespace IXMETRA
{
    public class MemoryPoolArray<T> where T : new()
    {
        private int depth;
        private Dictionary<int, ArrayList<T[]>> store;

        public MemoryPoolArray(int  _depth)
        {
            depth = _depth;
            store = new Dictionary<int, ArrayList<T[]>>();
        }

        public T[] Obtain(int length)
        {
            int powOf2 = PowerOf2(length);

            ArrayList<T[]> array;
            if (!store.TryGetValue(powOf2, out array))
            {
                array = new ArrayList<T[]>();
                store.Add(powOf2, array);
            }
            T[] a;
            if (array.Count > depth)
            {
                a = array.First;
                array.List.RemoveAt(0);
            }
            else 
                a = new T[powOf2];

            return a;
        }

        
        public void Recover(T[] array)
        {
            // Arrays that are not already a power of two go into the bucket of the next power down,
            // so they are never shorter than that size.
            int powOf2 = PowerOf2(array.Length);
            // Example: length 100 gives 128, which differs, so the array is filed under 64; length
            // 64 stays under 64.
            if (powOf2 != array.Length)
                powOf2 >>= 1;

            ArrayList<T[]> arrayArray;
            if (!store.TryGetValue(powOf2, out arrayArray))
            {
                arrayArray = new ArrayList<T[]>();
                store.Add(powOf2, arrayArray);
            }
            arrayArray.Add(array);
        }

        private int PowerOf2(int length)
        {
            // Sets every bit below the highest set bit of length-1, then adds one: 100 becomes 99,
            // spreads to 127 and returns 128. 0 stays 0, and lengths above 2^30 wrap negative.
            int len = length;
	        len -= 1;
	        len |= len >> 1 ;
	        len |= len >> 2 ;
	        len |= len >> 4 ;
	        len |= len >> 8 ;
	        len |= len >> 16 ;
	        len += 1;
	        return len ;
        }
    }
}
