namespace Alvovio.Help
{
    public static partial class DllVerify
    {
        private partial class WinTrustData
        {
            /// <summary>Checks the signature embedded in one file, with the defaults of WINTRUST_DATA.Create.</summary>
            internal WinTrustData(string fileName) : this(WinTrustDataChoice.File, new WinTrustFileInfo().MarshalOut(fileName))
            {
            }
        }
    }
}
