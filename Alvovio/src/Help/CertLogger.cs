/*
 * Writes a diagnostic trace to a text file in the temp folder, but only when some command-line
 * argument contains "cert" in any letter case. The static constructor switches logging on and
 * writes the first entries. Each later IsWrite call appends one timestamped entry, opening and
 * closing the file each time, and returns false rather than throwing when logging is off or the
 * write fails.
 */
namespace Alvovio.Help
{
    using System;
    using System.IO;

    internal static class CertLogger
    {
        private static bool _isCert;
        private static bool _isCreated;
        private static string _logfile;

        static CertLogger()
        {
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                // Because of ToLower plus Contains, "-Cert", "/CERT" and "certcheck" all enable
                // logging; the scan stops at the first match.
                if (arg.ToLower().Contains("cert"))
                {
                    _isCert = true;
                    // IsWrite creates the file and sets _isCreated, and this assignment then keeps
                    // that flag only if the write succeeded; after a failed write, the next
                    // IsWrite runs CreateLogFile again.
                    _isCreated = IsWrite("SymDiag Certificate Logging is enabled", "CertLogger.ctor");
                    // Logs the same key string that DllVerify compares against as SYVENOR_SMRKEY.
                    IsWrite("SYVENOR_SMRKEY: 3082010A0282010100BCCEAF9AFE69615B21306E9FAC2EBEB8C1299DE28A2AD70454AD45F80974844FA2599D8553319006A1A05AA314FD0F536197A386CC183B9849FD6193304508107DF2CA2DDADDB1693B2FCE2739D90960B241B2A60972C57A1FA974EB815FE2D1913C6E528DEEA3CE29AA505BDEF8739907F0F4A170EC25AA0D0CC613F6CFDAFDA2B59D0726F19B29A6B9DF5172AF411196EE54FC413549C396949504C17D7B6378A82C5106C3FDDB4CDBAC09394C5DFD1DAE39199B29DF49EED8B3A2155B3006FC1E6E57F8866939F549F86BB2D476455B153ACF23CD5AEEA9F9EA211B7B4C8AF28AB7698A270B40D6365B6605FE58094C9B648A092471B9DB26C712680E4D650203010001", "CertLogger.ctor");
                    return;
                }
            }
        }

        internal static bool IsWrite(string message, string source)
        {
            if (!_isCert)
            {
                return false;
            }
            if (!_isCreated)
            {
                CreateLogFile();
            }
            // _logfile stays null when the temp path was empty, so every call then returns false.
            if (string.IsNullOrEmpty(_logfile))
            {
                return false;
            }
            try
            {
                using (StreamWriter w = File.AppendText(_logfile))
                {
                    Log(message, w, source);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static void CreateLogFile()
        {
            string tempPath = Path.GetTempPath();
            if (string.IsNullOrEmpty(tempPath))
            {
                _isCreated = true;
            }
            else
            {
                _logfile = Path.Combine(tempPath, "SymDiagCertCheck.txt");
                // Deleting a log left by an earlier run gives each enabled process a fresh file;
                // if the delete fails, entries are appended to the old file.
                if (File.Exists(_logfile))
                {
                    try
                    {
                        File.Delete(_logfile);
                    }
                    catch
                    {
                    }
                }
                _isCreated = true;
            }
        }

        private static void Log(string logMessage, TextWriter writer, string source)
        {
            try
            {
                string timestamp = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss");
                writer.WriteLine(timestamp + "   " + source + ": " + logMessage);
                // Each entry is the timestamp, three spaces, the source, a colon and the message,
                // followed by this blank separator line.
                writer.WriteLine("");
            }
            catch
            {
            }
        }
    }
}
