/*
 * Tab view model whose Data and EncryptedData pass straight through to the view model of the
 * view's SdDataGrid; nothing is stored here, so reads reflect that inner model.
 */
namespace Alvovio.Diag.Ui.Net4
{
    public class SdDataGridViewVm : SdvTabViewModel<SdDataGridView>
    {
        public IDataGridData Data 
        {
            get { return this.View.SdDataGrid.ViewModel.Data; }
            set { this.View.SdDataGrid.ViewModel.Data = value; }
        }

        public EncryptedData EncryptedData
        {
            get { return this.View.SdDataGrid.ViewModel.EncryptedData; }
            set { this.View.SdDataGrid.ViewModel.EncryptedData = value; }
        }

        public SdDataGridViewVm(SdDataGridView view, SdvTabView tabview) : base(view, tabview) { }
    }
}
