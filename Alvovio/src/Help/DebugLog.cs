using System;

namespace Alvovio.Help
{
    /// <summary>The program's debug log, written to the standard error stream.</summary>
    public class DebugLog
    {
        private static readonly DebugLog _Current = new DebugLog();

        public static DebugLog Current { get { return _Current; } }

        public void Write(string text)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("s") + " " + text);
        }
    }

    public static class ConsoleExtensions
    {
        public static void Log(DebugLog log, string text)
        {
            log.Write(text);
        }
    }
}
