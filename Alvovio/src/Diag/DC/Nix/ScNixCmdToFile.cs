/*
 * Runs one shell command and saves its output lines to a file in the private temp folder. It then
 * hands that file to a binary-file collector, which bundles it with the given views and deletes it
 * afterwards. Any exception during the run is reported to the database instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Os.Linux;
using Alvovio.Help;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.DC.Nix
{
  public class ScNixCmdToFile : ScNixCmd
  {

    public ScNixCmdToFile() : base()
    {
    	Views = new List<ViewTextFile>();
    }

    /// <summary>
    /// The outputFile, in Private.Temp
    /// </summary>
    public string FileName {get;set;}

    public List<ViewTextFile> Views   {get;set;}

    public override void Run ( Alvovio.Diag.Framework.Db db )
    {
    	try {
    	  NixExe nExe = new NixExe ( CmdLine, CmdArgs ){IsErrorOk = IsErrorOk};

	      string outTemp = BrileRoProperties.Current.PrivateTempDir.Path + '/' + FileName;

		    string[] cmdLines = NixCmd.StringsOut( nExe, StringSplitOptions.RemoveEmptyEntries );

		    // A null result means no output could be read; the execution record is still written,
		    // marked failed, and no file is made.
		    if ( cmdLines == null ) {
	    	  nExe.Status  = NixExeTbl.Status.Failed;
	        nExe.Write( db );
	        return;
	      };

        nExe.Write( db );

		    // The file is overwritten if it exists, and the empty lines were already dropped by
		    // RemoveEmptyEntries.
		    using ( StreamWriter w = new StreamWriter ( outTemp, false ))
          foreach(string line in cmdLines) w.WriteLine ( line );

        var scr = new ScBinaryFile
        { Path = outTemp
        , ExpandBy = ExpandBy.None
        , SystemView = SystemView.Bundle
        , DeleteAfterCollecting = true
        , Views = Views
        };

      var bins = new ScBinaryFiles();
      bins.Items.Add(scr);
      bins.Name = Name;

      // The collection takes this step's Name, so the bundled file is filed under the command's
      // own name.
      bins.DirectCmd ( new ObjectName(this), Name, null );
    	} catch (Exception e )
    	  { e.ReportTo ( db ); }
    }
  }
}
