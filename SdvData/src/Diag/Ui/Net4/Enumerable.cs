using System;
using System.Collections;
using System.Collections.Generic;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// An enumerable whose enumerator a function makes anew on each enumeration; a null
    /// enumerator enumerates nothing.
    /// </summary>
    public class Enumerable<T> : IEnumerable<T>
    {
        private readonly Func<IEnumerator<T>> _GetEnumerator;

        public Enumerable(Func<IEnumerator<T>> getEnumerator)
        {
            _GetEnumerator = getEnumerator;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _GetEnumerator() ?? ((IEnumerable<T>)new T[0]).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
