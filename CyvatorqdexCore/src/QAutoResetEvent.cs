/*
 * Gives an awaitable auto-reset signal. Each Set releases exactly one waiter, oldest first, or,
 * when nobody waits, leaves one stored signal that the next WaitAsync consumes. Waiting tasks live
 * in a list guarded by locking that list, and each waiter can be cancelled through its token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Provides a signal that resets after each wait.
    /// </summary>
    public class QAutoResetEvent
    {
        /// <summary>
        /// Shared, already completed task returned when a stored signal is consumed, so no new task
        /// is created.
        /// </summary>
        private static readonly Task completedTask = Task.FromResult<bool>(true);

        private volatile bool signalled;

        private readonly List<TaskCompletionSource<bool>> waitQueue =
            new List<TaskCompletionSource<bool>>();

        public QAutoResetEvent(bool isSignalled = false)
        {
            signalled = isSignalled;
        }

        /// <summary>
        /// Wait until the next Set(), then reset the state.
        /// </summary>
        public Task WaitAsync(CancellationToken cancelToken)
        {
            TaskCompletionSource<bool> tcs;
            lock (waitQueue)
            {
                if (signalled)
                {
                    signalled = false;
                    return completedTask;
                }
                else
                {
                    // The holder is the task's AsyncState, so Set can later find and dispose this
                    // waiter's cancellation registration.
                    var crs = new CancelRegistrationStorage();
                    tcs = new TaskCompletionSource<bool>(crs);
                    waitQueue.Add(tcs);

                    // Registered while the lock is still held, so Set cannot take this waiter
                    // before the registration is stored. If the token is already cancelled the
                    // callback runs at once, removing the waiter and cancelling its task. It
                    // cancels only a waiter still queued, so it cannot clash with Set completing
                    // it.
                    crs.registration = cancelToken.Register(
                        () =>
                        {
                            bool removed;
                            lock (waitQueue)
                            {
                                removed = waitQueue.Remove(tcs);
                            }

                            if (removed)
                            {
                                tcs.SetCanceled();
                            }
                        },
                        false);
                }
            }

            return tcs.Task;
        }


        /// <summary>
        /// Repeated Sets with no waiters collapse into one stored signal. The waiter is completed
        /// outside the lock so its continuations do not run while the list is locked.
        /// </summary>
        public void Set()
        {
            TaskCompletionSource<bool> toRelease = null;

            lock (waitQueue)
            {
                if (waitQueue.Count > 0)
                {
                    toRelease = waitQueue[0];
                    waitQueue.RemoveAt(0);
                }
                else if (!signalled)
                {
                    signalled = true;
                }
            }

            if (toRelease != null)
            {
                var crs = (CancelRegistrationStorage)toRelease.Task.AsyncState;
                crs.registration.Dispose();
                toRelease.SetResult(true);
            }
        }


        /// <summary>
        /// Clears only a stored signal; queued waiters stay queued.
        /// </summary>
        public void Reset()
        {
            lock (waitQueue)
            {
                signalled = false;
            }
        }


        private class CancelRegistrationStorage
        {
            public CancellationTokenRegistration registration;
        }
    }
}
