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
            // As on Xamarin.Android, an await in a message resumes on the UI loop; the thread's own
            // context comes back when the loop is idle.
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            int count = 0;
            try
            {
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
                    try
                    {
                        next();
                    }
                    catch (Exception e) when (!(e is ThreadAbortException))
                    {
                        if (!Android.Runtime.AndroidEnvironment.RaiseUnhandled(e))
                        {
                            throw;
                        }
                    }
                    count++;
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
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

        /// <summary>
        /// The UI thread's synchronization context: what is posted to it runs on the UI loop.
        /// </summary>
        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper)
            {
                this.looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                looper.Enqueue(() => d(state), 0);
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (ManualResetEventSlim done = new ManualResetEventSlim())
                {
                    looper.Enqueue(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    }, 0);
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return new LooperSynchronizationContext(looper);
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
