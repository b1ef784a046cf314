/*
 * Raises property change events that cascade along [DependsOn] marks, cached once per type. On a
 * language change, a view model can walk its localized properties and the objects and collections
 * below them, raising a change for each so bound texts are read again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Alvovio.Diag.Framework.Language;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// Raises PropertyChanged for a property and for every property that is marked
    /// [DependsOn] it.
    /// </summary>
    public class NotifyPropertyChanged : INotifyPropertyChanged
    {
        /// <summary>
        /// A cache keyed by runtime type. Each lookup maps a source property name to the names of
        /// the properties marked as depending on it.
        /// </summary>
        private static readonly Dictionary<Type, ILookup<string, string>> _Dependents = new Dictionary<Type, ILookup<string, string>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            // A fresh set per outside call, so each name is raised at most once per cascade.
            OnPropertyChanged(propertyName, new HashSet<string>());
        }

        private void OnPropertyChanged(string propertyName, HashSet<string> raised)
        {
            // Stops cycles and repeats. If A and B depend on each other, changing A raises A and
            // then B once each.
            if (!raised.Add(propertyName)) return;
            // The handler is copied so a listener removed between the null check and the call
            // cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
            // An unknown key gives an empty sequence from ILookup, so the walk ends there. Chains
            // are followed: if C depends on B and B on A, A raises A, B, C.
            foreach (string dependent in Dependents(GetType())[propertyName])
                OnPropertyChanged(dependent, raised);
        }

        private static ILookup<string, string> Dependents(Type type)
        {
            // The cache is static and shared, so it is built and read under its own lock.
            lock (_Dependents)
            {
                ILookup<string, string> lookup;
                // Attributes are read with inherit set to true. A type is scanned only the first
                // time it is seen.
                if (!_Dependents.TryGetValue(type, out lookup))
                    _Dependents[type] = lookup = (from p in type.GetProperties()
                                                  from a in p.GetCustomAttributes(typeof(DependsOnAttribute), true).Cast<DependsOnAttribute>()
                                                  from source in a.Properties
                                                  select new { source, p.Name }).ToLookup(x => x.source, x => x.Name);
                return lookup;
            }
        }
    }

    /// <summary>
    /// A view model whose texts follow the user interface language: UpdateIsoText raises a change
    /// for each [Localize] and [LocalizeFromCollected] property, walking into the objects and
    /// collections they hold, so bindings read their texts again.
    /// </summary>
    public class UiPropertyChange : NotifyPropertyChanged
    {
        /// <summary>Raised when the user interface language changes.</summary>
        public static event Action IsoChanged;

        public static void RaiseIsoChanged()
        {
            var handler = IsoChanged;
            if (handler != null) handler();
        }

        public void UpdateIsoText()
        {
            // done tracks the objects already walked, so shared or cyclic references are visited
            // once.
            UpdateIsoText(this, new HashSet<object>());
        }

        private static void UpdateIsoText(object value, HashSet<object> done)
        {
            // Strings are skipped, though they are IEnumerable, so their characters are never
            // walked.
            if (value == null || value is string || !done.Add(value)) return;
            var item = value as NotifyPropertyChanged;
            if (item != null)
            {
                foreach (var p in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Indexers are skipped, since GetValue with null index arguments cannot read
                    // them.
                    if (p.GetIndexParameters().Length > 0 || !(p.IsDefined(typeof(LocalizeAttribute), true) || p.IsDefined(typeof(LocalizeFromCollectedAttribute), true)))
                        continue;
                    // Inner objects are refreshed before the owner raises its own change.
                    UpdateIsoText(p.GetValue(item, null), done);
                    // This also raises the changes of every property that depends on p.
                    item.OnPropertyChanged(p.Name);
                }
            }
            else if (value is IEnumerable)
            {
                // Each element is walked. Elements that are neither NotifyPropertyChanged nor
                // enumerable are passed over.
                foreach (object each in (IEnumerable)value) UpdateIsoText(each, done);
            }
        }
    }
}
