/*
 * Describes one column of a WPF grid and builds the DataGridColumn that displays it. A column
 * holds its header text as an LtString, the position of its data in each row's Values array,
 * optional icon and permission positions, visibility, display order and a filter list.
 * ConvertValue turns raw source values into what rows store. CreateDataGridColumn builds cell
 * templates bound to Values[DataIndex] and a shared header template bound to the column itself,
 * whose button opens a filter menu; filter changes make the owning GridControlVM reapply
 * filtering. GridVM must be set before templates are built or filters used. A brush-darkening
 * converter follows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net4
{
    [Localize]
    public class GridControlColumn : NotifyPropertyChanged, IComparable<GridControlColumn>
    {
        #region Internal

        /// <summary>
        /// The owning grid view model; cell templates, visible values, the filter menu and filter
        /// changes all reach the grid through it.
        /// </summary>
        internal GridControlVM GridVM { get; set; }

        static GridControlColumn()
        {
            // Queues the shared header template to be built on the UI thread without waiting for
            // it; until the queued call runs, _HeaderTemplate is null.
            UiProperties.Current.InvokeUiThread(new Action(CreateHeaderTemplate), async:true);
        }

        internal static void Init()
        {
            // Builds the template at once if the queued build has not run yet, so a later
            // CreateDataGridColumn does not assign a null header template.
            if (_HeaderTemplate == null)
            {
                CreateHeaderTemplate();
            }
        }

        #endregion


        #region IComparable

        public int CompareTo(GridControlColumn that)
        {
            // Columns order by their display position, which the grid writes back into
            // DisplayIndex.
            return DisplayIndex.CompareTo(that.DisplayIndex);
        }

        #endregion


        #region ColumnName, LocalColumnName, Self

        [LocalizeFromCollected]
        public LtString ColumnName
        {
            get { return _ColumnName; }
            set
            {
                // A non-empty name clears the local name, so LTID and ColumnDisplayName then use
                // this one; a null or empty value keeps the local name as their fallback.
                _ColumnName = value;
                if (!LtString.IsNullOrEmpty(value))
                {
                    _LocalColumnName = null;
                }
                OnPropertyChanged("ColumnName");
                OnPropertyChanged("LocalColumnName");
                OnPropertyChanged("IsDataTranslatable");
            }
        }

        [Localize]
        public LtString LocalColumnName
        {
            get { return _LocalColumnName; }
            set
            {
                // This mirrors ColumnName: the getters below prefer _ColumnName, so a non-empty
                // local name clears it and would otherwise stay hidden.
                if (!LtString.IsNullOrEmpty(value))
                {
                    _ColumnName = null;
                }
                _LocalColumnName = value;
                OnPropertyChanged("ColumnName");
                OnPropertyChanged("LocalColumnName");
                OnPropertyChanged("IsDataTranslatable");
            }
        }

        private LtString _ColumnName;
        private LtString _LocalColumnName;

        public string LTID
        {
            get
            {
                // ColumnName wins when both names are set; the result is null when neither is set.
                var ltstr = _ColumnName ?? _LocalColumnName;
                return ltstr == null ? null : ltstr.Id;
            }
        }

        [DependsOn("ColumnName", "LocalColumnName")]
        public string ColumnDisplayName
        {
            get
            {
                var ltstr = _ColumnName ?? _LocalColumnName;
                return ltstr == null ? null : ltstr.Text;
            }
        }

        /// <summary>
        /// CreateDataGridColumn binds the header content to this object, so the header template's
        /// bindings to ColumnDisplayName, IsFiltered and OpenFiltersCmd resolve against the column.
        /// </summary>
        [DependsOn("ColumnName", "LocalColumnName")]
        public GridControlColumn Self { get { return this; } }

        #endregion


        #region ToString

        /// <summary>
        /// This makes it possible to use a column object as a LtString.
        /// </summary>
        public override string ToString()
        {
            // Gives the same text as ColumnDisplayName, so a column can be passed wherever its
            // text is expected.
            return ColumnDisplayName;
        }

        #endregion


        #region IsVisible, DefaultVisible

        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// The value is only stored; unlike IsVisible, it raises no change notification.
        /// </summary>
        public bool DefaultVisible
        {
            get
            {
                return _DefaultVisible;
            }
            set
            {
                _DefaultVisible = value;
            }
        }

        private bool _IsVisible = true;
        private bool _DefaultVisible = true;

        #endregion


        #region DataType, DataIndex, IconDataIndex, PermissionsDataIndex, DisplayIndex

        public Type DataType { get; set; }
        /// <summary>
        /// Position of this column's value in each GridControlRow.Values; the cell templates bind
        /// to Values[DataIndex].
        /// </summary>
        public int DataIndex { get; set; }
        public List<Image> Icons { get; set; }
        /// <summary>
        /// When set, each cell also shows an icon from Icons, picked by the integer stored at this
        /// row position.
        /// </summary>
        public int? IconDataIndex { get; set; }
        /// <summary>
        /// Row position of text shown as the icon's tooltip; it is used only when IconDataIndex is
        /// also set.
        /// </summary>
        public int? PermissionsDataIndex { get; set; }
        /// <summary>
        /// Filled from the grid column's DisplayIndex through a one-way-to-source binding.
        /// </summary>
        public int DisplayIndex { get; set; }

        #endregion


        #region IsDataTranslatable, GetCellValue

        public bool IsDataTranslatable
        {
            get
            {
                // Boolean columns always translate, because ConvertValue turns each bool into a
                // text key.
                if (DataType == typeof(bool))
                {
                    return true;
                }
                var ltstr = (_ColumnName ?? _LocalColumnName);
                // Otherwise the column's own text id decides: an id ending in _LTHD marks the data
                // as translatable, and a missing id counts as not translatable.
                return ltstr != null && (ltstr.Id ?? "").EndsWith("_LTHD");
            }
        }

        /// <summary>
        /// Returns the stored object as it is after ConvertValue, so it may be a cell wrapper, an
        /// LtString or a raw value.
        /// </summary>
        public object GetCellValue(GridControlRow row) { return row[DataIndex]; }

        #endregion

        /// <summary>
        /// Values are read only when enumerated, from the grid's Items at that moment; items that
        /// are not GridControlRow are skipped.
        /// </summary>
        public IEnumerable<object> AllVisibleCellValues { get { return new Enumerable<Object>(() => GetAllVisibleCellValuesEnumerator()); } }

        private IEnumerator<Object> GetAllVisibleCellValuesEnumerator()
        {
            foreach (var item in GridVM.View.DataGrid.Items)
            {
                var row = item as GridControlRow;
                if (row != null)
                    yield return GetCellValue(row);
            }
        }


        #region GetCellText

        public string GetCellText(GridControlRow row)
        {
            object o = row[DataIndex];
            // A null cell gives null, not an empty string.
            return o != null ? o.ToString() : null;
        }

        #endregion


        #region ConvertValue, LtStrings, MapLtString

        internal object ConvertValue(object source, DbLang dblang)
        {
            // DBNull is treated like null, so empty cells hold null.
            if (source == null || source is DBNull)
            {
                return null;
            }
            if (source is Boolean)
            {
                // Booleans become text keys and continue down rather than returning here. In a
                // bool column IsDataTranslatable is true, so true ends up as the cached LtString
                // for IsProtectedTrue_LT; a column of another DataType whose id lacks _LTHD keeps
                // the plain key string.
                source = ((Boolean)source) ? "IsProtectedTrue_LT" : "IsProtectedFalse_LT";

            }
            if (source is DateTime)
            {
                // Dates are wrapped so the grid can show DisplayValue while sorting on Value (see
                // CreateDataGridColumn).
                return new GridControlDateTimeCell() { Value = (DateTime)source };
            }
            if (source is LtString)
            {
                // LtStrings are cached per id even in columns that are not translatable; a
                // translation is applied only when the column is translatable.
                return MapLtString(source as LtString, dblang);
            }
            if (IsDataTranslatable)
            {
                // Any other value in a translatable column is used as an id through its ToString
                // text.
                return MapLtString(source.ToString(), dblang);
            }
            return source;
        }

        [LocalizeFromCollected]
        public IEnumerable<LtString> LtStrings { get { return LtStringMap.Values; } }

        /// <summary>
        /// One LtString per distinct id in each column, so repeated values share an instance and
        /// are translated once; LtStrings exposes these instances.
        /// </summary>
        private Dictionary<string, LtString> LtStringMap = new Dictionary<string, LtString>();

        private LtString MapLtString(string ltid, DbLang dblang = null)
        {
            LtString ltstr;
            // Only the first time an id is seen does this create and translate an instance; later
            // calls with that id return the cached one unchanged, whatever dblang they pass.
            if (!LtStringMap.TryGetValue(ltid, out ltstr))
            {
                ltstr = new LtString(ltid);
                LtStringMap[ltid] = ltstr;
                if (dblang != null && IsDataTranslatable)
                {
                    ltstr.SetTranslation(App.Current.Iso, dblang, DbLang.Ignore.Unknown);
                }
            }
            return ltstr;
        }

        private LtString MapLtString(LtString ltid, DbLang dblang = null)
        {
            LtString ltstr;
            // For a known id the cached instance is returned and the passed LtString is not
            // stored, which keeps one instance per id.
            if (LtStringMap.TryGetValue(ltid.Id, out ltstr))
            {
                return ltstr;
            }
            if (dblang != null && IsDataTranslatable)
            {
                // Unlike the string overload, this one translates and stores the caller's own
                // instance.
                ltid.SetTranslation(App.Current.Iso, dblang, DbLang.Ignore.Unknown);
            }
            LtStringMap[ltid.Id] = ltid;
            return ltid;
        }

        #endregion


        #region CompareRows

        public int CompareRows(GridControlRow a, GridControlRow b)
        {
            // Values that are not IComparable are treated like null, so in ascending order they
            // sort together with empty cells at the start.
            IComparable A = GetCellValue(a) as IComparable;
            IComparable B = GetCellValue(b) as IComparable;

            if (A == null)
            {
                if (B == null)
                    return 0;
                return -1;
            }
            if (B == null)
                return 1;
            // Cell wrappers such as GridControlDateTimeCell compare through their own CompareTo,
            // which handles missing values.
            return A.CompareTo(B);
        }

        #endregion


        #region HeaderTemplate

        private static void CreateHeaderTemplate()
        {
            // Every column shares this one template; its bindings resolve against the header
            // content, which CreateDataGridColumn binds to the column itself.
            var headertemplate = new DataTemplate();

            var imageex = new FrameworkElementFactory(typeof(ImageEx));
            imageex.SetValue(DockPanel.DockProperty, Dock.Right);
            imageex.SetValue(ImageEx.ImageWidthProperty, 16.0);
            imageex.SetValue(ImageEx.ImageHeightProperty, 16.0);
            imageex.SetValue(ImageEx.VerticalAlignmentProperty, VerticalAlignment.Center);
            imageex.SetBinding(ImageEx.SourceProperty, new Binding("IsFiltered") { Converter = new FilterButtonImageConverter() });

            var toggle = new FrameworkElementFactory(typeof(System.Windows.Controls.Primitives.ToggleButton));
            toggle.SetValue(DockPanel.DockProperty, Dock.Right);
            // Borrows the toolbar toggle button style from the application resources and keeps the
            // button out of keyboard focus.
            toggle.SetValue(FrameworkElement.StyleProperty, Application.Current.TryFindResource(ToolBar.ToggleButtonStyleKey));
            toggle.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 0, 0));
            toggle.SetValue(UIElement.FocusableProperty, false);
            toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.CommandProperty, new Binding("OpenFiltersCmd"));
            // The checked state follows IsFiltered, so the button stays pressed while the column
            // has filters.
            toggle.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("IsFiltered"));
            toggle.AppendChild(imageex);

            var textblock = new FrameworkElementFactory(typeof(TextBlock));
            textblock.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            textblock.SetBinding(TextBlock.TextProperty, new Binding("ColumnDisplayName"));

            var dockpanel = new FrameworkElementFactory(typeof(DockPanel));
            // The toggle is docked right and added first; the text block is added last, so with
            // DockPanel's default LastChildFill it takes the remaining width.
            dockpanel.AppendChild(toggle);
            dockpanel.AppendChild(textblock);

            headertemplate.VisualTree = dockpanel;

            _HeaderTemplate = headertemplate;
        }

        private static DataTemplate _HeaderTemplate;

        private DataGridTemplateColumn CreateCellTemplateColumn(string display_propertyname = "", string sort_propertyname = null)
        {
            // The sort path defaults to the display path. For example, DataIndex 3 with
            // ".DisplayValue" and ".Value" gives the display path Values[3].DisplayValue and the
            // sort path Values[3].Value; with no arguments, both paths are Values[3].
            sort_propertyname = sort_propertyname ?? display_propertyname;
            display_propertyname = "Values[" + DataIndex + "]" + display_propertyname;
            sort_propertyname = "Values[" + DataIndex + "]" + sort_propertyname;
            // With an icon position set, the cell shows an icon and text. The permissions path is
            // passed only when PermissionsDataIndex is set; a null path means no tooltip.
            return IconDataIndex == null
                ? new DataGridTemplateColumn()
                {
                    CellTemplate = CreateCellTemplate(DataIndex, display_propertyname),
                    SortMemberPath = sort_propertyname
                }
                : new DataGridTemplateColumn()
                {
                    CellTemplate = CreateIconCellTemplate(
                        DataIndex,
                        "Values[" + IconDataIndex + "]",
                        display_propertyname,
                        PermissionsDataIndex != null ? ("Values[" + PermissionsDataIndex + "]") : null),
                    SortMemberPath = sort_propertyname
                };
        }

        private DataTemplate CreateCellTemplate(int index, string propertyname)
        {
            var template = new DataTemplate();

            var textblock = new FrameworkElementFactory(typeof(TextBlock));
            textblock.SetBinding(TextBlock.TextProperty, new Binding(propertyname));
            textblock.SetValue(TextBlock.MarginProperty, new Thickness(5, 2, 5, 2));
            // Long text is cut off with an ellipsis instead of wrapping.
            textblock.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);

            template.VisualTree = new FrameworkElementFactory(typeof(DesiredSizePanel));
            // The cell height is capped by the view model's MaxDesiredTextHeight; the binding uses
            // GridVM as its source, so GridVM must already be set.
            template.VisualTree.SetBinding(DesiredSizePanel.MaxDesiredHeightProperty, new Binding("MaxDesiredTextHeight") { Source = GridVM, Mode = BindingMode.OneWay });
            template.VisualTree.AppendChild(textblock);

            return template;            
        }

        private DataTemplate CreateIconCellTemplate(int index, string iconpropertyname, string valuepropertyname, string permissionspropertyname)
        {
            var template = new DataTemplate();

            var panel = new FrameworkElementFactory(typeof(DockPanel));
            panel.SetValue(DockPanel.MarginProperty, new Thickness(5, 2, 5, 2));
            panel.SetValue(DockPanel.VerticalAlignmentProperty, VerticalAlignment.Top);

            template.VisualTree = panel;

            var image = new FrameworkElementFactory(typeof(ImageEx));
            image.SetValue(ImageEx.ImageWidthProperty, 16.0);
            image.SetValue(ImageEx.ImageHeightProperty, 16.0);
            image.SetValue(ImageEx.VerticalAlignmentProperty, VerticalAlignment.Center);
            // The icon is picked by the integer stored at the icon path; IconConverter throws if
            // Icons is null when the template is built.
            image.SetBinding(ImageEx.SourceProperty, new Binding(iconpropertyname) { Converter = new IconConverter(Icons), Mode = BindingMode.OneWay });
            panel.AppendChild(image);

            if (permissionspropertyname != null)
            {
                var style = new Style(typeof(ImageEx));
                // The trigger applies when the permissions text is neither null nor empty, so only
                // those cells get a tooltip.
                var trigger = new DataTrigger()
                {
                    Binding = new Binding(permissionspropertyname) { Converter = new IsNullOrEmptyConverter(), Mode = BindingMode.OneWay },
                    Value = false,
                };
                var tooltiptext = new TextBlock();
                tooltiptext.SetBinding(TextBlock.TextProperty, new Binding(permissionspropertyname));
                var tooltip = new ToolTip() { Content = tooltiptext };

                trigger.Setters.Add(new Setter(ImageEx.ToolTipProperty, tooltip));
                style.Triggers.Add(trigger);
                image.SetValue(ImageEx.StyleProperty, style);
                // Keeps the tooltip up for 60 seconds, since ShowDuration is in milliseconds.
                image.SetValue(ToolTipService.ShowDurationProperty, 60000);
            }

            var textblock = new FrameworkElementFactory(typeof(TextBlock));
            textblock.SetBinding(TextBlock.TextProperty, new Binding(valuepropertyname));
            textblock.SetValue(TextBlock.MarginProperty, new Thickness(5, 0, 0, 0));
            textblock.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(textblock);

            return template;

        }






        #endregion


        #region CreateDataGridColumn

        internal System.Windows.Controls.DataGridColumn CreateDataGridColumn(int display_index)
        {
            DataGridColumn column;
            // Translatable text columns hold LtStrings, so the cell shows and sorts by their Text.
            if (DataType == typeof(string) && IsDataTranslatable)
            {
                column = CreateCellTemplateColumn(".Text");
            }
            else if (DataType == typeof(DateTime))
            {
                // Dates show formatted text but sort on the DateTime Value.
                column = CreateCellTemplateColumn(".DisplayValue", ".Value");
            }
            else
            {
                // Other types bind the stored value directly, and the TextBlock shows its text
                // form.
                column = CreateCellTemplateColumn();
            }

            // The header template must already exist; Init builds it if the queued build has not
            // run yet.
            column.HeaderTemplate = _HeaderTemplate;
            BindingOperations.SetBinding(column, DataGridColumn.HeaderProperty, new Binding("Self") { Source = this, Mode = BindingMode.OneWay });
            // Data flows only from the grid: its column position is copied into DisplayIndex,
            // which CompareTo orders by.
            BindingOperations.SetBinding(column, DataGridColumn.DisplayIndexProperty, new Binding("DisplayIndex") { Source = this, Mode = BindingMode.OneWayToSource, FallbackValue = display_index });
            // A hidden column collapses and takes no space.
            BindingOperations.SetBinding(column, DataGridColumn.VisibilityProperty, new Binding("IsVisible") { Source = this, Converter = new System.Windows.Controls.BooleanToVisibilityConverter() });
            return column;
        }

        #endregion


        #region Icon (image converter)

        private class IconConverter : IValueConverter
        {
            public IconConverter(List<Image> icons)
            {
                if (icons == null) throw new ArgumentNullException();
                _Icons = icons;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    // Any failure, such as a null or non-int value or an index outside Icons,
                    // gives no image.
                    return _Icons[(int)value].Source;
                }
                catch
                {
                    return null;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            private List<Image> _Icons;
        }

        #endregion


        #region IsNullOrEmpty (image converter)

        private class IsNullOrEmptyConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    // Values that are not strings count as empty, so the trigger treats them like
                    // missing permissions text.
                    return string.IsNullOrEmpty(value as string);
                }
                catch
                {
                    return null;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        #endregion


        #region FilterButtonImageConverter

        private class FilterButtonImageConverter : IValueConverter
        {
            private const string IsFilteredIconSource = "/SharedUi3;component/Images/Filter_32.png";
            private const string IsNotFilteredIconSource = "/SharedUi3;component/Images/Filter_32.png";

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try
                {
                    // A value that is not a bool throws on the cast, and the converter then
                    // returns null.
                    return ((bool)(value)) ? IsFilteredIconSource : IsNotFilteredIconSource;
                }
                catch
                {
                    return null;
                }
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }

        #endregion


        #region OpenFiltersCmd

        public ICommand OpenFiltersCmd
        {
            get
            {
                // Each read of the property creates a new command instance.
                return new RelayCommand(o =>
                {
                    // The filter menu serves as the grid view's context menu only while it is
                    // open; the closing handler removes it again.
                    var filter_menu = new GridControlFilterMenu(this);
                    GridVM.View.ContextMenu = filter_menu;
                    // The handler is added on each open and removes itself on close, so repeated
                    // opens do not stack handlers.
                    GridVM.View.ContextMenuClosing += View_ContextMenuClosing;
                    filter_menu.IsOpen = true;
                    // Clicking the toggle flips its IsChecked; raising this makes the button read
                    // IsFiltered again, so it shows whether filters actually exist.
                    OnPropertyChanged("IsFiltered");
                });
            }
        }

        private void View_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            GridVM.View.ContextMenuClosing -= View_ContextMenuClosing;
            GridVM.View.ContextMenu = null;
        }

        #endregion


        #region Filters, OnFiltersChanged, IsFiltered

        public List<GridControlFilter> Filters { get; set; }

        internal void OnFiltersChanged()
        {
            // Notifies first so the header shows the new filter state, then has the grid reapply
            // filtering.
            OnPropertyChanged("IsFiltered");
            GridVM.ApplyFilter();
        }

        /// <summary>
        /// Filters are folded left to right: the first counted filter gives the result and each
        /// later one joins it by its own operator; order matters. When ignore_pick_filter is set,
        /// only custom filters are counted. A null list accepts every row.
        /// </summary>
        public bool FilterAccepts(GridControlRow row, bool ignore_pick_filter = false)
        {
            if (Filters == null)
            {
                return true;
            }
            var val = GetCellValue(row);
            var result = true;
            var first = true;

            // Example: filter A accepts, B with Or rejects and C with And rejects; the result goes
            // true, then true | false = true, then true & false = false. The first counted
            // filter's CombineOp is ignored, and if every filter is skipped the result stays true.
            foreach (var filter in Filters)
            {
                if (ignore_pick_filter && !filter.IsCustom)
                {
                    continue;
                }
                var b = filter.Accept(val);
                
                if (first)
                {
                    result = b;
                    first = false;
                }
                else if (filter.CombineOp == GridControlFilter.Combine.Or)
                {
                    result |= b;
                }
                else
                {
                    result &= b;
                }
            }
            return result;
        }

        public bool IsFiltered
        {
            get
            {
                return Filters != null && Filters.Count > 0;
            }
            set
            {
                // The assigned value is ignored; setting only makes bindings such as the header
                // toggle read the getter again.
                OnPropertyChanged("IsFiltered");
            }
        }

        public bool HasCustomFilters
        {
            get
            {
                // True when at least one filter is custom, which is the kind FilterAccepts still
                // counts when ignore_pick_filter is set.
                return Filters != null && Filters.TrueForAny(filter => filter.IsCustom);
            }
        }

        #endregion
    }




    public class BrushDarkener : IValueConverter
    {
        /// <summary>
        /// Each input channel is scaled by this brush's channel, so white leaves a colour unchanged
        /// and darker channels darken it more.
        /// </summary>
        public SolidColorBrush DarkenBy { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = value as SolidColorBrush;
            // Values that are not brushes, or a missing DarkenBy, pass through unchanged.
            if (brush != null && DarkenBy != null)
            {
                return Mix(brush, DarkenBy);
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        private SolidColorBrush Mix(SolidColorBrush a, SolidColorBrush b)
        {
            // Multiplies the channels, adds 255 and divides by 256, which is close to a*b/255. For
            // example, 200 and 128 give (25600+255)>>8 = 100, while 255 and 255 stay 255. FromRgb
            // makes the result opaque.
            return new SolidColorBrush(
                Color.FromRgb(
                    (byte)(((a.Color.R * b.Color.R) + 255) >> 8),
                    (byte)(((a.Color.G * b.Color.G) + 255) >> 8),
                    (byte)(((a.Color.B * b.Color.B) + 255) >> 8)
                )
            );
        }
    }
}
