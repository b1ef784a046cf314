using System;
using System.Collections.Generic;

namespace Alvovio.Help
{
    /// <summary>
    /// A program's command line: options start with '-' and may take the next word as their value;
    /// the other words are its arguments, in order.
    /// </summary>
    public abstract class CmdLine
    {
        private readonly Dictionary<string, string> _Options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _Arguments = new List<string>();

        protected CmdLine(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Length > 1 && args[i][0] == '-')
                {
                    string name = args[i].TrimStart('-');
                    bool hasValue = TakesValue(name) && i + 1 < args.Length;
                    _Options[name] = hasValue ? args[++i] : null;
                }
                else _Arguments.Add(args[i]);
            }
        }

        /// <summary>Whether an option takes the next word as its value.</summary>
        protected virtual bool TakesValue(string option)
        {
            return false;
        }

        public IList<string> Arguments { get { return _Arguments; } }

        public bool HasOption(string option)
        {
            return _Options.ContainsKey(option);
        }

        public string OptionValue(string option)
        {
            string value;
            return _Options.TryGetValue(option, out value) ? value : null;
        }

        public abstract string QuoteForCommandLine(params string[] args);

        public abstract string[] UnquoteCommandLine(string cmdline);
    }
}
