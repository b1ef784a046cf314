/*
 * Two sequence helpers: one returns true at the first item the predicate accepts and stops there,
 * the other adds each item to a collection in turn.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Ui.Net4
{
    public static class EnumerableExtensions
    {
        /// <summary>Whether any item matches; the counterpart of List.TrueForAll.</summary>
        public static bool TrueForAny<T>(this IEnumerable<T> items, Predicate<T> match)
        {
            foreach (T item in items)
                if (match(item)) return true;
            // An empty sequence gives false.
            return false;
        }

        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (T item in items) collection.Add(item);
        }
    }
}
