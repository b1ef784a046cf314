/*
 * Splits the words given to the constructor once, in order, into a set of options and a list of
 * arguments, which the subclass reads through HasOption and Arguments; subclasses supply the
 * platform's quoting and unquoting.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Help
{
    /// <summary>
    /// A program's command line: options start with '-'; the other words are its arguments, in
    /// order.
    /// </summary>
    public abstract class CmdLine
    {
        /// <summary>
        /// Options match without regard to case, and a repeated option is kept once.
        /// </summary>
        private readonly HashSet<string> _Options = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _Arguments = new List<string>();

        protected CmdLine(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                // A lone "-" is only one character long, so it stays an argument.
                if (args[i].Length > 1 && args[i][0] == '-')
                {
                    // All leading dashes are removed, so "--Verbose" and "-verbose" both make
                    // HasOption("verbose") true.
                    _Options.Add(args[i].TrimStart('-'));
                }
                else _Arguments.Add(args[i]);
            }
        }

        public IList<string> Arguments { get { return _Arguments; } }

        public bool HasOption(string option)
        {
            return _Options.Contains(option);
        }

        public abstract string QuoteForCommandLine(params string[] args);

        public abstract string[] UnquoteCommandLine(string cmdline);
    }
}
