using Cyvator.qdex.Core.Models;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;

namespace Cyvator.qdex.Core.Data
{
    /// <summary>
    /// Abstract base class for fixed-capacity data buffers.
    /// </summary>
    /// <typeparam name="T"> The type of data stored in this instance. </typeparam>
    public abstract class QDataBufferBase<T> : IQDataBuffer<T>
    {
        /// <summary>
        /// Defines the default capacity of the buffer
        /// </summary>
        public const int DefaultCapacity = 5000;

        #region Properties

        /// <summary>
        /// Gets the real capacity of the buffer
        /// </summary>
        public int Capacity { get; protected set; }

        /// <summary>
        /// Gets the current number of element in this instance.
        /// </summary>
        public int Count { get; protected set; }

        #endregion

        #region IQDataBuffer<T> Members

        /// <summary>
        /// Flag indicating whether or not this instance is empty.
        /// </summary>
        public abstract bool Empty { get; }
        /// <summary>
        /// Flag indicating whether or not this instance is full.
        /// </summary>
        public abstract bool Full { get; }

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public abstract void Add(T data);
        /// <summary>
        /// Adds every item and then raises OnUpdated once.
        /// </summary>
        public abstract void Add(IEnumerable<T> data);
        /// <summary>
        /// Adds the data silently, doesn't raise any event.
        /// </summary>
        /// <param name="data">  The item to add. </param>
        /// <exception cref="QDataBufferFullException"> </exception>
        public abstract void AddSilently(T data);
        /// <summary>
        /// Adds the data silently, doesn't raise any event.
        /// </summary>
        /// <param name="data">  The items to add to this instance. </param>
        /// <exception cref="QDataBufferFullException"> </exception>
        public abstract void AddSilently(IEnumerable<T> data);
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public abstract void Clear();
        /// <summary>
        /// Empties the buffer without raising OnUpdated.
        /// </summary>
        public abstract void ClearSilently();
        /// <summary>
        /// Returns a clone of internal buffer.
        /// </summary>
        public abstract T[] ToArray();
        /// <summary>
        /// Copies the content of this instance to the supplied array, starting at the specified index.
        /// </summary>
        /// <param name="array">The array in which the copy will be stored.</param>
        /// <exception cref="QDataBufferException">Thrown if supplied array has not enough space.</exception>
        public abstract void CopyUnlockedTo(T[] array, int index = 0);

        /// <summary>
        /// Occurs when teh internal data stored in this instance changed.
        /// </summary>
        public event EventHandler<QDataBufferEventArgs> OnUpdated;

        #endregion

        /// <summary>
        /// Locks the internal data.
        /// </summary>
        public void Lock()
        {
            // Lock and Unlock take the same monitor the buffer uses internally. Every Lock must be
            // matched by an Unlock on the same thread, or Monitor.Exit throws.
            System.Threading.Monitor.Enter(sync);
        }

        /// <summary>
        /// Unlocks the internal data.
        /// </summary>
        public void Unlock()
        {
            System.Threading.Monitor.Exit(sync);
        }

        #region Protected Members

        protected readonly object sync = new object();
        protected T[] array;

        #endregion

        #region Constructors  

        /// <summary>
        /// Public constructor
        /// </summary>
        /// <param name="capacity"> The maximum real capacity of the buffer </param>
        protected QDataBufferBase(int capacity = DefaultCapacity)
        {
            // Zero is allowed. A zero-capacity buffer is full from the start and rejects every
            // add.
            if (capacity < 0)
                throw new ArgumentOutOfRangeException("capacity", "Must be positive");

            Capacity = capacity;

            //
            // Allocate the internal buffer
            //
            Initialize();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Copies the content of this instance to the supplied array, starting at the specified index.
        /// </summary>
        /// <param name="copy">The array in which the copy will be stored.</param>
        /// <exception cref="QDataBufferException">Thrown if supplied array has not enough space.</exception>
        public void CopyTo(T[] copy, int index)
        {
            lock (sync)
            {
                CopyUnlockedTo(copy, index);
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Replaces the backing array with an empty one of size Capacity. Count is not touched, so
        /// callers must keep the two consistent.
        /// </summary>
        protected void Initialize()
        {
            lock (sync)
            {
                //
                // Creates the internal buffer
                //
                array = new T[Capacity];
            }
        }

        /// <summary>
        /// Invokes the OnUpdated event.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        protected virtual void FireUpdated(QDataBufferEventType eventType = QDataBufferEventType.Modified)
        {
            // The handler is copied into a local before the null check, so an unsubscribe on
            // another thread cannot cause a null call.
            this.OnUpdated?.Invoke(this, new QDataBufferEventArgs(eventType));
        }

        #endregion

        public override string ToString()
        {
            return string.Format("[{0}: Count = {1}, Capacity = {2}]", GetType().Name, Count, Capacity);
        }
    }
}
