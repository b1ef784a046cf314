using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Alvovio.Help
{
    /// <summary>
    /// The program's debug log: the standard error stream until Initialize names a log file; after
    /// that only when logging is on (the viewer's -debuglog), except for WriteAlways.
    /// </summary>
    public class DebugLog
    {
        public enum EntryType { MethodEnter, MethodExit, MethodComment, Warning, Error }

        private static readonly DebugLog _Current = new DebugLog();
        private readonly object _Lock = new object();
        private string _Path;

        public static DebugLog Current { get { return _Current; } }

        public bool IsLogging { get; private set; } = true;

        /// <summary>Sends the log to path, written when isLogging; overwrite starts the file afresh.</summary>
        public void Initialize(string path, bool isLogging, bool overwrite)
        {
            lock (_Lock)
            {
                _Path = path;
                IsLogging = isLogging;
                if (isLogging && overwrite && File.Exists(path)) File.Delete(path);
            }
        }

        public void Write(string text)
        {
            if (IsLogging) WriteLine(text);
        }

        /// <summary>Writes one entry naming the calling method.</summary>
        public void Write(EntryType type, string message = null)
        {
            if (IsLogging) WriteLine(Entry(type, message));
        }

        /// <summary>Writes the entry even when logging is off.</summary>
        public void WriteAlways(EntryType type, string message)
        {
            WriteLine(Entry(type, message));
        }

        private static string Entry(EntryType type, string message)
        {
            var method = new StackFrame(2).GetMethod();
            string where = method == null || method.DeclaringType == null ? "" : method.DeclaringType.Name + "." + method.Name;
            return type + " " + where + (message == null ? "" : ": " + message);
        }

        private void WriteLine(string text)
        {
            string line = DateTime.Now.ToString("s") + " [" + Thread.CurrentThread.ManagedThreadId + "] " + text;
            lock (_Lock)
            {
                if (_Path == null) Console.Error.WriteLine(line);
                else
                {
                    try { File.AppendAllText(_Path, line + Environment.NewLine); }
                    catch (IOException) { }
                    catch (UnauthorizedAccessException) { }
                }
            }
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
