using System.Reflection;

namespace Alvovio.Help
{
    /// <summary>Loads an assembly only after the current verifier has accepted its file.</summary>
    public abstract class VerifiedAssembly
    {
        public static VerifiedAssembly Current { get; set; }

        /// <summary>Throws when the file must not be loaded.</summary>
        protected abstract void Verify(string path, string source);

        public static Assembly LoadFrom(string path, string source)
        {
            if (Current != null) Current.Verify(path, source);
            return Assembly.LoadFrom(path);
        }
    }
}
