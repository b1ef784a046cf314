using System;
using System.Threading;
using Alvovio.Help.Globals;

namespace Alvovio.Help.UI
{
    /// <summary>The user interface of this run: its title, command line and the thread that owns it.</summary>
    public class UiProperties
    {
        private readonly SynchronizationContext _UiContext;
        private readonly Thread _UiThread;

        /// <summary>Made on the user interface thread, whose context runs InvokeUiThread's actions.</summary>
        public UiProperties(string title, Alvovio.Diag.Framework.CmdLine cmdLine, UiDotNet uiDotNet)
        {
            Title = title;
            CmdLine = cmdLine;
            UiDotNet = uiDotNet;
            _UiContext = SynchronizationContext.Current;
            _UiThread = Thread.CurrentThread;
        }

        public static UiProperties Current { get; set; }

        public string Title { get; private set; }
        public Alvovio.Diag.Framework.CmdLine CmdLine { get; private set; }
        public UiDotNet UiDotNet { get; private set; }

        /// <summary>Runs action on the user interface thread: queued when async, else waited for.</summary>
        public void InvokeUiThread(Action action, bool async = false)
        {
            if (_UiContext == null || Thread.CurrentThread == _UiThread) action();
            else if (async) _UiContext.Post(s => action(), null);
            else _UiContext.Send(s => action(), null);
        }
    }
}
