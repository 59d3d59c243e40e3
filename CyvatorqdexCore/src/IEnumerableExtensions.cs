using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extension methods for IEnumerable interface.
    /// </summary>
    public static class IEnumerableExtensions
    {
        /// <summary>
        /// Performs the requested 'action' on each element of the IEnumerable.
        /// </summary>
        /// <param name="list">IEnumerable to traverse</param>
        /// <param name="action">Action to apply on each element</param>
        public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            // Enumeration is deferred; a lazy sequence runs here, and an action that modifies the
            // underlying collection makes the enumerator throw.
            foreach (var item in list)
            {
                action(item);
            }
        }
    }
}
