using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>
    /// The tab area of the data viewer. A new tab replaces the unpinned ones; the user closes a tab
    /// with its x button (TabClosing) and pins it with its pin button (TabPinChanged).
    /// </summary>
    public class DockingPanel : TabControl
    {
        public class DockingTabEventArgs : EventArgs
        {
            public DockingTabEventArgs(DockingTabItem tab)
            {
                Tab = tab;
            }

            public DockingTabItem Tab { get; private set; }
        }

        public class DockingTabEventArgs<T> : DockingTabEventArgs
        {
            public DockingTabEventArgs(DockingTabItem tab, T newState) : base(tab)
            {
                NewState = newState;
            }

            public T NewState { get; private set; }
        }

        public event EventHandler<DockingTabEventArgs> TabClosing;
        public event EventHandler<DockingTabEventArgs<bool>> TabPinChanged;
        public event EventHandler<DockingTabEventArgs> ActiveTabChanged;

        public IEnumerable<DockingTabItem> Tabs
        {
            get { return Items.OfType<DockingTabItem>(); }
        }

        public DockingTabItem ActiveTab
        {
            get { return SelectedItem as DockingTabItem; }
        }

        public void AddTab(DockingTabItem tab)
        {
            Items.Add(tab);
            // Setting SelectedItem raises ActiveTabChanged through OnSelectionChanged.
            ActivateTab(tab);
        }

        public void ActivateTab(DockingTabItem tab)
        {
            SelectedItem = tab;
        }

        /// <summary>Removes the tab; its view is closed by the caller.</summary>
        public void CloseTab(DockingTabItem tab)
        {
            Items.Remove(tab);
        }

        /// <summary>Closes every unpinned tab but keep, and makes keep the active tab.</summary>
        public void RemoveUnpinnedTabs(DockingTabItem keep)
        {
            // The list is copied first because UserCloseTab removes from Items during the loop.
            // When keep is null, every unpinned tab is closed.
            foreach (var tab in Tabs.Where(t => t != keep && !t.Pinned).ToList())
                UserCloseTab(tab);
            if (keep != null) ActivateTab(keep);
        }

        /// <summary>
        /// Unlike CloseTab, this raises TabClosing so the handler can close the tab's view.
        /// </summary>
        internal void UserCloseTab(DockingTabItem tab)
        {
            // Raised before removal, so handlers still find the tab in Items.
            if (TabClosing != null) TabClosing(this, new DockingTabEventArgs(tab));
            CloseTab(tab);
        }

        internal void OnPinChanged(DockingTabItem tab, bool pinned)
        {
            if (TabPinChanged != null) TabPinChanged(this, new DockingTabEventArgs<bool>(tab, pinned));
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Tab is null when nothing is selected or the selection is not a DockingTabItem.
            if (ActiveTabChanged != null) ActiveTabChanged(this, new DockingTabEventArgs(ActiveTab));
        }
    }

    /// <summary>A tab of the DockingPanel: its name and content, with pin and close buttons.</summary>
    public class DockingTabItem : TabItem
    {
        public static readonly DependencyProperty TabNameProperty =
            DependencyProperty.Register("TabName", typeof(string), typeof(DockingTabItem));

        public static readonly DependencyProperty PinnedProperty =
            DependencyProperty.Register("Pinned", typeof(bool), typeof(DockingTabItem), new PropertyMetadata(false, PinnedChanged));

        public DockingTabItem()
        {
            var name = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            name.SetBinding(TextBlock.TextProperty, new Binding("TabName") { Source = this });
            var pin = new ToggleButton { Content = "\u25CB", ToolTip = "Pin", Margin = new Thickness(4, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0) };
            // TwoWay, so clicking the pin sets Pinned, and that reaches PinnedChanged.
            pin.SetBinding(ToggleButton.IsCheckedProperty, new Binding("Pinned") { Source = this, Mode = BindingMode.TwoWay });
            var close = new Button { Content = "\u00D7", ToolTip = "Close", Margin = new Thickness(2, 0, 0, 0), Padding = new Thickness(2, 0, 2, 0) };
            // Panel is null until the tab is in a DockingPanel. Before then, the close button does
            // nothing.
            close.Click += (s, e) => { if (Panel != null) Panel.UserCloseTab(this); };
            var header = new StackPanel { Orientation = Orientation.Horizontal };
            header.Children.Add(name);
            header.Children.Add(pin);
            header.Children.Add(close);
            Header = header;
        }

        public string TabName
        {
            get { return (string)GetValue(TabNameProperty); }
            set { SetValue(TabNameProperty, value); }
        }

        public bool Pinned
        {
            get { return (bool)GetValue(PinnedProperty); }
            set { SetValue(PinnedProperty, value); }
        }

        public object TabContent
        {
            get { return Content; }
            set { Content = value; }
        }

        private DockingPanel Panel
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as DockingPanel; }
        }

        private static void PinnedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tab = (DockingTabItem)d;
            // A Pinned change made before the tab joins a panel raises no TabPinChanged.
            if (tab.Panel != null) tab.Panel.OnPinChanged(tab, (bool)e.NewValue);
        }
    }
}
