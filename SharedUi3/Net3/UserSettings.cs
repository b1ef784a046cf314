using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Threading;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>A plugin run on each report opened; the views it returns join the report's view tree.</summary>
    public interface IReportPlugin
    {
        IEnumerable<ScView> Run(Db report);
    }

    /// <summary>The user's settings (user.config) and the report plugins.</summary>
    public sealed class UserSettings : ApplicationSettingsBase
    {
        private readonly ManualResetEvent _PluginsFinished = new ManualResetEvent(true);
        private readonly List<IReportPlugin> _Plugins = new List<IReportPlugin>();
        private readonly List<ScView> _PluginViews = new List<ScView>();

        /// <summary>The ISO code of the language chosen.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string Language
        {
            get { return (string)this["Language"]; }
            set { this["Language"] = value; }
        }

        /// <summary>The folder the last report was opened from.</summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string LastReportFolder
        {
            get { return (string)this["LastReportFolder"]; }
            set { this["LastReportFolder"] = value; }
        }

        /// <summary>The folder of the user's own report files (such as flow documents kept as files).</summary>
        public string UserDataReportsFolder
        {
            get { return System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), Alvovio.Help.UiNames.ThisApp ?? "Viewer", "Reports"); }
        }

        public bool HasChanged { get; private set; }

        public List<IReportPlugin> Plugins { get { return _Plugins; } }

        /// <summary>Set while no report plugin runs.</summary>
        public WaitHandle PluginsFinished { get { return _PluginsFinished; } }

        /// <summary>Reads the saved settings and applies the language.</summary>
        public void LoadSettings()
        {
            Reload();
            HasChanged = false;
            if (!string.IsNullOrEmpty(Language)) App.Current.Iso = Language;
        }

        public override void Save()
        {
            base.Save();
            HasChanged = false;
        }

        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            HasChanged = true;
        }

        /// <summary>Runs the plugins on the open report in the background; PluginsFinished is set when they are done.</summary>
        public void RunPlugins()
        {
            _PluginsFinished.Reset();
            var plugins = _Plugins.ToArray();
            var sdb = App.Current.Sdb;
            SdBackgroundWorker.Do(bw =>
            {
                try
                {
                    using (Db db = sdb.OpenDb())
                        foreach (var plugin in plugins)
                        {
                            var views = plugin.Run(db).ToList();
                            lock (_PluginViews) _PluginViews.AddRange(views);
                        }
                }
                finally
                {
                    _PluginsFinished.Set();
                }
            });
        }

        /// <summary>Writes the views the plugins returned into the report, for the view tree to read.</summary>
        public void AddPluginViews()
        {
            List<ScView> views;
            lock (_PluginViews)
            {
                views = _PluginViews.ToList();
                _PluginViews.Clear();
            }
            if (views.Count == 0) return;
            using (Db db = App.Current.Sdb.OpenDb())
                foreach (var view in views) view.Write(db);
        }
    }
}
