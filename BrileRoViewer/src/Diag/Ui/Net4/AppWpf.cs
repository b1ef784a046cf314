using System;
using System.Diagnostics;
using System.Windows;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using System.Windows.Threading;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Ui.Net4;

namespace Alvovio.Diag.Ui.Net4
{
	public class AppWpf: Application
	{
		public AppWpf()
		{
		}
		void AppStartup(object sender, StartupEventArgs e)
		{
			try
			{
				//  Verify to make sure we have the registered and consistent version of 
				//  each DLL used in the intial start up of SD Viewer
				DllVerify.VerifyAll("ShViewer");
			}
			catch ( DllVerifyException dllVerifyExcept )
			{
				MessageBox.Show( dllVerifyExcept.GetAlertString(), "Alvovio Diagnostic Tool" );
				Shutdown();
				return;
			}

			_Helper = new AppWpfHelper(e);
		} // AppStartup


		protected override void OnExit(ExitEventArgs e)
		{
			if (_Helper != null)
				_Helper.OnExit(e);
		}



        internal interface IAppWpfHelper
        {
            void OnExit(ExitEventArgs e);
        }
        IAppWpfHelper _Helper;

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent() 
		{			
			this.Startup += new System.Windows.StartupEventHandler(this.AppStartup);

		}

		/// <summary>
		/// Application Entry Point.
		/// </summary>
		[System.STAThreadAttribute()]
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public static void Main() 
		{
			AppWpf app = new AppWpf();
			app.InitializeComponent();
			app.Run();
		}
	} // AppWpf

	class AppWpfHelper : AppWpf.IAppWpfHelper, IPsWordDoc
	{
        public AppWpfHelper(StartupEventArgs e)
		{
			Alvovio.Diag.Framework.CmdLine cmdLine = new Alvovio.Diag.Framework.CmdLine(e.Args);
			UiNames.ThisApp = "Alvovio Diagnostic Tool Viewer";
			BrileRoVUi3.Current.Create();
			BrileRoV.Current.ToString();

			DebugLog.Current.Write(DebugLog.EntryType.MethodComment, "Ui startup has started the debug log");

            var startup = new StartupViewer(cmdLine);
            BrileRoVUi3.Current.Startup = startup;
            startup.Initialize(new Alvovio.Help.UI.UiProperties("Alvovio Diagnostic Tool Viewer", cmdLine, Alvovio.Help.Globals.UiDotNet.Wpf));

			_Args = e.Args;

			switch (startup.RunMode)
			{
			case RunMode.ExtractFiles:
				BrileRoV.Current.ExtractFiles();
				Application.Current.Shutdown();
				break;

			case RunMode.ExtractEvts:
				BrileRoV.Current.ExtractEvtLogs();
				Application.Current.Shutdown();
				break;

			case RunMode.DisplaySdr:
				(BrileRoVUi3.Current.Settings as UserSettings).LoadSettings();

                startup.BeginOpenSdb();

				CreateMainUi();
				break;

			default:
				(BrileRoVUi3.Current.Settings as UserSettings).LoadSettings();
				CreateMainUi();
				break;
			}
			AppUi3.Current.PsWordDoc = this;
			DebugLog.Current.Write(DebugLog.EntryType.MethodExit, "Ui startup is completed");
		}

        public void Create(ProactiveService proactiveService)
        {
            new CreateWordDocVM(proactiveService).ShowDialog();
        }

        public void Create(Document doc, string filename, Display context)
        {
            new WordDoc().Create(doc, filename, context);
        }

		void DummyDisplayUiElement( object uiHostElement, object displayElement )
		{
		}

