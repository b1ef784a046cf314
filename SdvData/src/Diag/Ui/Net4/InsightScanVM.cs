using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>A file shown in the Insight window: its name, folder and whether it is flagged.</summary>
    public abstract class SmrItem
    {
        public string FileName { get; protected set; }
        public string Path { get; protected set; }
        public bool IsInfected { get; protected set; }
    }

    /// <summary>An Insight window item for a file of the report's SmrLpFile rows.</summary>
    public class LpSmrItem : SmrItem
    {
        public LpSmrItem(SmrLpFile file, bool isInfected)
        {
            FileName = file.FileName;
            Path = file.Path;
            IsInfected = isInfected;
        }
    }

    /// <summary>The Insight window: one read-only row per item.</summary>
    public class InsightScanVM : WindowViewModel<Window>
    {
        public InsightScanVM(List<SmrItem> items)
        {
            View.Title = LtString.GetText("Insight_LT");
            View.Width = 640;
            View.Height = 360;
            View.Content = new DataGrid { ItemsSource = items, IsReadOnly = true, AutoGenerateColumns = true };
        }
    }
}
