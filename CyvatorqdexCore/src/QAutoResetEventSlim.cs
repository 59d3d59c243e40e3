/*
 * Gives an auto-reset signal backed by a SemaphoreSlim with a maximum count of 1. Set makes one
 * permit available, and the first Wait or WaitAsync to take it clears the signal, so further
 * waiters block until the next Set. The overloads differ only in timeout and cancellation options,
 * and Reset consumes any stored signal without blocking. The count field mirrors the signal: 1
 * after Set, 0 after a successful wait.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Provides a signal that resets after each wait.
    /// </summary>
    public class QAutoResetEventSlim : IDisposable
    {
        private SemaphoreSlim semaphore = null;
        private volatile int count;
        public QAutoResetEventSlim(bool initialState = false)
        {
            count = (initialState) ? 1 : 0;
            // Starts with one permit when initialState is true, so the first wait returns at once.
            semaphore = new SemaphoreSlim(count, 1 /* MaxCount */);
        }

        public void Set()
        {
            // Only an empty semaphore is released, under a lock, so a second Set cannot push it past its
            // maximum of 1, which would throw.
            lock (semaphore)
            {
                Interlocked.Exchange(ref count, 1);
                if (semaphore.CurrentCount == 0)
                {
                    semaphore.Release();
                }
            }
        }

        /// <summary>
        /// Wait(0) takes the permit if there is one and returns false at once otherwise, so Reset
        /// never blocks.
        /// </summary>
        public void Reset()
        {
            Wait(0);
        }
        public void Wait()
        {
            semaphore.Wait();
            // The count goes back to 0 after a successful wait, as the signal has been taken.
            Interlocked.Exchange(ref count, 0);
        }

        /// <summary>
        /// On cancellation the semaphore throws OperationCanceledException, so count is left
        /// unchanged.
        /// </summary>
        public void Wait(CancellationToken cancellationToken)
        {
            semaphore.Wait(cancellationToken);
            Interlocked.Exchange(ref count, 0);
        }

        /// <summary>
        /// Returns false on timeout without touching count, and true when the signal was consumed;
        /// a value of 0 only polls.
        /// </summary>
        public bool Wait(int milliseconds)
        {
            bool result = semaphore.Wait(milliseconds);
            if (result)
            {
                Interlocked.Exchange(ref count, 0);
            }
            return result;
        }

        public bool Wait(TimeSpan timeout)
        {
            bool result = semaphore.Wait(timeout);
            if (result)
            {
                Interlocked.Exchange(ref count, 0);
            }
            return result;
        }

        /// <summary>
        /// A timeout (false) and a cancellation (exception) both leave count unchanged.
        /// </summary>
        public bool Wait(int milliseconds, CancellationToken cancellationToken)
        {
            bool result = semaphore.Wait(milliseconds, cancellationToken);
            if (result)
            {
                Interlocked.Exchange(ref count, 0);
            }
            return result;
        }

        public bool Wait(TimeSpan timeout, CancellationToken cancellationToken)
        {
            bool result = semaphore.Wait(timeout, cancellationToken);
            if (result)
            {
                Interlocked.Exchange(ref count, 0);
            }
            return result;
        }

        /// <summary>
        /// The async forms follow the same rules: count is reset only after the semaphore has
        /// granted the permit.
        /// </summary>
        public async Task WaitAsync()
        {
            await semaphore.WaitAsync();
            Interlocked.Exchange(ref count, 0);
        }

        public async Task WaitAsync(CancellationToken cancellationToken)
        {
            await semaphore.WaitAsync(cancellationToken);
            Interlocked.Exchange(ref count, 0);
        }

        public async Task<bool> WaitAsync(int milliseconds)
        {
            bool result = await semaphore.WaitAsync(milliseconds);
            if (result)
            {
                Interlocked.Exchange(ref count, 0);
            }
            return result;
        }

        public async Task<bool> WaitAsync(TimeSpan timeout)
        {
            bool result = await semaphore.WaitAsync(timeout);
            if (result)
            {
                Interlocked.Exchange(ref count, 0);
            }
            return result;
        }

        public async Task<bool> WaitAsync(int milliseconds, CancellationToken cancellationToken)
        {
            bool result = await semaphore.WaitAsync(milliseconds, cancellationToken);
            if (result)
            {
                Interlocked.Exchange(ref count, 0);
            }
            return result;
        }

        public async Task<bool> WaitAsync(TimeSpan timeout, CancellationToken cancellationToken)
        {
            bool result = await semaphore.WaitAsync(timeout, cancellationToken);
            if (result)
            {
                Interlocked.Exchange(ref count, 0);
            }
            return result;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the semaphore and clears the field, so a second Dispose does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing && (semaphore != null))
            {
                semaphore.Dispose();
                semaphore = null;
            }
        }
    }
}
