/*
 * Code-behind for a file list control: it creates its view model, initializes that with the model,
 * then initializes the inner Files control with the same tab and model.
 */
using System.Windows.Controls;

using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Interaction logic for FileList.xaml
    /// </summary>
    public partial class FileList : IStvUserControl
    {
        internal FileListViewModel ViewModel { get { return DataContext as FileListViewModel; } }

        public FileList(SdvTabView view, FileRegListModel model)
        {
            InitializeComponent();
            DataContext = new FileListViewModel(this, view);
            // ViewModel reads DataContext, so it is usable only after the assignment above.
            ViewModel.Initialize(model);
            Files.Initialize(view, model);
        }

        public ViewSpecificMenuItems ViewSpecificMenuItems
        {
            get { return Files.ViewSpecificMenuItems; }
        }
    }
}
