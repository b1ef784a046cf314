using System;
using System.IO;

namespace Alvovio.Diag.Framework
{
    public static class SdFile
    {
        /// <summary>True when the folder exists or could be made; else false, with the error in exc.</summary>
        public static bool IsFolderPresent(string folder, ref Exception exc)
        {
            try
            {
                Directory.CreateDirectory(folder);
                return true;
            }
            catch (Exception e)
            {
                exc = e;
                return false;
            }
        }
    }
}
