/*
 * Puts a plain string behind the secure-string interface. The text is kept as an ordinary string,
 * handed back as is and copied by Clone. Dispose does nothing, and the unmanaged-memory forms and
 * SetFrom throw NotSupportedException.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using System;

namespace Alvovio.Diag.DC.Nix
{
  public class SdSecureString : ISecureString
  {
    public SdSecureString ( string value )
    { _notSecureString = value;
    }

    public void Dispose()
    { }

    public string GetStringInsecure()
    {
      return _notSecureString;
    }

    public IUnmanagedMemoryBlock GetAnsiStrForPInvoke()
    {
      throw new NotSupportedException();
    }

    public IUnmanagedMemoryBlock GetUnicodeStrForPInvoke()
    {
      throw new NotSupportedException();
    }

    public ISecureString Clone()
    {
      return new SdSecureString(_notSecureString);
    }

    public ISecureString SetFrom ( IEnumerable<char> source )
    {
      throw new NotSupportedException();
    }

    string _notSecureString;
  }
}
