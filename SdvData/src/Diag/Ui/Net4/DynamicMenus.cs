/*
 * Holds three process-wide menu state objects, View, Export and Edit, as dependency objects so
 * menu markup can bind to the items a view supplies. Assigning a view or export collection runs a
 * change callback that recomputes a read-only HasItems flag: true when at least one bound
 * collection is non-null and non-empty. The callback fires only when a property gets a different
 * collection object. Adding to or removing from a collection already assigned does not recompute
 * the flag.
 */
using System.Collections.Generic;
using Alvovio.Diag.Ui.Net3;
using System.Windows;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// Created once at type initialization and shared by every consumer, so assigning items here
    /// replaces whatever another view assigned before.
    /// </summary>
    public static class DynamicMenus
    {
        private static DynamicViewMenu _View = new DynamicViewMenu();
        public static DynamicViewMenu View
        {
            get { return _View; }
        }

        private static DynamicExportMenu _Export = new DynamicExportMenu();
        public static DynamicExportMenu Export
        {
            get { return _Export; }
        }

        private static DynamicEditMenu _Edit = new DynamicEditMenu();
        public static DynamicEditMenu Edit
        {
            get { return _Edit; }
        }
    }

    public class DynamicViewMenu : DependencyObject
    {
        public static readonly DependencyProperty SxSCompareItemsProperty =
            DependencyProperty.Register("SxSCompareItems", typeof(ICollection<SdMenuItem>), typeof(DynamicViewMenu), new PropertyMetadata(CollectionsChanged));

        public static readonly DependencyProperty ViewSpecificItemsProperty =
            DependencyProperty.Register("ViewSpecificItems", typeof(ICollection<SdMenuItem>), typeof(DynamicViewMenu), new PropertyMetadata(CollectionsChanged));

        /// <summary>
        /// Written by SetHasItems through this key; it stays false until a non-empty collection is
        /// assigned. No CLR wrapper reads it, so its value is reached through the key's
        /// DependencyProperty.
        /// </summary>
        public static readonly DependencyPropertyKey HasItemsPropertyKey =
            DependencyProperty.RegisterReadOnly("HasItems", typeof(bool), typeof(DynamicViewMenu), new PropertyMetadata(false));

        public ICollection<SdMenuItem> SxSCompareItems
        {
            get { return GetValue(SxSCompareItemsProperty) as ICollection<SdMenuItem>; }
            set { SetValue(SxSCompareItemsProperty, value); }
        }

        public ICollection<SdMenuItem> ViewSpecificItems
        {
            get { return GetValue(ViewSpecificItemsProperty) as ICollection<SdMenuItem>; }
            set { SetValue(ViewSpecificItemsProperty, value); }
        }

        /// <summary>
        /// Shared by both collection properties, so assigning either one re-evaluates the flag over
        /// both. The cast relies on the callback being registered only for this type's properties.
        /// </summary>
        private static void CollectionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DynamicViewMenu).SetHasItems();
        }
        private void SetHasItems()
        {
            // Example: SxSCompareItems null and ViewSpecificItems holding 2 items gives true; both
            // null or both empty gives false.
            SetValue(HasItemsPropertyKey, (HasItems(SxSCompareItems) || HasItems(ViewSpecificItems)));
        }

        /// <summary>
        /// Null counts as empty, so clearing a property back to null resets the flag.
        /// </summary>
        private bool HasItems(ICollection<SdMenuItem> collection)
        {
            return (collection != null && collection.Count > 0);
        }
    }

    /// <summary>
    /// Same pattern as DynamicViewMenu, but with a single collection of ExportMenuItem feeding the
    /// flag.
    /// </summary>
    public class DynamicExportMenu : DependencyObject
    {
        public static readonly DependencyProperty ViewSpecificItemsProperty =
            DependencyProperty.Register("ViewSpecificItems", typeof(ICollection<ExportMenuItem>), typeof(DynamicExportMenu), new PropertyMetadata(CollectionsChanged));

        public static readonly DependencyPropertyKey HasItemsPropertyKey =
            DependencyProperty.RegisterReadOnly("HasItems", typeof(bool), typeof(DynamicExportMenu), new PropertyMetadata(false));

        public ICollection<ExportMenuItem> ViewSpecificItems
        {
            get { return GetValue(ViewSpecificItemsProperty) as ICollection<ExportMenuItem>; }
            set { SetValue(ViewSpecificItemsProperty, value); }
        }

        private static void CollectionsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DynamicExportMenu).SetHasItems();
        }
        private void SetHasItems()
        {
            SetValue(HasItemsPropertyKey, HasItems(ViewSpecificItems));
        }

        private bool HasItems(ICollection<ExportMenuItem> collection)
        {
            return (collection != null && collection.Count > 0);
        }
    }

    /// <summary>
    /// Has no change callback or HasItems flag. The copy command is a single bindable item, null
    /// until a view supplies one.
    /// </summary>
    public class DynamicEditMenu : DependencyObject
    {
        public static readonly DependencyProperty CopyItemProperty =
            DependencyProperty.Register("CopyItem", typeof(SdMenuItem), typeof(DynamicEditMenu));

        public SdMenuItem CopyItem
        {
            get { return GetValue(CopyItemProperty) as SdMenuItem; }
            set { SetValue(CopyItemProperty, value); }
        }
    }

}
