using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>A set of values.</summary>
    public class Set<T> : HashSet<T>
    {
    }

    /// <summary>
    /// A map that keeps at most its capacity of entries, dropping the oldest; a missing key reads
    /// as the default value.
    /// </summary>
    public class CacheTable<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _Map = new Dictionary<TKey, TValue>();
        private readonly Queue<TKey> _Order = new Queue<TKey>();
        private readonly int _Capacity;

        public CacheTable(int capacity)
        {
            _Capacity = capacity;
        }

        public TValue this[TKey key]
        {
            get
            {
                TValue value;
                return _Map.TryGetValue(key, out value) ? value : default(TValue);
            }
            set
            {
                if (!_Map.ContainsKey(key))
                {
                    if (_Order.Count >= _Capacity) _Map.Remove(_Order.Dequeue());
                    _Order.Enqueue(key);
                }
                _Map[key] = value;
            }
        }
    }
}
