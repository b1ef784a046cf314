using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// A usage message of one module with its parameters. No telemetry server is named, so the
    /// message goes to the debug log.
    /// </summary>
    public class Ping
    {
        public class Parameter
        {
            public Parameter(string name, object value)
            {
                Name = name;
                Value = value;
            }

            public string Name { get; private set; }
            public object Value { get; private set; }
        }

        private readonly List<Parameter> _ParameterList = new List<Parameter>();

        /// <summary>The product the messages are about; StartupManager sets it.</summary>
        public static string Product { get; set; }

        protected string Module { get; set; }

        protected List<Parameter> ParameterList { get { return _ParameterList; } }

        public void Send(int eventId = 0)
        {
            DebugLog.Current.Write(string.Format("Ping {0}/{1} #{2}: {3}",
                Product, Module, eventId, string.Join(", ", ParameterList.Select(p => p.Name + "=" + p.Value))));
        }
    }
}
