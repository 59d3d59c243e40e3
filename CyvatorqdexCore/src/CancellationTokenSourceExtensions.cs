using System;
using System.Threading;
using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extensions to the System.Threading.CancellationTokenSource class.
    /// </summary>
    public static class CancellationTokenSourceExtensions
    {
        /// <summary>
        /// Checks if cancellation was requested and in such case, calls <see cref="CancellationToken.ThrowIfCancellationRequested"/> method. If the cancellation source is null, return without doing anything. 
        /// </summary>
        /// <param name="cts">Cancellation token source</param>
        public static void ThrowIfCancellationRequested(this CancellationTokenSource cts)
        {
            // A null source is treated as "not cancelled", so callers may pass an optional source
            // without checking it.
            if (cts != null && cts.IsCancellationRequested)
            {
                cts.Token.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// If cancellation was requested, removes the current task with the corresponding task key and sets the current Library state to its cached state before perfoming any update (if possible) and then throws OperationCanceledException by calling "ThrowIfCancellationRequested". If the cancellation source is null, return without doing anything.
        /// </summary>
        /// <param name="cts">Cancellation token source</param>
        /// <param name="taskKey">Key of the task to remove from the QTaskService</param>
        public static void ThrowAndCleanUpIfCancellationRequested(this CancellationTokenSource cts, string taskKey)
        {
            // Cleanup runs only when cancellation was requested; otherwise this returns with no
            // side effects.
            if (cts != null && cts.IsCancellationRequested)
            {
                // The task is removed before the state is restored, so the task service no longer
                // lists it when the exception is thrown; a newer task under the same key is kept.
                if (QContext.TaskService.GetCancellationTokenSource(taskKey) == cts)
                {
                    QContext.TaskService.RemoveTask(taskKey);
                }

                QLearningModule linkedModule = null;
                // taskKey must be a GUID string, because it doubles as the module ID; any other
                // key throws FormatException here instead of OperationCanceledException.
                Guid libraryGuid = new Guid(taskKey);
                // The lock only serialises lookups made through this method; it does not guard
                // other users of ModuleMap.
                lock (libraryLock)
                {
                    if (QContext.LibraryManager.ModuleMap.ContainsKey(libraryGuid))
                    {
                        linkedModule = QContext.LibraryManager.ModuleMap[libraryGuid];
                    }
                }
                if (linkedModule != null)
                {
                    // The state is rolled back outside the lock.
                    linkedModule.LibraryState = linkedModule.GetCachedLibraryState();
                }
                cts.Token.ThrowIfCancellationRequested();
            }
        }
        static readonly object libraryLock = new object();
    }
}
