using System.Windows;
using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Diag.Ui.Net4
{
    /// <summary>Asks where to save a ProActive service's findings and writes them as a Word document, then opens it.</summary>
    class CreateWordDocVM
    {
        readonly ProactiveService _Service;

        public CreateWordDocVM(ProactiveService proactiveService)
        {
            _Service = proactiveService;
        }

        public bool? ShowDialog()
        {
            var dialog = new Microsoft.Win32.SaveFileDialog { Filter = "Word documents (*.docx)|*.docx", FileName = _Service.Name };
            if (dialog.ShowDialog(Application.Current.MainWindow) != true) return false;
            var doc = new Document { Title = _Service.Name };
            doc.Paragraphs.AddRange(_Service.Findings);
            new WordDoc().Create(doc, dialog.FileName, Display.Open);
            return true;
        }
    }
}
