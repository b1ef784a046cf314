/*
 * Holds one row of the export list: its tick state, its log name, and the .evt file name derived
 * once from that name in the constructor.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net4
{
    public class ExportLog
    {
        public bool IsChecked { get; set; }
        public string LogName { get; set; }
        public string FileName { get; set; }

        public ExportLog(string logName)
        {
            this.LogName = logName;
            // Names containing a space use the text BisectAtLast returns through its out argument.
            // Other names use the whole name, so Application becomes Application.evt.
            if (this.LogName.Contains(' '))
            {
                string lastWord;
                this.LogName.BisectAtLast(' ', out lastWord);
                this.FileName = lastWord + ".evt";
            }
            else
            {
                this.FileName = this.LogName + ".evt";
            }

        }
    }
}
