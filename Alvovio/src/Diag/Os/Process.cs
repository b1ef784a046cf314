namespace Alvovio.Diag.Os
{
    /// <summary>Programs of the machine the viewer runs on.</summary>
    public static class Process
    {
        /// <summary>Opens the file in the program the system gives for its kind; throws when none starts.</summary>
        public static bool OpenWith(string path)
        {
            var info = new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true };
            using (System.Diagnostics.Process.Start(info)) return true;
        }
    }
}
