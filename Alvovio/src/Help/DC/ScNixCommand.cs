using System;
using System.Collections.Generic;
using System.Windows.Markup;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Diag.Os.Linux;

namespace Alvovio.Help.DC
{
    /// <summary>
    /// Represents a single nix command
    /// </summary>
    public class ScNixCommand : ScriptItem
    {
        /// <summary>
        /// The path of the application or tool to be executed.
        /// </summary>
        /// <value>The cmd line.</value>
        public string CmdLine { get; set; }

        /// <summary>
        /// The arguments passed to the command line tool.
        /// </summary>
        /// <value>The cmd args.</value>
        public string CmdArgs { get; set; }

        /// <summary>
        /// When true, the output of the command is written to sdprodvar rows instead of parsed rows.
        /// </summary>
        /// <value><c>true</c> if [to sd prod var]; otherwise, <c>false</c>.</value>
        public bool ToSdProdVar { get; set; }

        /// <summary>
        /// if ToSdProdVar is true, this is returning the output of the command into a sdprodvar lookup name.
        /// </summary>
        /// <value>The name of the lookup.</value>
        public string LookupName { get; set; }
    }

    /// <summary>
    /// Represents a set of commands and how their output is written to the tables.
    /// 
    /// Example usage:
    /// 
    /// <ScNixParse Name="OsReleaseType">
    /// <ScNixCommand Name="OsReleaseVersion" LookupName="NixReleaseVersion" CmdLine="uname" CmdArgs="-r" ToSdProdVar="True" />
    /// </ScNixParse>
    /// </summary>
    [ContentProperty("NixCommands")]
    public class ScNixParse : Collector
    {
        /// <summary>
        /// Filled from XAML through the content property.
        /// </summary>
        public List<ScNixCommand> NixCommands { get; set; }


        #region IScriptItem
        protected override bool AddNameToSource
        {
            get { return true; }
        }
        #endregion IScriptItem


        /// <summary>
        /// Starts empty so Run works when no commands are configured.
        /// </summary>
        public ScNixParse()
        {
            NixCommands = new List<ScNixCommand>();
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <returns>The run status.</returns>
        public override SdCmdTbl.Status Run()
        {
            // ToSdProdVar picks the destination per command; false sends output to the parsed-line
            // table.
            foreach (ScNixCommand lNixCommand in NixCommands)
            {
                if (lNixCommand.ToSdProdVar)
                {
                    ToFsRegMap(lNixCommand);
                }
                else
                {
                    RunAndParse(lNixCommand);
                }
            }
            // Done is returned even when commands failed or their path was missing; those are
            // reported separately.
            return SdCmdTbl.Status.Done;
        }

        #region IScript
        private void RunAndParse(ScNixCommand inCommand)
        {
            // Only the command's parent directory is checked, not the executable itself.
            if (NixPathExists(inCommand.CmdLine))
            {
                try
                {
                    // One ID per run ties together all parsed lines of this command.
                    string lCmdUID = SdGuid.Guid();
                    NixExe lExe = new NixExe(inCommand.CmdLine, inCommand.CmdArgs);
                    string[] lOutputStrings = NixCmd.StringsOut(lExe, StringSplitOptions.RemoveEmptyEntries);
                    if (lOutputStrings != null)
                    {
                        //Write a row for the nix command that was run
                        lExe.Write(Db);

                        int lCount = 0;
                        foreach (string lString in lOutputStrings)
                        {

                            NixParsed lRow = new NixParsed();

                            lRow.CmdUID = lCmdUID;
                            lRow.Cmd = inCommand.CmdLine;
                            lRow.Args = inCommand.CmdArgs;
                            // Trailing newlines and surrounding whitespace are removed before
                            // storing the line.
                            lRow.DataLine = lString.Trim(new char[] { '\n' }).Trim();
                            lRow.CmdName = inCommand.Name;
                            lRow.RowNumber = lCount;
                            lRow.Write(Db);
                            lCount++;
                        }
                    }
                    else
                    {
                        lExe.Status = NixExeTbl.Status.Nostrings;
                        lExe.Write(Db);
                        return;
                    }

                }
                catch (Exception Ex)
                {
                    // Unlike ScNixCommands, no error status row is written for the command here.
                    Ex.ReportToDb(Db, "RunAndParse()");
                }
            }
            else new Exception().ReportTo(ReportException.To.DcLogUi, Db, "NixPath does not exist : " + inCommand.CmdLine);

        }
        /// <summary>
        /// Writes each output line as a numbered lookup variable, for example Name.0 and Name.1
        /// under LookupName.
        /// </summary>
        private void ToFsRegMap(ScNixCommand inCommand)
        {
            if (NixPathExists(inCommand.CmdLine))
            {
                try
                {
                    NixExe lExe = new NixExe(inCommand.CmdLine, inCommand.CmdArgs);
                    string[] lOutputStrings = NixCmd.StringsOut(lExe, StringSplitOptions.RemoveEmptyEntries);
                    if (lOutputStrings != null)
                    {
                        //Write a row for the nix command that was run
                        lExe.Write(Db);

                        int lCount = 0;
                        foreach (string lString in lOutputStrings)
                        {
                            //Children sdprodvars will be evaluated in the name enumeration
                            new SdProdVar(inCommand.Name + "." + lCount.ToString(), inCommand.LookupName, SdProdVarTbl.ValueType.String, lString.Trim(new char[] { '\n' }).Trim()).Write(Db);
                            lCount++;
                        }
                        return;
                    }
                    else
                    {
                        lExe.Status = NixExeTbl.Status.Nostrings;
                        lExe.Write(Db);
                        return;
                    }

                }
                catch (Exception Ex)
                {
                    Ex.ReportToDb(Db, "ToFsRegMap()");

                }

            }
            else new Exception().ReportTo(ReportException.To.DcLogUi, Db, "NixPath does not exist : " + inCommand.CmdLine);
        }

        /// <summary>
        /// A name with a slash counts as present when the directory before the last slash exists;
        /// "/usr/bin/lsof" checks "/usr/bin". A name without a slash is assumed to be found on the
        /// search path. A null name throws.
        /// </summary>
        private bool NixPathExists(string PathVar)
        {
            bool lReturn = false;
            //path contains a slash, take directory before last slash and check it exists
            if (PathVar.Contains("/"))
            {
                //directory exists?
                if (System.IO.Directory.Exists(PathVar.Remove(PathVar.LastIndexOf('/'))))
                {
                    lReturn = true;
                }
            }
            //if no slash included, the path is a call to global function so exists = true
            else
            {
                lReturn = true;
            }
            return lReturn;
        }

        #endregion IScript

    }//ScNixCommands
}
