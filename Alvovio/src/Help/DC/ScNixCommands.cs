using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Markup;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;
using Alvovio.Diag.Os.Linux;
using Alvovio.Help.Globals;

namespace Alvovio.Help.DC
{
    //Represents a single nix command
    //<ScNixCommand2 Name="GetHosts" LookupName="nixhosts" CmdLine="cat" CmdArgs="/etc/hosts" DataDestination="ToSdProdVarTbl" />
    //<ScNixCommand2 Name="WirelessSettings"  CmdLine="iwconfig" DataDestination="ToFile" FileName="WirelessSettings"/>

    /// <summary>
    /// Runs a set of nix commands.
    /// Called directly and loads directly to tables.
    /// </summary>
    [ContentProperty("NixCommands")]
    public class ScNixCommands : Collector
    {
        /// <summary>
        /// Gets or sets the nix commands.
        /// </summary>
        /// <value>The nix commands.</value>
        public List<ScNixCommand2> NixCommands { get; set; }

        #region IScriptItem

        /// <summary>
        /// Gets a value indicating whether [add name to source].
        /// </summary>
        /// <value><c>true</c> if [add name to source]; otherwise, <c>false</c>.</value>
        protected override bool AddNameToSource { get{ return true; } }

        #endregion IScriptItem

        /// <summary>
        /// The path is read once when the instance is created, so every command in this collector
        /// writes into the same temp directory.
        /// </summary>
        private string lTempDir = BrileRoProperties.Current.PrivateTempDir.Path;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScNixCommands"/> class.
        /// </summary>
        public ScNixCommands()
        {
            // Starts empty so the XAML content property can add commands and Run can loop even
            // when none are configured.
            NixCommands = new List<ScNixCommand2>();
        }

	    /// <summary>
	    /// Runs this instance.
	    /// </summary>
	    /// <returns>The run status.</returns>
	    public override SdCmdTbl.Status Run()
        {
            //for each nix command collect based on the destination type
            foreach (ScNixCommand2 lNixCommand in NixCommands)
            {
                // Any destination other than these three is skipped without writing a row or
                // reporting anything.
                switch (lNixCommand.DataDestination)
                {
                    case ScNixCommand2.OutputType.ToSdProdVarTbl:
                        ToSdProdVarTbl(lNixCommand);
                        break;
                    case ScNixCommand2.OutputType.ToFile:
                        ToFile(lNixCommand);
                        break;
                    case ScNixCommand2.OutputType.ToNixParsedTbl:
                        ToNixParsedTbl(lNixCommand);
                        break;
                    default:
                        break;
                }


            }
            // Returns Done even when individual commands failed; failures are recorded per command
            // in the database instead.
            return SdCmdTbl.Status.Done;
        }

