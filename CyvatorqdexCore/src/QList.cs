using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Implements a one-based list wrapping an IList instance.
    /// </summary>
    /// <typeparam name="T">The type of the indexed objects.</typeparam>
    public class QList<T> : IList<T>
    {
        /// <summary>
        /// The reference list.
        /// </summary>
        private IList<T> list;

        /// <summary>
        /// Creates an empty list.
        /// </summary>
        public QList()
        {
            // A parameterless list wraps a new List, so indexes run from 1 to Count.
            list = new List<T>();
        }

        /// <summary>
        /// Creates a list from an arbitrary IList instance.
        /// </summary>
        /// <param name="list">The list instance to wrap.</param>
        public QList(IList<T> list)
        {
            // The given list is wrapped, not copied, so changes go both ways; a null list fails
            // only when first used.
            this.list = list;
        }

        #region IList<T> Implementation
        /// <summary>
        /// Determines the index of the specific item in the IList.
        /// </summary>
        /// <param name="item">The item to find.</param>
        /// <returns>THe index or -1 if the item does not exist.</returns>
        public int IndexOf(T item)
        {
            int index = list.IndexOf(item);
            if (index >= 0)
            {
                // Found items report position + 1, so the first item is 1; a missing item stays
                // -1.
                ++index;
            }

            return index;
        }

        /// <summary>
        /// Inserts the item into the list at the given position.
        /// </summary>
        /// <param name="index">The index at which to insert at.</param>
        /// <param name="item">The item to insert.</param>
        public void Insert(int index, T item)
        {
            // Index must be between 1 and Count, so inserting at Count + 1 is rejected; use Add to
            // append, and an empty list accepts no Insert.
            if (index < 1 || index > list.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            // One-based index 1 maps to zero-based slot 0.
            list.Insert(index - 1, item);
        }

        /// <summary>
        /// Removes the item at the given position.
        /// </summary>
        /// <param name="index">The index of the item to remove.</param>
        public void RemoveAt(int index)
        {
            if (index < 1 || index > list.Count)
            {
                throw new ArgumentOutOfRangeException("index");
            }

            list.RemoveAt(index - 1);
        }

        /// <summary>
        /// Returns the item at the given index.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (index < 1 || index > list.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                return list[index - 1];
            }

            set
            {
                if (index < 1 || index > list.Count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }

                list[index - 1] = value;
            }
        }

        /// <summary>
        /// Adds the item to the end of the ICollection.
        /// </summary>
        /// <param name="item">The item to add.</param>
        public void Add(T item)
        {
            list.Add(item);
        }

        /// <summary>
        /// Clears all of the items from the collection.
        /// </summary>
        public void Clear()
        {
            list.Clear();
        }

        /// <summary>
        /// Determines whether the collection contains the given item.
        /// </summary>
        /// <param name="item">The item to search for.</param>
        /// <returns>True if the collection contains the object, otherwise false.</returns>
        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        /// <summary>
        /// Copies the collection to and array at the given position.
        /// </summary>
        /// <param name="array">The destination array.</param>
        /// <param name="arrayIndex">The starting position in the destination array.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // arrayIndex is passed straight through and stays zero-based.
            list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the given item from the collection.
        /// </summary>
        /// <param name="item">The item to remove.</param>
        /// <returns>True if the object was removed, otherwise false.</returns>
        public bool Remove(T item)
        {
            return list.Remove(item);
        }

        /// <summary>
        /// Gets the number of elements in the ICollection.
        /// </summary>
        public int Count
        {
            get { return list.Count; }
        }

        /// <summary>
        /// Gets a value indicating whether the ICollection is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return list.IsReadOnly; }
        }

        /// <summary>
        /// Gets a typed enumerator for the enumerable.
        /// </summary>
        /// <returns>An enumerator.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        /// <summary>
        /// Gets an untyped enumerator.
        /// </summary>
        /// <returns>An enumerator.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }
        #endregion
    }
}
