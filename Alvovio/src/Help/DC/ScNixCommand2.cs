/*
 * Plain settings holder for a Unix command script item: the command line and arguments, where its
 * output goes, and file and lookup names. No behavior is defined here.
 */
namespace Alvovio.Help.DC
{
	using System.Runtime.CompilerServices;

	using Alvovio.Diag.Framework;
	using Alvovio.Diag.Os;
	using Alvovio.Diag.Os.Linux;
	using Alvovio.Diag.Tables;

	using Alvovio.Help;
	using Alvovio.Help.DC.Files;
	using Alvovio.Help.ReportException;
	using Alvovio.Help.Globals;
	using System.Resources;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime;
	using Alvovio.Help.DC.Nix.FileSystem;

    public class ScNixCommand2 : ScriptItem
    {
        public string CmdLine { get; set; }
        public string CmdArgs { get; set; }
        public OutputType DataDestination { get; set; }
        public string FileName { get; set; }
        public string LookupName { get; set; }
 
        /// <summary>
        /// DataDestination defaults to ToNixParsedTbl, the zero value, when left unset.
        /// </summary>
        public enum OutputType
        {
            ToNixParsedTbl,
            ToSdProdVarTbl,
            ToFile
        }
    }


}
