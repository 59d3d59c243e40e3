using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Common.Classes
{
    /// <summary>
    /// Allows for a single delegate to coordinate asyncronous access on the same thread.
    /// </summary>
    public class QSingleThreadSynchronizationContext : SynchronizationContext
    {
        /// <summary>
        /// Dispatches an asynchronous message to a synchronization queue.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            // Throws once CompleteAdding has run, so continuations posted after the task finishes
            // are not accepted.
            queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
        }

        /// <summary>
        /// Creates a copy of this instance.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            // The copy is this instance, so work posted to it is pumped by the same queue.
            return this;
        }

        /// <summary>
        /// Execute the task on the current thread.
        /// </summary>
        public void RunOnCurrentThread(Func<Task> asyncCallback)
        {
            // Each run gets its own queue, since the previous run's queue was completed.
            queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
            // The previous context is restored in finally, even when the task faults.
            SynchronizationContext oldContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(this);
            try
            {
                var runningTask = asyncCallback();
                // Completing the queue ends the pump loop; without this TryTake would block
                // forever after the task finished.
                runningTask.ContinueWith((_) => queue.CompleteAdding(), TaskScheduler.Default);

                KeyValuePair<SendOrPostCallback, object> item;
                // Pumps posted continuations on the calling thread until the task completes, which
                // keeps awaits on this thread.
                while (queue.TryTake(out item, Timeout.Infinite))
                {
                    item.Key(item.Value);
                }

                // Rethrows the task's own exception unwrapped rather than as an
                // AggregateException.
                runningTask.GetAwaiter().GetResult();
            }
            finally { SynchronizationContext.SetSynchronizationContext(oldContext); }
        }

        /// <summary>
        /// Execute the task on the current thread and get the result.
        /// </summary>
        /// <typeparam name="T">Type of the result.</typeparam>
        public T RunOnCurrentThread<T>(Func<Task<T>> asyncCallback)
        {
            queue = new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
            SynchronizationContext oldContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(this);
            T result = default(T);
            try
            {
                var runningTask = asyncCallback();
                runningTask.ContinueWith((_) => queue.CompleteAdding(), TaskScheduler.Default);

                KeyValuePair<SendOrPostCallback, object> item;
                while (queue.TryTake(out item, Timeout.Infinite))
                {
                    item.Key(item.Value);
                }

                result = runningTask.GetAwaiter().GetResult();
            }
            finally { SynchronizationContext.SetSynchronizationContext(oldContext); }
            return result;
        }

        /// <summary>
        /// Unbounded, so Post never blocks the posting thread.
        /// </summary>
        private BlockingCollection<KeyValuePair<SendOrPostCallback, object>> queue =
            new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();
    }
}