        #region IScript
        /// <summary>
        /// Collect the return into foot print.
        /// </summary>
        /// <param name="inCommand"></param>
        private void ToSdProdVarTbl(ScNixCommand2 inCommand)
        {

            // Created before the try so the catch block can still mark this command as failed and
            // write its row.
            NixExe lExe = new NixExe(inCommand.CmdLine, inCommand.CmdArgs);
            try
            {


                // Empty output lines are dropped, so the numbered suffixes count only the
                // non-empty lines.
                string[] lOutputStrings = NixCmd.StringsOut(lExe, StringSplitOptions.RemoveEmptyEntries);
                if (lOutputStrings != null)
                {
                    //Write a row for the nix command that was run
                    lExe.Write(Db);

                    // Each line becomes Name.0, Name.1 and so on under the same lookup name; for
                    // example three lines from "GetHosts" give GetHosts.0 to GetHosts.2.
                    int lCount = 0;
                    foreach (string lString in lOutputStrings)
                    {
                        //Children sdprodvars will be evaluated in the name enumeration
                        new SdProdVar(inCommand.Name + "." + lCount.ToString(), inCommand.LookupName, SdProdVarTbl.ValueType.String, lString.Trim(new char[] { '\n' }).Trim()).Write(Db);
                        lCount++;
                    }

                }
                else
                {
                    // A null result is recorded as a distinct status rather than as an error.
                    lExe.Status = NixExeTbl.Status.Nostrings;
                    lExe.Write(Db);
                }
            }
            catch (Exception Ex)
            {
                Ex.ReportToDb(Db, "ToSdProdVarTbl()");
                // The row written here carries the error status; a row already written before the
                // failure is written again with it.
                lExe.Status = NixExeTbl.Status.Error;
                lExe.Write(Db);
            }



        }
        /// <summary>
        /// Write the return into a temp file and collect that file.
        /// </summary>
        /// <param name="inCommand"></param>
        private void ToFile(ScNixCommand2 inCommand)
        {

            NixExe lExe = new NixExe(inCommand.CmdLine, inCommand.CmdArgs);
            try
            {
                // The file name comes straight from configuration and is joined with a forward
                // slash.
                string lPath = lTempDir + "/" + inCommand.FileName;

                string[] lOutputStrings = NixCmd.StringsOut(lExe, StringSplitOptions.RemoveEmptyEntries);
                if (lOutputStrings != null)
                {
                    //Write a row for the nix command that was run
                    lExe.Write(Db);

                    //create a file in the temporary directory to record the command return
                    using (StreamWriter lSw = new StreamWriter(lPath, false))
                    {
                        foreach (string lString in lOutputStrings)
                        {
                            lSw.WriteLine(lString);
                        }

                    }

                    // The temp file is deleted after collection, so nothing else should expect it
                    // to stay on disk.
                    ScBinaryFile lFile = new ScBinaryFile();
                    lFile.Path = lPath;
                    lFile.ExpandBy = ExpandBy.None;
                    lFile.SystemView = SystemView.CustomNx;
                    lFile.DeleteAfterCollecting = true;

                    ScBinaryFiles lFiles = new ScBinaryFiles();
                    lFiles.Items.Add(lFile);
                    lFiles.Name = inCommand.Name;

                    lFiles.DirectCmd(new ObjectName(this), inCommand.Name, null);
                    // The return makes sure the status-only writes below run only when there was
                    // no output.
                    return;

                }
                else
                {
                    lExe.Status = NixExeTbl.Status.Nostrings;
                    lExe.Write(Db);
                }
            }
            catch (Exception Ex)
            {
                Ex.ReportToDb(Db, "ToFile()");

                lExe.Status = NixExeTbl.Status.Error;
                lExe.Write(Db);
            }
        }

