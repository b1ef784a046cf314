/*
 * Hosts one viewer tab: the frame control makes a view model its DataContext, and the view model
 * holds the tab's SdvTabView plus a backslash-separated view path. Setting ViewPath splits the
 * path into LtString parts, calls UpdateIsoText, then rebuilds TranslatedViewPath from the parts'
 * text. The frame's View, Control and TabView read through the view model, so they stay null until
 * the second constructor assigns a TabView.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using Alvovio.Diag.Ui.Elements;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using System.Text;
using Alvovio.Diag.Ui.Net3;


namespace Alvovio.Diag.Ui.Net4
{
	/// <summary>
	/// Interaction logic for DataViewerTabFrame.xaml
	/// </summary>
	public partial class DataViewerTabFrame : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
		public DataViewerTabFrame()
		{
			this.InitializeComponent();
			// Insert code required on object creation below this point.
		    DataContext = new DataViewerTabFrameVM(this);
		}

        private DataViewerTabFrameVM ViewModel
        {
            get { return this.DataContext as DataViewerTabFrameVM; }
        }

        /// <summary>
        /// Constructor that pass in a view path.
        /// </summary>
        /// <param name="tabview"></param>
        /// <param name="viewpath"></param>
        public DataViewerTabFrame(SdvTabView tabview, String viewpath = null)
            : this()
        {
            ViewModel.TabView = tabview;
            // A null viewpath falls back to the tab's own TabPath; a null tabview throws here.
            ViewModel.ViewPath = viewpath ?? tabview.TabPath;
        }

        public IStvUserControl View
        {
            // Null when no TabView is set or its control does not implement IStvUserControl.
            get { return this.Control as IStvUserControl; }
        }

        // The view control on this tab frame.
        public UIElement Control
        {
            get { return this.ViewModel.Control; }
        }

        public SdvTabView TabView
        {
            get { return this.ViewModel.TabView; }
        }
    }

    [Localize]
    class DataViewerTabFrameVM : UserControlViewModel<DataViewerTabFrame>
    {
        String _ViewPath;

        String _TranslatedViewPath;

        ObservableCollection<LtString> _ViewPathParts = new ObservableCollection<LtString>();

        SdvTabView _TabView;

        public DataViewerTabFrameVM(DataViewerTabFrame frame)
            : base(frame)
        {

        }

        public String ViewPath
        {
            get
            {
                return _ViewPath;
            }
            set
            {
                _ViewPath = value;
                SetViewPathParts(value);
            }
        }

        public String TranslatedViewPath
        {
            get
            {
                return _TranslatedViewPath;
            }
            set
            {
                _TranslatedViewPath = value;
                OnPropertyChanged("TranslatedViewPath");
            }
        }


        [LocalizeFromCollected]
        public ObservableCollection<LtString> ViewPathParts
        {
            get { return _ViewPathParts; }
        }

        void SetViewPathParts(String path)
        {
            _ViewPathParts.Clear();

            // Empty segments are dropped, so "\A\\B" yields the two parts A and B.
            foreach (string i in path.Split('\\'))
                if (i.Length > 0)
                    _ViewPathParts.Add(new LtString(i));

            // UpdateIsoText runs before the rebuild, so the rebuild reads each part's Text after
            // it.
            UpdateIsoText();
            UpdateTranslatedViewPath();
        }

        protected override void OnIsoChanged()
        {
            base.OnIsoChanged();
            // The base handler runs first; the path is then rebuilt from whatever Text the parts
            // hold for the new language.
            UpdateTranslatedViewPath();
        }

        void UpdateTranslatedViewPath()
        {
            StringBuilder str = new StringBuilder();
            foreach (var i in _ViewPathParts)
                str.AppendDelimited(i.Text, @"\");
            // Raises TranslatedViewPath's change notification through its setter.
            TranslatedViewPath = str.ToString();
        }

        public SdvTabView TabView
        {
            get { return _TabView; }
            set
            {
                _TabView = value;
                OnPropertyChanged("TabView");
            }
        }

        /// <summary>
        /// Control has no setter; DependsOn links it to TabView, whose setter raises the change
        /// notification.
        /// </summary>
        [DependsOn("TabView")]
        public FrameworkElement Control
        {
            get
            {
                if (_TabView != null)
                {
                    return _TabView.Control;
                }

                return null;
            }
        }
    }
}
