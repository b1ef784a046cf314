/*
 * Implements IErrorSuppressor with a virtual Dispose that does nothing unless a subclass overrides
 * it.
 */
using System;

using Alvovio.Help.DC.OS.Files;

namespace Alvovio.Help.DC.Nix.FileSystem
{
	public class ErrorSuppressor : IErrorSuppressor, IDisposable
    {
        public virtual void Dispose() { }
    }
}
