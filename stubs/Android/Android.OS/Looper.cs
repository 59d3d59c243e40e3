// Stands in for Android.OS.Looper of Xamarin's Mono.Android: the message queue of the app's UI thread.
// Handler.Post, View.Post and Activity.RunOnUiThread queue onto it; the host program runs it (see
// Host/Device.cs), and the thread that runs it is the UI thread.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        static readonly Looper mainLooper = new Looper();
        static readonly Stopwatch uptime = Stopwatch.StartNew();

        readonly object sync = new object();
        readonly List<QueuedMessage> queue = new List<QueuedMessage>();
        Thread thread;

        Looper()
        {
        }

        public static Looper MainLooper
        {
            get { return mainLooper; }
        }

        /// <summary>
        /// The looper of the calling thread: the main looper on the UI thread, null on any other.
        /// </summary>
        public static Looper MyLooper()
        {
            return mainLooper.IsCurrentThread ? mainLooper : null;
        }

        /// <summary>
        /// Milliseconds since the process started, the clock of delayed messages.
        /// </summary>
        internal static long UptimeMillis
        {
            get { return uptime.ElapsedMilliseconds; }
        }

        internal bool IsCurrentThread
        {
            get { return thread == Thread.CurrentThread; }
        }

        internal void Enqueue(Action action, long delayMillis)
        {
            lock (sync)
            {
                QueuedMessage message = new QueuedMessage(action, UptimeMillis + Math.Max(0, delayMillis));
                int index = queue.Count;
                while (index > 0 && queue[index - 1].When > message.When)
                {
                    index--;
                }
                queue.Insert(index, message);
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// Makes the calling thread the UI thread and runs every message that is due, including those
        /// that the messages queue without delay; gives the number run.
        /// </summary>
        internal int RunPending()
        {
            thread = Thread.CurrentThread;
            int count = 0;
            while (true)
            {
                Action next = null;
                lock (sync)
                {
                    if (queue.Count > 0 && queue[0].When <= UptimeMillis)
                    {
                        next = queue[0].Action;
                        queue.RemoveAt(0);
                    }
                }
                if (next == null)
                {
                    return count;
                }
                next();
                count++;
            }
        }

        /// <summary>
        /// Waits until a message is due or the timeout passes; true when one is due.
        /// </summary>
        internal bool WaitForMessage(TimeSpan timeout)
        {
            long deadline = UptimeMillis + (long) timeout.TotalMilliseconds;
            lock (sync)
            {
                while (true)
                {
                    long now = UptimeMillis;
                    if (queue.Count > 0 && queue[0].When <= now)
                    {
                        return true;
                    }
                    if (now >= deadline)
                    {
                        return false;
                    }
                    long wait = deadline - now;
                    if (queue.Count > 0)
                    {
                        wait = Math.Min(wait, queue[0].When - now);
                    }
                    Monitor.Wait(sync, (int) Math.Max(1, wait));
                }
            }
        }

        sealed class QueuedMessage
        {
            public QueuedMessage(Action action, long when)
            {
                Action = action;
                When = when;
            }

            public Action Action { get; }

            public long When { get; }
        }
    }
}
