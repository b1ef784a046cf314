/*
 * Base for one shell-command step, which holds a command, its arguments and whether errors are
 * allowed; subclasses run it against a report database.
 */
namespace Alvovio.Diag.DC.Nix
{

  public abstract class ScNixCmd : Alvovio.Diag.Framework.ScriptItem
  {
    public abstract void Run ( Alvovio.Diag.Framework.Db db );
    public string   CmdLine {get;set;}
    public string   CmdArgs {get;set;}
    public bool     IsErrorOk {get;set;}
  }
}
