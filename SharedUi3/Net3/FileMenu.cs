using System.IO;
using System.Windows;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>The File menu: open a report, exit.</summary>
    public class FileMenu : SdMenuItem
    {
        public FileMenu()
        {
            Name = "File_LT";
            Children.Add(new SdMenuItem("OpenReport_LT", OpenReport));
            Children.Add(new SdMenuItem("Exit_LT", () => AppUi3.Current.Shutdown()));
        }

        /// <summary>Asks for a report file and opens it.</summary>
        public static void OpenReport()
        {
            var settings = AppUi3.Current.Settings as UserSettings;
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Reports (*.sdr)|*.sdr|All files (*.*)|*.*",
                InitialDirectory = settings == null ? null : settings.LastReportFolder
            };
            if (dialog.ShowDialog(Application.Current.MainWindow) != true) return;
            if (settings != null) settings.LastReportFolder = Path.GetDirectoryName(dialog.FileName);
            new OpenReportFile().OpenFile(dialog.FileName, false);
        }
    }

    /// <summary>The Language menu: the languages of the language database.</summary>
    public class LangMenu : SdMenuItem
    {
        public LangMenu()
        {
            Name = "Language_LT";
            foreach (var language in DbLang.Languages)
            {
                string iso = language.Key;
                Children.Add(new SdMenuItem(language.Value, () => Choose(iso)) { IsEnabled = iso != App.Current.Iso });
            }
            IsEnabled = Children.Count > 1;
        }

        /// <summary>Shows the texts in the language iso from now on, and keeps it in the settings.</summary>
        private static void Choose(string iso)
        {
            App.Current.Iso = iso;
            var settings = AppUi3.Current.Settings as UserSettings;
            if (settings != null) settings.Language = iso;
            AppUi3.Current.RefreshTexts();
        }
    }
}
