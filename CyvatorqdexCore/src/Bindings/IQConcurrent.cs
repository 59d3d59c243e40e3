namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Provides methods to access a model optimized for high concurrency.
    /// </summary>
    public interface IQConcurrent
    {
        /// <summary>
        /// Recommended that the read lock be acquired when accessing any element in the bound model.
        /// Implemented likely as a reader/writer lock.
        /// </summary>
        void AcquireReadLock();

        /// <summary>
        /// Releases the read lock.
        /// </summary>
        void ReleaseReadLock();

        /// <summary>
        /// Acquire the write lock when writing to the bound model.
        /// </summary>
        void AcquireWriteLock();

        /// <summary>
        /// Releases the write lock.
        /// </summary>
        void ReleaseWriteLock();
    }
}
