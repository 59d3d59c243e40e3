using System;

namespace Cyvator.qdex.Core.Data
{
    /// <summary>
    /// Represents a buffer able to store a certain number of a certain type. The buffer has no notion of ordering and
    /// is not synchronized. 
    /// </summary>
    public interface IQDataBuffer<T>
    {
        /// <summary>
        /// The maximum number of elements allowed by this structure.
        /// </summary>
        int Capacity { get; }

        /// <summary>
        /// The number of elements currently held by the buffer.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// True if the buffer is full. I.e. Count == Capacity.
        /// </summary>
        bool Full { get; }

        /// <summary>
        /// True if there are no elements in the buffer. I.e. Count == 0.
        /// </summary>
        bool Empty { get; }

        /// <summary>
        /// Raised when the buffer is updated following a manipulation.
        /// </summary>
        event EventHandler<QDataBufferEventArgs> OnUpdated;

        /// <summary>
        /// Adds an item to the buffer. Either adds to head or tail, depending on implementation.
        /// </summary>
        /// <param name="data">Data to add.</param>
        void Add(T data);

        /// <summary>
        /// Adds an item to the buffer without any event notification.
        /// </summary>
        /// <param name="data">Data to add.</param>
        void AddSilently(T data);

        /// <summary>
        /// Adds a range of items to the buffer. Unlike <see cref="QCircularBuffer{T}.EnqueueSilently (System.Collections.Generic.IEnumerable{T})"/>,
        /// this method copies the data directly to the tail of the buffer. As such, the buffer head will not be synchronized with this method.
        /// </summary>
        /// <param name="data">Array to copy items from.</param>
        void Add(System.Collections.Generic.IEnumerable<T> data);

        /// <summary>
        /// Adds a range of items to the buffer silently. Unlike <see cref="QCircularBuffer{T}.EnqueueSilently (System.Collections.Generic.IEnumerable{T})"/>,
        /// this method copies the data directly to the tail of the buffer. As such, the buffer head will not be synchronized with this method.
        /// </summary>
        /// <param name="data">Array to copy items from.</param>
        void AddSilently(System.Collections.Generic.IEnumerable<T> data);

        /// <summary>
        /// Removes all items from array.
        /// </summary>
        void Clear();

        /// <summary>
        /// Returns the internal array.
        /// </summary>
        T[] ToArray();

        /// <summary>
        /// Copies all buffer items to the destination array starting at index.
        /// </summary>
        /// <param name="array">The array to copy the items to.</param>
        /// <param name="index">Index to start the copy at.</param>
        void CopyTo(T[] array, int index);

        /// <summary>
        /// Locks the buffer, preventing events from passing and disregarding manipulation. Locks the buffer to spare you
        /// the expense of unnecessarily raising events and copying the data. Used in conjunction with <see cref="QDataBuffer{T}.CopyUnlockedTo(T[], int)"/> and <see cref="QDataBuffer{T}.Unlock"/>.
        /// </summary>
        void Lock();

        /// <summary>
        /// Copies the buffered items to the destination array, skipping mandatory locks. Should only ever be used in conjunction with <see cref="QDataBuffer{T}.Lock"/> and <see cref="QDataBuffer{T}.Unlock"/>.
        /// </summary>
        /// <param name="copy">Array to copy buffer to.</param>
        /// <param name="index">Index at which to start the copy.</param>
        void CopyUnlockedTo(T[] copy, int index);

        /// <summary>
        /// Reactivates the buffer to events and manipulation.
        /// </summary>
        void Unlock();
    }
}
