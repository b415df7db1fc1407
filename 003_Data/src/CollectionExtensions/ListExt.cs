using System;
using System.Collections.Generic;

namespace CollectionExtensions
{
    /// <summary>
    /// Conditional list edits.
    /// </summary>
    public static class ListExt
    {
        /// <summary>
        /// Adds the item only when the condition holds for it; returns whether it was added.
        /// </summary>
        public static bool AddIf<T>(this List<T> list, T item, Func<T, bool> condition)
        {
            if (!condition(item))
            {
                return false;
            }

            list.Add(item);
            return true;
        }
    }
}
