using System;
using System.Diagnostics;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// One Linux command: it runs once, on the first read of its output, and Write records it
    /// (program, arguments, exit code, status and output) as a NixExeTbl row.
    /// </summary>
    public class NixExe
    {
        public NixExe(string exe, string args = "")
        {
            Exe = exe;
            Args = args ?? string.Empty;
            Status = NixExeTbl.Status.NOT_STARTED;
        }

        public string Exe { get; private set; }
        public string Args { get; private set; }
        /// <summary>When true, a non-zero exit code still counts as success.</summary>
        public bool IsErrorOk { get; set; }
        public NixExeTbl.Status Status { get; set; }
        public int ExitCode { get; private set; }
        public string Output { get; private set; }
        public string Error { get; private set; }
        public bool HasRun { get; private set; }

        /// <summary>Runs the command and waits for it; false when it did not start or failed.</summary>
        public bool Execute()
        {
            if (HasRun) return Status == NixExeTbl.Status.NoError;
            HasRun = true;
            var info = new ProcessStartInfo(Exe, Args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                RedirectStandardInput = true,
                CreateNoWindow = true
            };
            try
            {
                using (var process = System.Diagnostics.Process.Start(info))
                {
                    process.StandardInput.Close();
                    var error = process.StandardError.ReadToEndAsync();
                    Output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Error = error.Result;
                    ExitCode = process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                Error = ex.Message;
                ExitCode = -1;
                Status = NixExeTbl.Status.ExecutableFailed;
                return false;
            }
            Status = ExitCode == 0 || IsErrorOk ? NixExeTbl.Status.NoError : NixExeTbl.Status.Failed;
            return Status == NixExeTbl.Status.NoError;
        }

        public void Write(Db db)
        {
            var sql = new Sql<NixExeTbl>(db);
            sql.AddField(NixExeTbl.Exe_LTH, Exe);
            sql.AddField(NixExeTbl.Args_LTH, Args);
            sql.AddField(NixExeTbl.ExitCode_LTH, ExitCode);
            sql.AddField(NixExeTbl.Status_LTH, Status.ToString());
            sql.AddField(NixExeTbl.Output_LTH, Output);
            sql.AddField(NixExeTbl.Error_LTH, Error);
            sql.Insert();
        }
    }
}

namespace Alvovio.Diag.Os.Linux
{
    using Alvovio.Diag.Framework;

    /// <summary>Reads a command's output.</summary>
    public static class NixCmd
    {
        /// <summary>
        /// The output of the command; when it failed, its error text follows, so a caller can read
        /// why ("ls: cannot access ...").
        /// </summary>
        public static string StringOut(NixExe exe)
        {
            bool ok = exe.Execute();
            return ok ? exe.Output : (exe.Output ?? string.Empty) + (exe.Error ?? string.Empty).TrimEnd();
        }

        public static bool TryStringOut(NixExe exe, out string output)
        {
            bool ok = exe.Execute();
            output = ok ? exe.Output : null;
            return ok;
        }

        /// <summary>The output lines of the command, or null when it did not start or failed.</summary>
        public static string[] StringsOut(NixExe exe, StringSplitOptions options)
        {
            if (!exe.Execute()) return null;
            return exe.Output.Split(new[] { '\n' }, options);
        }

        public static bool TryStringsOut(out string[] lines, NixExe exe, StringSplitOptions options)
        {
            lines = StringsOut(exe, options);
            return lines != null;
        }
    }
}
