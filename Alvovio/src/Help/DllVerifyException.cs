using System;

namespace Alvovio.Help
{
    /// <summary>A file of the program failed its signature check, or the check itself failed.</summary>
    public class DllVerifyException : Exception
    {
        public DllVerifyException(string file, string key)
            : base("The file '" + file + "' is missing or its digital signature is not valid.")
        {
            File = file;
            Key = key;
        }

        public DllVerifyException(Exception inner, string file, string key)
            : base("The files of the program could not be verified: " + inner.Message, inner)
        {
            File = file;
            Key = key;
        }

        /// <summary>The file that failed, or empty when the check itself failed.</summary>
        public string File { get; private set; }

        /// <summary>The public key the file is signed with, or empty when it was not read.</summary>
        public string Key { get; private set; }

        /// <summary>The text shown to the user before the program ends.</summary>
        public string GetAlertString()
        {
            return Message + Environment.NewLine + Environment.NewLine +
                "The installation is damaged or has been changed. Please reinstall the program.";
        }
    }
}
