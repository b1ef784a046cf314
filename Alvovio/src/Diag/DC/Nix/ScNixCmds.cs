/*
 * Runs every listed shell-command step in order on the shared database and reports OK whatever
 * each step does.
 */
namespace Alvovio.Diag.DC.Nix
{

  public class ScNixCmds : Alvovio.Diag.Framework.Collector<ScNixCmd>
  {
    protected override bool AddNameToSource {
      get { return true; }
    }

    public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
    {
    	foreach(ScNixCmd cmd in Items)
    	  cmd.Run(Db);

    	return Tables.SdCmdTbl.Status.OK;
    }
  }

}
