using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>An entry of the menu bar: its text, command and sub-entries, shown by the main window's menu.</summary>
    public class SdMenuItem : DependencyObject
    {
        public static readonly DependencyProperty NameProperty =
            DependencyProperty.Register("Name", typeof(LtString), typeof(SdMenuItem));

        /// <summary>
        /// Defaults to true, so an entry is enabled unless set otherwise.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(SdMenuItem), new PropertyMetadata(true));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(SdMenuItem));

        private readonly ObservableCollection<SdMenuItem> _Children = new ObservableCollection<SdMenuItem>();

        public SdMenuItem()
        {
        }

        /// <summary>
        /// The string id becomes the LtString Name through its conversion from string.
        /// </summary>
        public SdMenuItem(string ltid, Action action)
        {
            Name = ltid;
            // The command drops its parameter and has no predicate, so it always reports that it
            // can execute.
            Command = new RelayCommand(o => action());
        }

        public LtString Name
        {
            get { return (LtString)GetValue(NameProperty); }
            set { SetValue(NameProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public virtual IList Children
        {
            get { return _Children; }
        }

        /// <summary>The states of the viewer in which the entry is shown; by default all.</summary>
        public Alvovio.Help.OpenReportFileStatus VisibleForReportFileStatuses { get; set; } = Alvovio.Help.OpenReportFileStatus.NotOpen | Alvovio.Help.OpenReportFileStatus.Open_BaseZip;

        /// <summary>
        /// Worked out from App.Current on every read, not stored.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                // The viewer counts as Open_BaseZip when the app has an Sdb, and as NotOpen
                // otherwise.
                var status = App.Current != null && App.Current.Sdb != null ? Alvovio.Help.OpenReportFileStatus.Open_BaseZip : Alvovio.Help.OpenReportFileStatus.NotOpen;
                // Shown when the flags include that state; for example, flags of NotOpen alone
                // collapse the entry once a report is open.
                return (VisibleForReportFileStatuses & status) != 0 ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }

    /// <summary>A CollectionContainer of menu entries, for the bound parts of a menu's CompositeCollection.</summary>
    public class ObservableCollectionContainer : CollectionContainer
    {
    }
}
