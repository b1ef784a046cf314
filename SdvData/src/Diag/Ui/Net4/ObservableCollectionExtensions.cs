using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Alvovio.Diag.Ui.Net4
{
    public static class ObservableCollectionExtensions
    {
        /// <summary>Sorts the items in place, moving each to its place so that bound lists follow.</summary>
        public static void Sort<T>(this ObservableCollection<T> collection, Comparison<T> comparison)
        {
            var sorted = new List<T>(collection);
            sorted.Sort(comparison);
            for (int i = 0; i < sorted.Count; i++)
            {
                int from = i;
                while (!EqualityComparer<T>.Default.Equals(collection[from], sorted[i]))
                    from++;
                if (from != i)
                    collection.Move(from, i);
            }
        }
    }
}
