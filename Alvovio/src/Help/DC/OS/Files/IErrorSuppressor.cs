using System;

namespace Alvovio.Help.DC.OS.Files
{
    /// <summary>Keeps the platform's error boxes away while it lives; disposing it ends that.</summary>
    public interface IErrorSuppressor : IDisposable
    {
    }
}
