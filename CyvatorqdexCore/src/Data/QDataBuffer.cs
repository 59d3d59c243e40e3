using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Data
{
    /// <summary>
    /// A fixed-capacity, append-only buffer. Items fill the array from index 0, and adding past
    /// Capacity throws instead of overwriting.
    /// </summary>
    public class QDataBuffer<T> : QDataBufferBase<T>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="QDataBuffer{T}"/> class.
        /// </summary>
        /// <param name="capacity">Capacity of the buffer.</param>
        public QDataBuffer(int capacity = DefaultCapacity)
            : base(capacity)
        {
        }

        #region Infrastructure : QDataBufferBase<T> Members

        public override bool Empty
        {
            get { return Count == 0; }
        }

        public override bool Full
        {
            get { return Count == Capacity; }
        }

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Add(T data)
        {
            // The event is raised outside the lock, so handlers can take the lock themselves.
            AddSilently(data);
            FireUpdated(QDataBufferEventType.Modified);
        }

        public override void AddSilently(T data)
        {
            lock (sync)
            {
                AddUnlocked(data);
            }
        }

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void Add(IEnumerable<T> data)
        {
            AddSilently(data);
            FireUpdated(QDataBufferEventType.Modified);
        }

        /// <summary>
        /// Adds the specified data.
        /// </summary>
        /// <param name="data">The data.</param>
        public override void AddSilently(IEnumerable<T> data)
        {
            lock (sync)
            {
                // Each item is checked on its own, so an overflow partway through keeps the items
                // already added and then throws QDataBufferFullException.
                data.ForEach((p) => AddUnlocked(p));
            }
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            ClearSilently();
            FireUpdated(QDataBufferEventType.Cleared);
        }

        public override void ClearSilently()
        {
            lock (sync)
            {
                Count = 0;

                // Empties every slot, not just the used ones, so the buffer keeps no references to
                // old items.
                for (var i = 0; i < Capacity; i++)
                {
                    array[i] = default(T);
                }
            }
        }

        public override T[] ToArray()
        {
            // Count is read inside the lock, so allocating and copying see the same count.
            T[] copy;

            lock (sync)
            {
                copy = new T[Count];
                Array.Copy(array, copy, Count);
            }

            return copy;
        }

        /// <summary>
        /// The caller must already hold the lock, through Lock or CopyTo.
        /// </summary>
        public override void CopyUnlockedTo(T[] copy, int index)
        {
            if (Count > copy.Length - index)
                throw new QDataBufferException("Not enough space in supplied array to make the copy.");

            Array.Copy(array, 0, copy, index, Count);
        }

        #endregion

        #region Private Unlocked Methods

        private void AddUnlocked(T data)
        {
            // Fails when the buffer holds Capacity items, leaving Count unchanged.
            if (Count + 1 > Capacity)
                throw new QDataBufferFullException();

            array[Count++] = data;
        }

        #endregion
    }
}
