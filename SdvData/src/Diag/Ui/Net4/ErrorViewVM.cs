/*
 * View model that shows the message of an error object stored with a tab's view row. When the view
 * is created, it looks up the row, deserializes its object and, only if that is an ErrorSerialize,
 * sets Message and notifies bindings.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    public class ErrorViewVM : SdvTabViewModel<ErrorView>
    {
        public string Message { get; private set; }

        public ErrorViewVM(ErrorView view, SdvTabView tabview = null) : base(view, tabview)
        {}
        protected override void OnViewCreated()
        {
            try
            {
                using (var db = App.Current.Sdb.OpenDb())
                {
                    var viewRow = SdView.Lookup(db, TabView.ViewTreeItem.ViewRowId);

                    var errorSerialize = viewRow.GetObject(App.Current.ExecutionDir) as ErrorSerialize;
                    // Any other object leaves Message null with no notification; a thrown
                    // exception is swallowed below.
                    if (errorSerialize == null)
                        return;
                    
                    Message = errorSerialize.Message;
                    OnPropertyChanged("Message");
                }
            }
            catch (Exception)
            {
                SdException.DoNothing();
            }
        }
    }
}
