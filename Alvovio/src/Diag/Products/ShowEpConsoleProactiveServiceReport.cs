using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// The Export to Console plugin: sends the ProActive service attached to the console a note of
    /// the report just opened. Like every Ping it goes to the debug log, as no service is named.
    /// </summary>
    public class ShowEpConsoleProactiveServiceReport : Ping
    {
        public ShowEpConsoleProactiveServiceReport()
        {
            Module = "EpConsoleProactiveServiceReport";
        }

        public void Run()
        {
            var sdb = App.Current.Sdb;
            if (sdb == null || sdb.FileNameInTemp == null) return;
            using (Db db = sdb.OpenDb())
            {
                var views = new Sql<SdViewTbl>(db);
                views.AddFieldKeyword(SdViewTbl.RowId, SqlInst.Keyword.COUNT);
                ParameterList.Add(new Parameter("Report", Path.GetFileName(sdb.FileNameOriginal)));
                ParameterList.Add(new Parameter("Views", views.ExecuteScalar<long>()));
            }
            Send();
        }
    }
}
