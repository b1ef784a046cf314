using System;
using System.Text;

namespace Alvovio.Help.DC.Nix
{

    /// <summary>
    /// Represents one instance of a command, including its command and argument
    /// </summary>
    public class CmdLine: Alvovio.Help.CmdLine
    {


        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLine"/> class.
        /// </summary>
        /// <param name="args">The args.</param>
        public CmdLine(string[] args) : base(args) { }

        #region Command-line format conversions

        /// <summary>
        /// Formats a list of command-line arguments as a single string
        /// of space-separated arguments.
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        public override string QuoteForCommandLine(params string[] args)
        {
            // Each argument gets a leading space and single quotes, a quote inside it written as
            // '\'', so it stays one argument; one argument "a" gives " 'a'".
            StringBuilder arglist = new StringBuilder();
            foreach (var arg in args)
            {   
                    arglist.AppendFormat(" '{0}'", arg.Replace("'", @"'\''"));
            }

            return arglist.ToString();
        }

        /// <summary>
        /// Splitting a command line is not supported here; an empty array is returned.
        /// </summary>
        /// <param name="cmdline"></param>
        /// <returns></returns>
        public override string[] UnquoteCommandLine(string cmdline)
        {
            // Always returns an empty array whatever the input.
            return new String[0];
        }
        #endregion
    }

}
