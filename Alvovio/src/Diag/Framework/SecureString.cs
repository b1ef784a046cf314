using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>A secret text, such as a report key: read, copied for a native call, cloned or set.</summary>
    public interface ISecureString : IDisposable
    {
        string GetStringInsecure();
        IUnmanagedMemoryBlock GetAnsiStrForPInvoke();
        IUnmanagedMemoryBlock GetUnicodeStrForPInvoke();
        ISecureString Clone();
        ISecureString SetFrom(IEnumerable<char> source);
    }

    /// <summary>A copy of a secret in unmanaged memory, wiped and freed when disposed.</summary>
    public interface IUnmanagedMemoryBlock : IDisposable
    {
    }
}
