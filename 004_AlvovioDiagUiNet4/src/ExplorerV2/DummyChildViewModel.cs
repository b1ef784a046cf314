using Alvovio.Diag.Framework;
using System.Windows.Media;
using Alvovio.Diag.Tables;
using System.Windows;
using System.Timers;
using Alvovio.Msg;
using Alvovio.Diag.Framework.WmiQuery;
using System.Windows.Threading;
using Alvovio.CSE.SQLiteAdapter;
using static Alvovio.Diag.Tables.Sep.SqlITTbl;
using static Alvovio.Diag.Tables.Sep.MD5DirTbl;
using static Alvovio.Diag.Tables.Sep.ClientServerTestTbl;
using static Alvovio.Diag.Tables.Sep.LicenseTSTbl;
using static Alvovio.Diag.Tables.Sep.IpsDeploymentTbl;
using static Alvovio.Diag.Tables.Sep.IpsContentVersionTbl;
using static Alvovio.Diag.Tables.Sep.IpsHealthReportTbl;
using static Alvovio.Diag.Tables.Sep.DefHistoryTbl;
using static Alvovio.Diag.Tables.Sep.PolicySerialNoTbl;
using static Alvovio.Diag.Tables.Sep.IpsVersionHistoryTbl;
using Alvovio.Diag.Framework.WmiQuery.GenClasses;
using Alvovio.Diag.Ui.Net4;
using Microsoft.Win32;
using Win32;
using Alvovio.Help;
using System.Runtime.InteropServices.ComTypes;

namespace Alvovio.Diag.Ui.Net4.ExplorerV2
{
    /// <summary>
    /// Placeholder child that stands for children not yet loaded; it has no name, icon or
    /// behaviour.
    /// </summary>
    public class DummyChildViewModel : TreeItemViewModel
    {
        public DummyChildViewModel(TreeItemViewModel parent) : base(parent, false, false) { }

        protected override void LoadChildren()
        {

        }

        protected override void OnIsSelected()
        {

        }

        public override string Name
        {
            get
            {
                return string.Empty;
            }
        }

        public override System.Windows.Media.ImageSource ImageSource
        {
            get
            {
                return null;
            }
        }
    }
}
