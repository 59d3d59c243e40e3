// Stands in for Android.Util.SparseBooleanArray of Xamarin's Mono.Android (android.util.SparseBooleanArray):
// booleans keyed by int, kept in key order in arrays that grow as Android's do (from a capacity of 10), so
// KeyAt past the end reads the array's unused slots as Android's does.
using System;
using Android.Runtime;

namespace Android.Util
{
    [Register("android/util/SparseBooleanArray", DoNotGenerateAcw = true)]
    public class SparseBooleanArray : Java.Lang.Object
    {
        int[] keys;
        bool[] values;
        int size;

        public SparseBooleanArray()
        {
            keys = new int[10];
            values = new bool[10];
        }

        /// <summary>
        /// The value for the key, or false when the key is absent.
        /// </summary>
        public virtual bool Get(int key)
        {
            int index = Array.BinarySearch(keys, 0, size, key);
            return index >= 0 && values[index];
        }

        public virtual void Put(int key, bool value)
        {
            int index = Array.BinarySearch(keys, 0, size, key);
            if (index >= 0)
            {
                values[index] = value;
                return;
            }
            index = ~index;
            if (size == keys.Length)
            {
                int capacity = Math.Max(size * 2, 4);
                Array.Resize(ref keys, capacity);
                Array.Resize(ref values, capacity);
            }
            Array.Copy(keys, index, keys, index + 1, size - index);
            Array.Copy(values, index, values, index + 1, size - index);
            keys[index] = key;
            values[index] = value;
            size++;
        }

        public virtual int KeyAt(int index)
        {
            return keys[index];
        }

        public virtual int Size()
        {
            return size;
        }

        public virtual void Clear()
        {
            size = 0;
        }
    }
}