		void CreateMainUi()
		{
            DebugLog.Current.Write(DebugLog.EntryType.MethodEnter);

			BrileRoAppWindow main = new BrileRoAppWindow();
			Application.Current.MainWindow = main;

			bool callOpenDlg = false;

			BrileRoVUi3.Current.SetBindings(main);

			BrileRoV.Current.InitApp( DummyDisplayUiElement, InitMenu );
			BrileRoV.Current.InitMenu();

			Help.Globals.UserSdb.Current.Sdb = new Alvovio.Help.DC.SdbFile(true);

			DebugLog.Current.Write( DebugLog.EntryType.MethodComment, "Start background check for new version" );
            // Start the web version check.
            SdBackgroundWorker.Do(CheckForNewVersion, DisplayNewVersion);

            //  display the UI
			DebugLog.Current.Write( DebugLog.EntryType.MethodComment, "Display UI" );
			BrileRoVUi3.Current.NavigateFirst();
			Application.Current.MainWindow.Show();
			Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;

            //  open the file or request a file to open
            if (BrileRoVUi3.Current.Startup.RunMode == RunMode.DisplaySdr)
			{
                DebugLog.Current.Write(DebugLog.EntryType.MethodComment, "Open: " + App.Current.CmdLine.OpenFilename);
				new Alvovio.Diag.Ui.Net3.OpenReportFile().OpenFile(App.Current.CmdLine.OpenFilename, false);
			}
			else
			{
				
				DebugLog.Current.Write( DebugLog.EntryType.MethodComment, "Request file to open" );
				callOpenDlg = true;
			}

			//Call open dialog last so that if there is a file to open, it's open first.
			if (callOpenDlg)
				FileMenu.OpenReport();

			DebugLog.Current.Write( DebugLog.EntryType.MethodExit );
		}

		/// <summary>
        /// background worker task
		/// Checks to see if there is a newer version of this installation on
		/// Alvovio site.
		/// </summary>
		void CheckForNewVersion()
		{
            if (m_WebVersion.Status == WebVersion.WebVersionStatus.Unknown)
                m_WebVersion.CheckWebVersion(SupportToolVersion);
        }

        /// <summary>
        /// Adds a notification offering to download and install
        /// the newer version, then quits once the download is verified.
        /// </summary>
		void DisplayNewVersion()
		{
            if (m_WebVersion.Status == WebVersion.WebVersionStatus.Newer)
			{
                var main = System.Windows.Application.Current.MainWindow as BrileRoAppWindow;
                if (main != null)
                {
                    main.AddNewVersionNotification(new RelayCommand(o =>
                    {
                        // Ask whether or not to upgrade
                        if (LtMessageBox.Show(
                                LtString.Format(
                                    "DoYouWantToUpdate_LT",
                                    "Alvovio Diagnostic Tool Viewer",
                                    m_WebVersion.Version),
                                "Alvovio Diagnostic Tool Viewer",
                                "DownloadAndInstall_LT", "Cancel_LT")
                            == "DownloadAndInstall_LT")
                        {
                            var dvm = new DownloadingUpdateVM(m_WebVersion);
                            dvm.ShowDialog();

                            if (dvm.IsDownloadVerified)
                            {
								
                                //  quit the app
                                System.Windows.Application.Current.MainWindow.Close();
                                System.Windows.Application.Current.Shutdown();
                            }
                        }
                    }));
                }
			}
            
        }


	    private static WebVersion m_WebVersion = new WebVersion();


