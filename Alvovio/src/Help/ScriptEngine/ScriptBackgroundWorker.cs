using System.ComponentModel;

namespace Alvovio.Help.ScriptEngine
{
    /// <summary>The worker a script runs on; a cancel asked of it stops long collections.</summary>
    public class ScriptBackgroundWorker : BackgroundWorker
    {
        public ScriptBackgroundWorker()
        {
            WorkerSupportsCancellation = true;
        }

        public bool CommandCancellationPending
        {
            get { return CancellationPending; }
        }
    }

    /// <summary>A running script command; CheckForCancel throws when the command was cancelled.</summary>
    public interface IScriptCmd
    {
        void CheckForCancel();
    }
}
