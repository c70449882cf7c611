using System;
using System.Collections.Generic;

namespace GalteZo.ViewModels
{
    public static class IListExtensions
    {
        /// <summary>
        /// Performs a binary search on the specified collection.
        /// </summary>
        /// <typeparam name="TItem">The type of the items in the list.</typeparam>
        /// <typeparam name="TSearch">The type of the search value.</typeparam>
        /// <param name="list">The list.</param>
        /// <param name="value">The value to search for.</param>
        /// <param name="comparer">The comparer that is used to compare the value with the list items.</param>
        public static int BinarySearch<TItem, TSearch>(this IList<TItem> list, TSearch value, Func<TSearch, TItem, int> comparer)
        {
            // Both arguments are checked before the loop so a null fails right away, even when the
            // list is empty.
            if (list == null)
                throw new ArgumentNullException(nameof(list));
            if (comparer == null)
                throw new ArgumentNullException(nameof(comparer));

            var lower = 0;
            var upper = list.Count - 1;

            while (lower <= upper)
            {
                // Written as lower plus half the gap so that lower plus upper cannot overflow on
                // large counts.
                int middle = lower + (upper - lower) / 2;
                int comparisonResult = comparer(value, list[middle]);

                if (comparisonResult < 0)
                    upper = middle - 1;

                else if (comparisonResult > 0)
                    lower = middle + 1;

                else
                    return middle;
            }

            // On a miss the result is the bitwise complement of the insertion index, so it is
            // always negative; applying ~ again recovers it. For keys {1,3,5} searching 4 returns
            // ~2, which is -3.
            return ~lower;
        }

        /// <summary>
        /// Performs a binary search on the specified collection.
        /// </summary>
        /// <typeparam name="TItem">The type of the items in the list.</typeparam>
        /// <param name="list">The list.</param>
        /// <param name="value">The value to search for.</param>
        public static int BinarySearch<TItem>(this IList<TItem> list, TItem value)
        {
            // Uses the default ordering for TItem, so the list must already be sorted by that
            // ordering.
            return list.BinarySearch(value, Comparer<TItem>.Default);
        }

        /// <summary>
        /// Performs a binary search on the specified collection.
        /// </summary>
        /// <typeparam name="TItem">The type of the items in the list.</typeparam>
        /// <param name="list">The list.</param>
        /// <param name="value">The value to search for.</param>
        /// <param name="comparer">The comparer that is used to compare the value with the list items.</param>
        public static int BinarySearch<TItem>(this IList<TItem> list, TItem value, IComparer<TItem> comparer)
        {
            // The list must be sorted with this same comparer, or the result is meaningless.
            return list.BinarySearch(value, comparer.Compare);
        }
    }
}
