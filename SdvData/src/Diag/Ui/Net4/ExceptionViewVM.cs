/*
 * View model that shows the message, source, type and stack trace of an exception object stored
 * with a tab's view row. OnViewCreated loads the row once, keeps the deserialized object and
 * raises change notifications for all four properties. Each getter reads from that object, or
 * returns an empty string when none is held.
 */
using System;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net4
{
    public class ExceptionViewVM : SdvTabViewModel<ExceptionView>
    {
        /// <summary>
        /// Null until OnViewCreated finds an ExceptionSerialize; it stays null for any other stored
        /// object.
        /// </summary>
        private ExceptionSerialize _ExceptionSerialize;
        public string Message
        {
            get
            {
                if (_ExceptionSerialize != null)
                    return _ExceptionSerialize.Message;
                return string.Empty;
            }
        }
        public string Source
        {
            get
            {
                if (_ExceptionSerialize != null)
                    return _ExceptionSerialize.Source;
                return string.Empty;
            }
        }
        public string Stacktrace
        {
            get
            {
                if (_ExceptionSerialize != null)
                    return _ExceptionSerialize.Stacktrace;
                return string.Empty;
            }
        }
        public string Type
        {
            get
            {
                if (_ExceptionSerialize != null)
                    return _ExceptionSerialize.Type;
                return string.Empty;
            }
        }

        public ExceptionViewVM(ExceptionView view, SdvTabView tabview = null) : base(view, tabview)
        {}

        protected override void OnViewCreated()
        {
            try
            {
                // An exception from opening the database or from the lookup is caught and ignored,
                // leaving the properties as they were.
                using (var db = App.Current.Sdb.OpenDb())
                {
                    var viewRow = SdView.Lookup(db, TabView.ViewTreeItem.ViewRowId);
                    // A non-matching type gives null here. The notifications below still fire, so
                    // bound fields show empty strings.
                    _ExceptionSerialize = viewRow.GetObject(App.Current.ExecutionDir) as ExceptionSerialize;

                    OnPropertyChanged("Message");
                    OnPropertyChanged("Source");
                    OnPropertyChanged("Type");
                    OnPropertyChanged("Stacktrace");
                }
            }
            catch
            { }
        }
    }
}
