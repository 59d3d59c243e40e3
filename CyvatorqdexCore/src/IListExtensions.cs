using System;
using System.Collections.Generic;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extension methods for the common list methods.
    /// </summary>
    public static class IListExtensions
    {
        /// <summary>
        /// Performs the requested 'action' on each element of the IList.
        /// </summary>
        /// <param name="list">IList to traverse</param>
        /// <param name="action">Action to apply on each element</param>
        public static void ForEach<T>(this IList<T> list, Action<T> action)
        {
            foreach (var item in list)
            {
                action(item);
            }
        }

        /// <summary>
        /// Adds an object to the end of a IList if object is not already on the IList.
        /// </summary>
        /// <param name="list">list to modify</param>
        /// <param name="item">object to add to the IList</param>
        public static void AddUnique<T>(this IList<T> list, T item)
        {
            // Contains uses the type's Equals, and the search is linear, so adding n items costs
            // O(n²).
            if (!list.Contains(item))
            {
                list.Add(item);
            }
        }
    }
}
