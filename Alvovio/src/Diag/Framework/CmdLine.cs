using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>The options of the viewer's command line.</summary>
    public enum CmdLineOption { ExtractFiles, ExtractEvtLog }

    /// <summary>
    /// The viewer's command line: Viewer.exe [report.sdr] [-extract | -extractevtlogs]. The words
    /// that are no options are the command data; the first one is the report to open.
    /// </summary>
    public class CmdLine : Alvovio.Help.CmdLine
    {
        private static readonly string[] OptionNames = { "extract", "extractevtlogs" };

        public CmdLine(string[] args) : base(args)
        {
        }

        public bool IsCmdLineOption(CmdLineOption option)
        {
            return HasOption(OptionNames[(int)option]);
        }

        public string[] CommandData
        {
            get { return Arguments.ToArray(); }
        }

        /// <summary>The full path of the report named on the command line, or null.</summary>
        public string OpenFilename
        {
            get { return Arguments.Count == 0 ? null : Path.GetFullPath(Arguments[0]); }
        }

        /// <summary>Joins words into one command line, quoted as Windows programs split them.</summary>
        public override string QuoteForCommandLine(params string[] args)
        {
            return string.Join(" ", args.Select(Quote));
        }

        private static string Quote(string arg)
        {
            if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return arg;
            var sb = new StringBuilder("\"");
            int slashes = 0;
            foreach (char c in arg)
            {
                if (c == '\\') { slashes++; continue; }
                sb.Append('\\', c == '"' ? slashes * 2 + 1 : slashes).Append(c);
                slashes = 0;
            }
            return sb.Append('\\', slashes * 2).Append('"').ToString();
        }

        /// <summary>Splits a command line into words as Windows programs do.</summary>
        public override string[] UnquoteCommandLine(string cmdline)
        {
            var words = new System.Collections.Generic.List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < cmdline.Length; i++)
            {
                char c = cmdline[i];
                if (c == '\\')
                {
                    int n = 0;
                    while (i < cmdline.Length && cmdline[i] == '\\') { n++; i++; }
                    if (i < cmdline.Length && cmdline[i] == '"')
                    {
                        word.Append('\\', n / 2);
                        if (n % 2 == 1) word.Append('"'); else quoted = !quoted;
                    }
                    else { word.Append('\\', n); i--; }
                    any = true;
                }
                else if (c == '"') { quoted = !quoted; any = true; }
                else if (!quoted && (c == ' ' || c == '\t'))
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words.ToArray();
        }
    }
}
