// Stands in for Android.OS.Handler of Xamarin's Mono.Android: posts work onto a looper's queue, to run
// on the UI thread when the host runs the loop.
using System;
using Java.Lang;

namespace Android.OS
{
    [Android.Runtime.Register("android/os/Handler", DoNotGenerateAcw = true)]
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// A handler on the calling thread's looper; the stand-in has one looper, the main one.
        /// </summary>
        public Handler()
            : this(Looper.MainLooper)
        {
        }

        public Handler(Looper looper)
        {
            if (looper == null)
            {
                throw new ArgumentNullException(nameof(looper));
            }
            Looper = looper;
        }

        public Looper Looper { get; }

        public bool Post(Action action)
        {
            return PostDelayed(action, 0);
        }

        public bool Post(IRunnable r)
        {
            return PostDelayed(r, 0);
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            Looper.Enqueue(action, delayMillis);
            return true;
        }

        public bool PostDelayed(IRunnable r, long delayMillis)
        {
            if (r == null)
            {
                throw new ArgumentNullException(nameof(r));
            }
            return PostDelayed(r.Run, delayMillis);
        }
    }
}
