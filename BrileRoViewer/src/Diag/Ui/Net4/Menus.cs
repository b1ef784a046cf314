using System;
using System.ComponentModel;
using System.Windows.Data;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>The Edit menu: the copy entry of the active view (DynamicMenus.Edit.CopyItem).</summary>
    class EditMenu : SdMenuItem
    {
        public EditMenu()
        {
            Name = "Edit_LT";
            // Each change of CopyItem rebuilds the menu.
            DependencyPropertyDescriptor.FromProperty(DynamicEditMenu.CopyItemProperty, typeof(DynamicEditMenu))
                .AddValueChanged(DynamicMenus.Edit, (s, e) => ShowCopyItem());
            ShowCopyItem();
        }

        void ShowCopyItem()
        {
            // The menu is rebuilt from scratch, so it holds at most one child.
            Children.Clear();
            if (DynamicMenus.Edit.CopyItem != null) Children.Add(DynamicMenus.Edit.CopyItem);
            // The menu is disabled while the active view offers no copy item.
            IsEnabled = Children.Count > 0;
        }
    }

    /// <summary>The Export menu: the export entries of the active view (DynamicMenus.Export).</summary>
    class ExportMenu : SdMenuItem
    {
        CompositeCollection _Children = new CompositeCollection();

        public ExportMenu()
        {
            Name = "Export_LT";
            var items = new ObservableCollectionContainer();
            // The container follows ViewSpecificItems, so the entries change with the active view
            // without rebuilding the menu.
            BindingOperations.SetBinding(items, CollectionContainer.CollectionProperty,
                new Binding("ViewSpecificItems") { Source = DynamicMenus.Export, Mode = BindingMode.OneWay });
            _Children.Add(items);
            // The enabled state follows HasItems through the same source.
            BindingOperations.SetBinding(this, SdMenuItem.IsEnabledProperty,
                new Binding("HasItems") { Source = DynamicMenus.Export, Mode = BindingMode.OneWay });
        }

        /// <summary>
        /// The menu shows the composite, so the bound container is what appears as its children.
        /// </summary>
        public override System.Collections.IList Children
        {
            get { return _Children; }
        }
    }

    /// <summary>The Help menu: the decryption service settings and the tech-support features.</summary>
    class HelpMenu : SdMenuItem
    {
        public HelpMenu()
        {
            Name = "Help_LT";
            // A new dialog is built on each click.
            Children.Add(new SdMenuItem("DecryptionService_LT", () => new DecryptUiVm().ShowDialog()));
            Children.Add(new TSUnlockKeyMenuItem());
        }
    }
}