		public static string SupportToolVersion
		{
			get
			{
				return
					System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}

		bool CheckReportFileVersion()
		{
			if (string.IsNullOrEmpty(BrileRoV.Current.CmdLine.OpenFilename))
			{
				return true;
			}

            string versionString;
			OpenReportFile.ReportFileVersion version =
				OpenReportFile.DetectReportVersion(
					BrileRoV.Current.CmdLine.OpenFilename,
					out versionString);

			switch ( version )
			{
				case OpenReportFile.ReportFileVersion.Sdr21:
				case OpenReportFile.ReportFileVersion.Sdr30:
				case OpenReportFile.ReportFileVersion.Sdr30Beta:
				case OpenReportFile.ReportFileVersion.Sdr32:
					break;

				default:
					// Attempt to run a viewer that can handle this version of the
					// report file.
					if ( OpenReportFile.LaunchCompatibleViewer(
						version,
                        versionString,
						BrileRoV.Current.CmdLine.OpenFilename) )
					{
						Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
						Application.Current.Shutdown();
						return false;
					}
					break;
			}

			return true;
		}

		void DisplayUiElement( object uiHostElement, object displayElement )
		{
			System.Windows.Controls.Panel p = uiHostElement as System.Windows.Controls.Panel;
			p.Children.Clear();
			p.Children.Add( displayElement as UIElement );
			p.UpdateLayout();
		}

		void Current_AppWindowRendered()
		{
		}

		static string GetViewerVersionLTID(
            OpenReportFile.ReportFileVersion version,
            string version_string
        )
		{
			switch ( version )
			{
				case OpenReportFile.ReportFileVersion.Sdr10:
					return "STV10_LT";
				case OpenReportFile.ReportFileVersion.Sdr20:
					return "STV20_LT";
				case OpenReportFile.ReportFileVersion.Sdr21:
					return "SDV21_LT";
				default:
					return LtString.Format("NewerViewerVersion_LT", "Alvovio Diagnostic Tool Viewer");
			}
		}

		void InitMenu()
		{
			var appUi = AppUi3.Current;
			if ( appUi != null )
			{
				appUi.Menus.Clear();
				appUi.Menus.Add( new FileMenu() );
				appUi.Menus.Add( new Diag.Ui.Net3.LangMenu() );
				appUi.Menus.Add( new EditMenu() );
				appUi.Menus.Add( new ViewMenu() );
				appUi.Menus.Add( new ExportMenu() );
				appUi.Menus.Add( new HelpMenu() );
			}
		} // InitMenu



		
		public void OnExit(ExitEventArgs e)
		{
			if ( (BrileRoVUi3.Current.Settings as UserSettings).HasChanged )
			{
				BrileRoVUi3.Current.Settings.Save();
			}
		} 

		readonly string[] _Args;
	} // AppWpfHelper


	public sealed class BrileRoV : Alvovio.Diag.Framework.App
	{
        private static readonly BrileRoV _Instance;

        public static BrileRoV Current { get { return _Instance; } }

		public override string Title
		{
			get { return "Alvovio Diagnostic Tool Viewer"; }
		}

		public override string VersionMajor
		{
			get { return "2.1"; }
		}

		public override AppType Type
		{
			get { return AppType.Viewer; }
		}


		public override string LangDbFileName
		{
			get { return "SdVLang.SdDb"; }
		}


		public override string Product
		{
			get { return "brileroviewer"; }
		}

		string ViewerLogName
		{
			get
			{
				DateTime dt = DateTime.Now;
				string dtStr = string.Format("{0:D4}-{1:D2}-{2:D2}__{3:D2}-{4:D2}-{5:D2}", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
				return System.IO.Path.Combine(System.IO.Path.GetTempPath(), "SdViewer_" + dtStr + ".log");
			}
		} // VewierLog


		bool IsLogging
		{
			get
			{
				string[] args = Environment.GetCommandLineArgs();
				foreach (string arg in args)
				{
					if ( arg.Contains( "debuglog", StringComparison.OrdinalIgnoreCase ) )
					{
						return true;
					}
				}
				return false;
			}
		}


		void InitLog()
		{
			DebugLog.Current.Initialize(ViewerLogName, IsLogging, true);
			DebugLog.Current.Write(DebugLog.EntryType.MethodComment, "Starting SymDiag Viewer...");
		}

		public override void InitAppInBackground()
		{
		}

		/// <summary>
		/// Determine if the command line contains an extraction request.
		/// Use: BrileRo.exe file.sdr [-extract]
		/// </summary>
		/// <returns></returns>
		public bool IsExtractFiles()
		{
			return App.Current.CmdLine.IsCmdLineOption(CmdLineOption.ExtractFiles) &&
				App.Current.CmdLine.CommandData.Length > 0;
		}
		/// <summary>
		/// Determine if the command line contains an event log extraction request.
		/// Use: BrileRo.exe file.sdr -extractevtlogs
		/// </summary>
		/// <returns></returns>
		public bool IsExtractEvtFiles()
		{
			return App.Current.CmdLine.IsCmdLineOption(CmdLineOption.ExtractEvtLog);
		}

        static BrileRoV()
        {
            _Instance = new BrileRoV();
        }

        internal BrileRoV()
		{
            App.Current = this;
            InitLog();
		}


	}




}
