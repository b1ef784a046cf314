using System;
using System.Reflection;
using System.Configuration;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui.Net3;
using System.Windows;
using Alvovio.Diag.Products;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net4
{
    class OsInfo : Alvovio.Help.Ping
    {
        internal string SyvenorNetwork
        {
            set
            {
                ParameterList.Add(
                                new Parameter("SyvenorNetwork", value));
            }
        }      

        internal OsInfo()
        {
            Module = "OS_Info";
            SetSyvenorNetwork();
        }

        void SetSyvenorNetwork()
        {
            if (AppUi3.Current.IsOnAlvovioNetwork())
            {
                SyvenorNetwork = "internal";
            }
            else
            {
                SyvenorNetwork = "external";
            }
        }
    }


    class StartupViewer : Alvovio.Help.StartupManager
    { 

        public StartupViewer(Alvovio.Help.CmdLine cmdline) : base(cmdline) { }
        

        protected override string TelemetryProductName { get { return "brileroviewer"; } }

        protected override string UiDbFileName { get { return "SdVLang.SdDb"; } }

        protected override Alvovio.Help.StartupManager.EditionType Edition { get { return Alvovio.Help.StartupManager.EditionType.Viewer; } }

        protected override void RegisterProductPlugins()
        {
            SdBackgroundWorker.Do(bw =>
            {
                OsInfo os = new OsInfo();
                os.Send(0);
            });
        }

    }

	public class BrileRoVUi3 : AppUi3
	{
        private static readonly BrileRoVUi3 _Instance;

        public static BrileRoVUi3 Current { get { return _Instance; } }


		/// <summary>
		/// This is the folder where the application should save resume file
		/// This can be different on Windows NT, 2000, XP, or Vista.  Since we run
		/// only on XP or above, we simply check for one location and save resume
		/// file in that directory.
		/// </summary>
		public string DataFolder
		{
			get
			{
				try
				{
					UserSettings settings = Settings as UserSettings;
					settings.LoadSettings();
					return System.IO.Path.GetDirectoryName( ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath );
				}
				catch ( Exception )
				{
				}
				return string.Empty;
			}
		}

        static BrileRoVUi3()
        {
            _Instance = new BrileRoVUi3();
        }

        internal BrileRoVUi3()
        {
            AppUi3.Current = this;
            Settings = new UserSettings();
            this.Closing += new EventHandler(BrileRoVUi3_Closing);
        }

        internal void Create()
        {                        
        }
            
       /// <summary>
       /// Actually shuts down the app.
       /// </summary>
        protected override void ShutdownApplication()
        {
            ComparisonPipe.Current.StopCompareServer();
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Application.Current.Shutdown();
        }
        
        /// <summary>
        /// Shutdown handler.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void BrileRoVUi3_Closing(object sender, EventArgs args)
        {
            ComparisonPipe.Current.StopCompareServer();
        }

        private void StartCompareServer()
        {
            // Stop comparison, in case we are restarting.
            ComparisonPipe.Current.StopCompareServer();
            ComparisonPipe.Current.StartCompareServer(System.IO.Path.GetFileNameWithoutExtension(App.Current.Sdb.FileNameOriginal));
            ComparisonPipe.Current.ProcessCompareCmdInViewer += ProcessCompareCmd;
        }

        public override void CreateMenuButtons()
        {
        }

        public override Visibility StatusBarVisibility
        {
            get { return Visibility.Visible; }
        }

        private void ProcessCompareCmd(CompareCmd cmd)
        {
            switch (cmd.action)
            {
                case CompareCmdAction.Connect:
                    //
                    // If we're already on the data viewer page, just clear the in-progress flag
                    // and return.  If we're anywhere else, navigate to the data viewer page.
                    //
                    if (SelectedPage is DataViewerPage)
                    {
                        ComparisonPipe.Current.CmdInProgress = false;
                        return;
                    }
                    Navigate(DataViewerPage.Name);
                    break;
            }
        }

        public StartupManager Startup { get; set; }

        public override void OnReportOpened()
        {
            base.OnReportOpened();

            StartCompareServer();
            AddPage(new DataViewerPage());

            try
            {
                //  run the Export to Console plugin which sends a report to the ProActive service that is attached to the console
                var console_plugin = new ShowEpConsoleProactiveServiceReport();
                console_plugin.Run();
            }
            catch (Exception e)
            {
                e.ReportToUser();
            }

            (Current.Settings as UserSettings).RunPlugins();
        }
	}

}