        /// <summary>
        /// Not called anywhere in this class; failures are only reported, not rethrown.
        /// </summary>
        void CollectFile(string sLogName)
        {
            try
            {

                ScTextFile lTextFile = new ScTextFile();
                // Set to AllOK so a missing or unreadable file does not stop the collection.
                lTextFile.AutoError = ScriptItem.ErrorHandling.AllOK;
                lTextFile.ExpandBy = ExpandBy.None;

                lTextFile.Path = sLogName;
                lTextFile.Name = sLogName;
                lTextFile.SystemView = SystemView.EmptyView;
                ScTextFiles lTextFiles = new ScTextFiles();
                lTextFiles.Items.Add(lTextFile);
                lTextFiles.DirectCmd(new ObjectName(this), sLogName, this);

            }
            catch (Exception ex)
            {
                ex.ReportTo(ReportException.To.DcLogUi, Db);
            }
        }
        /// <summary>
        /// Sends every line of command output in a record with a UID that is unique to the command run.
        /// </summary>
        /// <param name="inCommand"></param>
        private void ToNixParsedTbl(ScNixCommand2 inCommand)
        {

            NixExe lExe = new NixExe(inCommand.CmdLine, inCommand.CmdArgs);
            try
            {
                // One ID per run groups all lines of this command, so repeated runs of the same
                // command stay separable.
                string lCmdUID = SdGuid.Guid();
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
                        lRow.DataLine = lString.Trim(new char[] { '\n' }).Trim();
                        lRow.CmdName = inCommand.Name;
                        // Row numbers start at zero and keep the output order of the non-empty
                        // lines.
                        lRow.RowNumber = lCount;
                        lRow.Write(Db);
                        lCount++;
                    }

                }
                else
                {
                    lExe.Status = NixExeTbl.Status.Nostrings;
                    lExe.Write(Db);
                }
            }
            catch (Exception Ex)
            {
                Ex.ReportToDb(Db, "ToNixParsedTbl()");

                lExe.Status = NixExeTbl.Status.Error;
                lExe.Write(Db);
            }
        }
        #endregion IScript

    }///ScNixCommands



    /// <summary>
    /// The collector gathers basic filesystem information that is required to update the OS view correctly.
    /// </summary>
    public class ScNixFilesystem : Collector
    {
        
        /// <summary>
        /// Kept as a field, so calling Run twice on the same instance writes the earlier
        /// filesystems again.
        /// </summary>
        private List<NixFilesystem> _Filesystems = new List<NixFilesystem>();
        /// <summary>
        /// Runs this instance.
        /// </summary>
        /// <returns>The run status.</returns>
        public override SdCmdTbl.Status Run()
        {
            SdConsole.WriteLine("Collecting filesystem information...");
            NixExe lExe = new NixExe("mount");

            // Returns MissingData rather than Done when mount gives no output, and no view is
            // written.
            string[] lMntOut = NixCmd.StringsOut(lExe, StringSplitOptions.RemoveEmptyEntries);
            if (lMntOut == null)
            {
                lExe.Status = NixExeTbl.Status.Nostrings;
                lExe.Write(Db);
                return SdCmdTbl.Status.MissingData;
            }
            lExe.Write(Db);
            foreach (string lLine in lMntOut)
            {
                // A single-space split means a mount point or device with spaces yields more than
                // six tokens and the line is skipped.
                string[] lSplit = lLine.Split(' ');
                NixFilesystem lNixFS = new NixFilesystem();

                //a filesystem declaration should have six tokens:
                //device on mountpoint type fstype (options)
                if ((lSplit.GetLength(0) == 6) && lSplit[1] == "on" && lSplit[3] == "type")
                {


                    lNixFS.Device = lSplit[0];
                    lNixFS.MountPoint = lSplit[2];
                    lNixFS.FilesystemType = lSplit[4];
                    lNixFS.Options = lSplit[5];

                    _Filesystems.Add(lNixFS);
                }

            }

            

            // The rows and the view are written in one transaction so the view never points at a
            // partly filled table.
            Sql.TransactionBegin(Db);
            foreach (NixFilesystem lNixFS in _Filesystems)
            {
                lNixFS.Write(Db);
            }
            WriteView();
            Sql.TransactionEnd(Db);
            return SdCmdTbl.Status.Done;
        }

        /// <summary>
        /// writes out a gridview which tells CF how to view the data in the nixfilesystem table
        /// </summary>
        void WriteView()
        {
            ObjectName lTreeViewName = new ObjectName();
            Sql lSql = new Sql(Db, NixFilesystemTbl.ToString());
            lSql.AddFields(NixFilesystemTbl.Device_LTH, NixFilesystemTbl.MountPoint_LTH, NixFilesystemTbl.FilesystemType_LTH, NixFilesystemTbl.Options_LTH);
            lSql.AddOrderBy(NixFilesystemTbl.Device_LTH, SqlInst.OrderBy.Ascending);
            // The empty object name and this path place the grid under the OS filesystem node.
            ScGridView lGridView = new ScGridView(lSql, lTreeViewName, "Os_LT\\Filesystem_LT");
            lGridView.Write(Db);
        }
    }
}
