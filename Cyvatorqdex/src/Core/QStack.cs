using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// A last-in, first-out collection; enumeration runs from the top of the stack down.
    /// </summary>
    /// <typeparam name="T">The type of the stacked objects.</typeparam>
    public class QStack<T> : Stack<T>
    {
        /// <summary>
        /// Creates an empty stack with room for the given number of items before it grows.
        /// </summary>
        /// <param name="capacity">The initial capacity.</param>
        public QStack(int capacity) : base(capacity)
        {
        }
    }
}
