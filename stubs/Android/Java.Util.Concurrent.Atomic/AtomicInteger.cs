// Stands in for Java.Util.Concurrent.Atomic.AtomicInteger of Xamarin's Mono.Android
// (java.util.concurrent.atomic.AtomicInteger): an int read and swapped atomically.
using System.Threading;
using Android.Runtime;

namespace Java.Util.Concurrent.Atomic
{
    /// <summary>
    /// Reads and compare-swaps one int atomically; Java's AtomicInteger also sets, adds and
    /// increments.
    /// </summary>
    [Register("java/util/concurrent/atomic/AtomicInteger", DoNotGenerateAcw = true)]
    public class AtomicInteger : Java.Lang.Object
    {
        int value;

        public AtomicInteger(int initialValue)
        {
            value = initialValue;
        }

        public int Get()
        {
            return Volatile.Read(ref value);
        }

        public bool CompareAndSet(int expect, int update)
        {
            return Interlocked.CompareExchange(ref value, update, expect) == expect;
        }
    }
}
