/*
 * StatusBar holds the time and path texts and their visibility flags, and raises a change on every
 * assignment. TreeItemViewModel is the base for lazily loaded tree nodes. A node created with
 * children starts with a shared placeholder, and the first assignment to IsExpanded swaps that
 * placeholder for the real children from LoadChildren. Expanding a node also expands all of its
 * ancestors. Selecting a node writes its path to the StatusBar and then calls OnIsSelected. The
 * parent and the StatusBar are taken at construction.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net4.ExplorerV2
{
    /// <summary>
    /// Every setter raises PropertyChanged, even when the new value equals the old one.
    /// </summary>
    public class StatusBar : UiPropertyChange
    {
        private string _time;
        private bool _isTimeVisible;
        private string _path;
        private bool _isPathVisible;

        public string Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                OnPropertyChanged(nameof(Time));
            }
        }

        public bool IsTimeVisible
        {
            get
            {
                return _isTimeVisible;
            }
            set
            {
                _isTimeVisible = value;
                OnPropertyChanged(nameof(IsTimeVisible));
            }
        }

        public string Path
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
                OnPropertyChanged(nameof(Path));
            }
        }

        public bool IsPathVisible
        {
            get
            {
                return _isPathVisible;
            }
            set
            {
                _isPathVisible = value;
                OnPropertyChanged(nameof(IsPathVisible));
            }
        }
    }

    public abstract class TreeItemViewModel : UiPropertyChange
    {
        /// <summary>
        /// A single placeholder instance is shared by all nodes, because it is only used to make
        /// the expander appear.
        /// </summary>
        private static readonly TreeItemViewModel DummyChild = new DummyChildViewModel(null);

        private bool _isExpanded;
        private bool _isSelected;

        /// <summary>
        /// Set after the first load, so later expansions do not query again.
        /// </summary>
        private bool _isChildrenLoaded;

        /// <summary>
        /// Fixed at construction; it is used to expand ancestors and to build the path.
        /// </summary>
        private TreeItemViewModel Parent;

        public StatusBar StatusBar { get; set; }
        public bool IsDecryptable { get; }
        public abstract string Name { get; }
        public abstract System.Windows.Media.ImageSource ImageSource { get; }

        public bool IsImageVisible => ImageSource != null;

        public ObservableCollection<TreeItemViewModel> Children { get; protected set; }
        protected abstract void LoadChildren();
        protected abstract void OnIsSelected();
        
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                // Only the notification depends on a real change; the steps below run on every
                // assignment.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    OnPropertyChanged("ImageSource"); //folderImage
                }

                // Expand all the way up to the root.
                if (_isExpanded && Parent != null)
                {
                    Parent.IsExpanded = true;
                }

                // Lazy load the child items, if necessary.
                if (_isChildrenLoaded) return;
                // Removes the placeholder so that only the real children remain.
                Children.Clear();
                LoadChildren();
                _isChildrenLoaded = true;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value == _isSelected) return;

                _isSelected = value;
                // StatusBar is null unless it was set on this node or inherited from the parent at
                // construction, and this line then throws. Only the node being selected writes its
                // path and loads its data; the one losing the selection does neither.
                if (value)
                    StatusBar.Path = GetPath();
                OnPropertyChanged("IsSelected");
                if (value)
                    OnIsSelected();
            }
        }

        protected TreeItemViewModel(TreeItemViewModel parent, bool hasChildren, bool isDecryptable)
        {
            Parent = parent;
            // The StatusBar is copied from the parent at construction; a later change on the
            // parent does not reach existing children.
            StatusBar = Parent?.StatusBar;
            IsDecryptable = isDecryptable;
            Children = new ObservableCollection<TreeItemViewModel>();

            // The placeholder gives the node an expander without querying for its children yet.
            if (hasChildren)
                Children.Add(TreeItemViewModel.DummyChild);
        }

        private string GetPath()
        {
            // Builds the path from the root down; for example, a root "A" with a child "B" gives
            // "A\B" on Windows, because combining with an empty string returns "A".
            return System.IO.Path.Combine(Parent?.GetPath() ?? string.Empty, Name);
        }
    }
}
