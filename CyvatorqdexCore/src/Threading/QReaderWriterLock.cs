using System.Threading;

namespace Cyvator.qdex.Core.Threading
{
    /// <summary>
    /// A reader/writer lock: many readers or one writer at a time. A thread may take the lock again
    /// while it holds it, and may take the read lock while it holds the write lock.
    /// </summary>
    public class QReaderWriterLock
    {
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Blocks until the read lock is held.
        /// </summary>
        public void EnterReadLock()
        {
            rwLock.EnterReadLock();
        }

        /// <summary>
        /// Releases one hold of the read lock.
        /// </summary>
        public void ExitReadLock()
        {
            rwLock.ExitReadLock();
        }

        /// <summary>
        /// Blocks until the write lock is held.
        /// </summary>
        public void EnterWriteLock()
        {
            rwLock.EnterWriteLock();
        }

        /// <summary>
        /// Releases one hold of the write lock.
        /// </summary>
        public void ExitWriteLock()
        {
            rwLock.ExitWriteLock();
        }

        /// <summary>
        /// Trades the read lock held for the write lock. The read lock is released first, so another
        /// writer may run in between.
        /// </summary>
        public void UpgradeReadLock()
        {
            rwLock.ExitReadLock();
            rwLock.EnterWriteLock();
        }

        /// <summary>
        /// Trades the write lock held for the read lock, with no writer in between.
        /// </summary>
        public void DowngradeWriteLock()
        {
            rwLock.EnterReadLock();
            rwLock.ExitWriteLock();
        }
    }
}
