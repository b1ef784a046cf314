/*
 * IsNullConverter turns a bound value into true when it is null. SdDataGridVm is the grid's view
 * model. Setting Data builds the default collection view over its items and applies its sort
 * descriptions. Its headers then drive column generation: a column with no matching header is
 * cancelled, and others get a visibility and a translated or raw header. On a language change,
 * header names are translated again.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net4
{
    public class IsNullConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return (value == null);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing makes a two-way binding leave the source value unchanged.
            return Binding.DoNothing;
        }

        #endregion
    }

    [Localize]
    public class SdDataGridVm : Net3.UserControlViewModel<SdDataGrid>
    {
        #region Private Fields

        private EncryptedData _encryptedData;

        #endregion

        #region Public Service Properties

        public EncryptedData EncryptedData
        {
            get => _encryptedData;
            set
            {
                _encryptedData = value;
                OnPropertyChanged("EncryptedData");
            }
        }

        public IDataGridData Data
        {
            get => _data;
            set
            {
                _data = value;

                // Setting null keeps the previous ItemsSource and sort; Headers then reads as
                // null.
                if (_data == null)
                    return;

                // GetDefaultView returns the default view shared per collection in WPF, so the
                // sort set below also affects other bindings to the same items.
                ItemsSource = CollectionViewSource.GetDefaultView(_data.Items);
                this.OnPropertyChanged("ItemsSource");
                // Clearing first keeps descriptions already on a shared view from stacking with
                // the new ones.
                ItemsSource.SortDescriptions.Clear();
                ItemsSource.SortDescriptions.AddRange(_data.SortDescriptions);
            }
        }
        private List<SdDataGridHeader> Headers => _data?.Headers;

        public ICollectionView ItemsSource
        {
            get; private set;
        }

        public Visibility IsFiltered => Visibility.Collapsed;
        #endregion

        private IDataGridData _data;
        #region CTOR
        public SdDataGridVm(SdDataGrid grid)
            : base(grid)
        { }
        #endregion

        protected override void OnIsoChanged()
        {
            // Before Data is set there are no headers to retranslate.
            if (Headers == null)
                return;
            using (var dbLang = App.Current.Sdb.OpenDbLang())
            {
                foreach (var v in Headers)
                    v.DisplayName.SetTranslation(App.Current.Iso, dbLang);
            }
        }

        public void OnGeneratingColumn(DataGridAutoGeneratingColumnEventArgs args)
        {
            // Matching is by exact property name; a property with no header gets no column at all.
            var header = Headers.Find(p => p.Name == args.PropertyName);
            if (header == null)
            {
                args.Cancel = true;
                return;
            }

            args.Column.Visibility = header.IsVisible ? Visibility.Visible : Visibility.Collapsed;

            // With no display name or an empty id, the raw property name is used as the header.
            // Otherwise the text is translated for the current language.
            if (header.DisplayName == null || header.DisplayName.Id.IsNullOrEmpty())
            {
                args.Column.Header = header.Name;
            }
            else
            {
                using (var dbLang = App.Current.Sdb.OpenDbLang())
                {
                    // The translation is stored into DisplayName first, and its Text is read only
                    // after that.
                    header.DisplayName.SetTranslation(App.Current.Iso, dbLang);
                    args.Column.Header = header.DisplayName.Text;
                }
            }
        }
    }
}
