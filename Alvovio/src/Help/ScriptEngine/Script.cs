using System.Windows.Markup;
using System.Xaml;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

[assembly: XmlnsDefinition(Alvovio.Help.ScriptEngine.Script.XmlNamespace, "Alvovio.Help.ScriptEngine")]
[assembly: XmlnsDefinition(Alvovio.Help.ScriptEngine.Script.XmlNamespace, "Alvovio.Help.DC")]
[assembly: XmlnsDefinition(Alvovio.Help.ScriptEngine.Script.XmlNamespace, "Alvovio.Diag.DC.Nix")]
[assembly: XmlnsDefinition(Alvovio.Help.ScriptEngine.Script.XmlNamespace, "Alvovio.Diag.Framework")]
[assembly: XmlnsDefinition(Alvovio.Help.ScriptEngine.Script.XmlNamespace, "Alvovio.Diag.Tables")]

namespace Alvovio.Help.ScriptEngine
{
    /// <summary>
    /// A collection script (XAML): the collectors it holds run one after another on the report.
    /// </summary>
    public class Script : Collector<Collector>
    {
        /// <summary>The XML namespace of the script's elements.</summary>
        public const string XmlNamespace = "urn:Alvovio.Script";

        public static Script Load(string path)
        {
            return (Script)XamlServices.Load(path);
        }

        public override SdCmdTbl.Status Run()
        {
            foreach (Collector collector in Items)
            {
                collector.Parent = this;
                collector.RunRecorded(Db);
            }
            return SdCmdTbl.Status.Done;
        }
    }
}
