using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>Named values the parts of the program hand each other (such as ReloadViewTree).</summary>
    public class VarList
    {
        private readonly Dictionary<string, object> _Vars = new Dictionary<string, object>();

        /// <summary>Sets name to value, replacing any earlier value.</summary>
        public void Add(string name, object value)
        {
            lock (_Vars) _Vars[name] = value;
        }

        /// <summary>The value of name as T, or fallback when it is not set or not a T.</summary>
        public T Get<T>(string name, T fallback)
        {
            object value;
            lock (_Vars)
                return _Vars.TryGetValue(name, out value) && value is T ? (T)value : fallback;
        }
    }
}
