/*
 * Adds a fixed OS summary document to the report, loaded from a XAML resource embedded in the
 * executing assembly; nothing is collected beforehand.
 */
using System.Text;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using System.Reflection;

namespace Alvovio.Diag.Os.Linux
{
  public class ScNixOsSummary : Alvovio.Help.DC.MultiThreadCollector
  {
    public override void OnPreCollect()
    {
    }

    public override SdCmdTbl.Status Run()
    {
      new FlowDoc("OsSummary", SdResource.GetString(Assembly.GetExecutingAssembly(), "Alvovio.Help.DC.Scripts.INFO_LinuxOs.xaml"), new ObjectName(), "Os").Write ( Db );
      return SdCmdTbl.Status.OK;
    }
  }
}
