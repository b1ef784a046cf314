/*
 * Checks the embedded signatures of the running executable and of the files beside it through
 * WinVerifyTrust, and compares the signers' public keys. The public checks VerifyAll, Verify(file,
 * source) and VerifyForServiceStart first verify the main module with no expected key to capture
 * its key. They then verify other files against that key, and the private Verify also accepts
 * SYVENOR_SMRKEY. VerifyAll also reads a list of required file names from a resource in StLibC.dll
 * and throws DllVerifyException when any file fails or a listed name is absent. Streams opened
 * during checks are held in openFiles until ReleaseAllFileHandles, and every step is traced
 * through CertLogger.
 */
namespace Alvovio.Help
{
    using Alvovio.Diag.Framework;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Permissions;
    using System.Text.RegularExpressions;

    public static partial class DllVerify
    {
        /// <summary>
        /// Streams kept open after a check; FileShare.Read lets other code read these files but not
        /// write or delete them while the streams stay open.
        /// </summary>
        private static List<FileStream> openFiles;
        /// <summary>
        /// The last expected key passed to the private Verify; it only decides when that key is
        /// logged and has no effect on any result.
        /// </summary>
        private static string _verify_public_key;
        private static Regex CertificateIssuerRegex;
        /// <summary>
        /// Set the first time the expected key is logged and never reset, so the "NULL" line in
        /// Verify is written at most once per process.
        /// </summary>
        private static bool _isVerify_public_keyNull;
        /// <summary>
        /// A hex public-key string accepted for any checked file in addition to the main module's
        /// key; it is compared as an exact string against GetPublicKeyString.
        /// </summary>
        internal const string SYVENOR_SMRKEY = "3082010A0282010100BCCEAF9AFE69615B21306E9FAC2EBEB8C1299DE28A2AD70454AD45F80974844FA2599D8553319006A1A05AA314FD0F536197A386CC183B9849FD6193304508107DF2CA2DDADDB1693B2FCE2739D90960B241B2A60972C57A1FA974EB815FE2D1913C6E528DEEA3CE29AA505BDEF8739907F0F4A170EC25AA0D0CC613F6CFDAFDA2B59D0726F19B29A6B9DF5172AF411196EE54FC413549C396949504C17D7B6378A82C5106C3FDDB4CDBAC09394C5DFD1DAE39199B29DF49EED8B3A2155B3006FC1E6E57F8866939F549F86BB2D476455B153ACF23CD5AEEA9F9EA211B7B4C8AF28AB7698A270B40D6365B6605FE58094C9B648A092471B9DB26C712680E4D650203010001";
        /// <summary>
        /// Maps a path to the stream it was checked with when the result was Valid; checking the
        /// same path again overwrites the entry.
        /// </summary>
        private static Dictionary<string, object> VerifiedFiles;

        static DllVerify()
        {
            // The lazy group takes the shortest text after "CN=" up to the first ", O". For
            // "CN=Example Ltd, O=Example Ltd, C=US" it captures "Example Ltd".
            CertificateIssuerRegex = new Regex("CN=(?<Issuer>.+?),\\sO", RegexOptions.Compiled);
            VerifiedFiles = new Dictionary<string, object>();
            // Installs DllVerifiedAssembly as VerifiedAssembly.Current the first time DllVerify is
            // used.
            DllVerifiedAssembly.Create();
            openFiles = new List<FileStream>();
        }

        private static List<string> GetDllManifest(string source)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StLibC.dll");
            var requiredList = new List<string>();

            // This public overload throws DllVerifyException unless both the main module and
            // StLibC.dll pass. It sits outside the try, so that exception propagates as is, and
            // the resource is read only from an accepted file.
            Verify(path, source);

            try
            {
                using (Win32ResourceLoader loader = new Win32ResourceLoader())
                {
                    // If Open returns false, the method falls through to return an empty list,
                    // which VerifyAll rejects as "Required list is empty".
                    if (loader.Open(path))
                    {
                        using (MemoryStream data = loader.GetRCData(120))
                        {
                            using (StreamReader reader = new StreamReader(data))
                            {
                                // Splitting on ';' and '\n' and then trimming handles both
                                // separators and CRLF text. For "App.dll;Db.dll\r\nOs.dll" the
                                // list becomes "app.dll", "db.dll" and "os.dll". Lowercasing
                                // matches the ToLowerInvariant file names that VerifyAll removes.
                                foreach (string item in reader.ReadToEnd().Split(new char[] { ';', '\n' }))
                                {
                                    string fileToAdd = item.Trim().ToLowerInvariant();
                                    if (!string.IsNullOrEmpty(fileToAdd))
                                    {
                                        requiredList.Add(fileToAdd);
                                        CertLogger.IsWrite("GetDllManifest, Adding file: " + fileToAdd, source);
                                    }
                                }
                                return requiredList;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                CertLogger.IsWrite("GetDllManifest() Exception - Cannot get manifest resource from StLibC.dll, Message: " + exception.Message, source);
                // VerifyAll catches this as a general Exception and wraps it again in a
                // DllVerifyException with empty names.
                throw new Exception("Cannot get manifest resource from StLibC.dll", exception);
            }
            return requiredList;
        }

        public static void ReleaseAllFileHandles()
        {
            foreach (FileStream fs in openFiles)
            {
                fs.Dispose();
            }
        }

        public static bool IsSilent(string[] args)
        {
            foreach (string s in args)
            {
                // Only the exact token "-s" matches, in any letter case; "/s" or "-silent" do not.
                if (s.Equals("-s", StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The main module may be signed by any signer, but every .dll and .exe in the base
        /// directory must then be signed with that same key or with SYVENOR_SMRKEY. Every file
        /// named in the manifest must also exist there.
        /// </summary>
        public static void VerifyAll(string source)
        {
            try
            {
                string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
                string mainKey;
                // The full path of the running executable; its signer's key becomes the expected
                // key for every other file.
                string mainModuleFile = Process.GetCurrentProcess().MainModule.FileName;
                CertLogger.IsWrite("VerifyAll(string source) calling Verify", source);
                // A null expected key makes Verify accept any valid signer and return that
                // signer's key in mainKey.
                VerifyResult result = Verify(mainModuleFile, source, null, out mainKey);
                CertLogger.IsWrite(string.Format("Result from calling Verify: {0}", result), source);
                // NoSignature matches neither case, so with an unsigned main module the method
                // returns without checking any other file.
                switch (result)
                {
                    case VerifyResult.Valid:
                        {
                            // GetDllManifest verifies StLibC.dll before reading from it and throws
                            // if the list cannot be read.
                            List<string> dllManifest = GetDllManifest(source);
                            if (dllManifest.Count == 0)
                            {
                                throw new Exception("Required list is empty");
                            }
                            // The main module was checked above, so its name is struck from the
                            // list in case the manifest names it.
                            dllManifest.Remove(Path.GetFileName(mainModuleFile).ToLowerInvariant());
                            // Only the top level of the base directory is scanned. Every .dll and
                            // .exe there must pass, including files the manifest does not name,
                            // and the main executable is checked again against its own key.
                            foreach (string filePath in Directory.GetFiles(baseDirectory))
                            {
                                if (filePath.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase) || filePath.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    string fileKey;
                                    VerifyResult fileResult = Verify(filePath, source, mainKey, out fileKey);
                                    if (fileResult != VerifyResult.Valid)
                                    {
                                        // fileKey is empty when no certificate was read, for
                                        // example for an unsigned file.
                                        throw new DllVerifyException(Path.GetFileName(filePath), fileKey);
                                    }
                                    // For a manifest of app.dll and db.dll, with App.dll, Db.dll
                                    // and Extra.dll all valid, the list ends empty and the check
                                    // passes. If Db.dll is absent, "db.dll" remains and the next
                                    // step throws.
                                    dllManifest.Remove(Path.GetFileName(filePath).ToLowerInvariant());
                                }
                            }
                            if (dllManifest.Count > 0)
                            {
                                // Only the first missing name is reported, with an empty key.
                                throw new DllVerifyException(dllManifest[0], string.Empty);
                            }
                            break;
                        }
                    case VerifyResult.Invalid:
                        // mainKey holds the main module's key if its certificate was read, and is
                        // empty otherwise.
                        throw new DllVerifyException(Path.GetFileName(mainModuleFile), mainKey);
                }
            }
            catch (DllVerifyException exception)
            {
                CertLogger.IsWrite("VerifyAll DllVerifyException, Message: " + exception.Message, source);
                throw;
            }
            catch (Exception exception)
            {
                CertLogger.IsWrite("VerifyAll() Exception, Message: " + exception.Message, source);
                // Any other failure, such as a manifest error or a failed MainModule lookup, is
                // wrapped, so callers see only DllVerifyException.
                throw new DllVerifyException(exception, string.Empty, string.Empty);
            }
        }

        public static void Verify(string file, string source)
        {
            try
            {
                // A bare name such as "Db.dll" is resolved against the base directory. Names
                // containing a backslash, like "sub\x.dll", are used as given.
                if (file.IndexOf('\\') < 0)
                {
                    file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
                }

                string mainKey;
                string mainModuleFile = Process.GetCurrentProcess().MainModule.FileName;
                // As in VerifyAll, an unsigned main module matches neither case and the method
                // returns without checking the file.
                VerifyResult result = Verify(mainModuleFile, source, null, out mainKey);
                switch (result)
                {
                    case VerifyResult.Valid:
                        {
                            string fileKey;
                            if ((!file.EndsWith(".dll", StringComparison.InvariantCultureIgnoreCase) && !file.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase)) || (Verify(file, source, mainKey, out fileKey) == VerifyResult.Valid))
                            {
                                break;
                            }
                            throw new DllVerifyException(Path.GetFileName(file), fileKey);
                        }
                    case VerifyResult.Invalid:
                        throw new DllVerifyException(Path.GetFileName(mainModuleFile), mainKey);
                }
            }
            catch (DllVerifyException exception)
            {
                CertLogger.IsWrite("Verify(file) DllVerifyException, Message: " + exception.Message + " for file: " + file, source);
                throw;
            }
            catch (Exception exception)
            {
                CertLogger.IsWrite("Verify(file) Exception, Message: " + exception.Message + " for file: " + file, source);
                throw new DllVerifyException(exception, string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Returns Valid only for a valid embedded signature whose key matches the expected key or
        /// SYVENOR_SMRKEY; a null expected key accepts any valid signer. Exceptions become Invalid.
        /// key is empty unless the certificate was read.
        /// </summary>
        private static VerifyResult Verify(string path, string source, string verify_public_key, out string key)
        {
            FileStream fs = null;
            key = "";
            try
            {
                // The key is logged only when it differs from the previous call's key. Consecutive
                // checks against the same main key therefore log it once.
                if (_verify_public_key != verify_public_key)
                {
                    CertLogger.IsWrite("Verify() verify_public_key: " + verify_public_key, source);
                    _verify_public_key = verify_public_key;
                    _isVerify_public_keyNull = true;
                }
                if (!_isVerify_public_keyNull && string.IsNullOrEmpty(_verify_public_key))
                {
                    CertLogger.IsWrite("Verify() verify_public_key: NULL", source);
                    _isVerify_public_keyNull = true;
                }
                // The stream is opened before WinVerifyTrust reads the file. On every normal
                // return it stays in openFiles, so the file cannot be opened for writing from the
                // check until ReleaseAllFileHandles.
                fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                // If File.Open throws, for a missing file or one already open for writing, the
                // catch returns Invalid with fs still null.
                SigStatusType status = WinTrust.VerifyEmbeddedSignature(path, source);
                openFiles.Add(fs);
                switch (status)
                {
                    case SigStatusType.NotPresent:
                        CertLogger.IsWrite("Verify() Status: NotPresent, No signature for file: " + path, source);
                        return VerifyResult.NoSignature;

                    case SigStatusType.Valid:
                        {
                            X509Certificate certificate = X509Certificate.CreateFromSignedFile(path);
                            key = certificate.GetPublicKeyString();
                            // With a null expected key (the main-module call) any valid signer
                            // gives Valid. With key K, a file signed with K or with SYVENOR_SMRKEY
                            // gives Valid; any other key gives Invalid, and key is still set so
                            // the caller can report it.
                            if (verify_public_key != null && key != verify_public_key && key != SYVENOR_SMRKEY)
                            {
                                CertLogger.IsWrite("Verify() Status: Invalid, key: " + key + " is not the same as verify_public_key and SYVENOR_SMRKEY for file: " + path, source);
                                return VerifyResult.Invalid;
                            }
                            VerifiedFiles[path] = fs;
                            CertLogger.IsWrite("Verify() Status: Valid, key is the same as verify_public_key and SYVENOR_SMRKEY for file: " + path, source);
                            return VerifyResult.Valid;
                        }
                }
                // Reached for the Invalid and NotSupported statuses, which both become Invalid.
                CertLogger.IsWrite(string.Format("Verify() Status: default-{0}, for file: {1}", status, path), source);
                return VerifyResult.Invalid;
            }
            catch (Exception exception)
            {
                CertLogger.IsWrite("Verify() Exception, Message: " + exception.Message + " for file: " + path, source);
                // An exception after the Add, for example from CreateFromSignedFile, removes and
                // disposes the stream. An exception before the Add finds nothing in the list.
                if (openFiles.Contains(fs))
                {
                    openFiles.Remove(fs);
                }
                if (fs != null)
                {
                    fs.Dispose();
                }
                return VerifyResult.Invalid;
            }
        }

        /// <summary>
        /// Checks only that the embedded signature is valid, with no key comparison and no
        /// VerifiedFiles entry. Like Verify, it keeps the stream in openFiles on a normal return.
        /// </summary>
        public static VerifyResult HasValidDigitalSignature(string path)
        {
            FileStream fs = null;
            try
            {
                fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
                SigStatusType status = WinTrust.VerifyEmbeddedSignature(path, "HasValidDigitalSignature");
                openFiles.Add(fs);
                switch (status)
                {
                    case SigStatusType.NotPresent:
                        CertLogger.IsWrite("HasValidDigitalSignature() Status: NotPresent, No signature for file: " + path, "HasValidDigitalSignature");
                        return VerifyResult.NoSignature;

                    case SigStatusType.Valid:
                        CertLogger.IsWrite("HasValidDigitalSignature() Status: Valid, for file: " + path, "HasValidDigitalSignature");
                        return VerifyResult.Valid;
                }
                CertLogger.IsWrite(string.Format("HasValidDigitalSignature() Status: default-{0}, for file: {1}", status, path), "HasValidDigitalSignature");
                return VerifyResult.Invalid;
            }
            catch (Exception exception)
            {
                CertLogger.IsWrite("HasValidDigitalSignature() Exception, Message: " + exception.Message + " for file: " + path, "HasValidDigitalSignature");
                if (openFiles.Contains(fs))
                {
                    openFiles.Remove(fs);
                }
                if (fs != null)
                {
                    fs.Dispose();
                }
                return VerifyResult.Invalid;
            }
        }

        public static VerifyResult VerifyIssuer(string file, string issuer)
        {
            try
            {
                // Here the stream is held only while checking and is disposed when the using block
                // ends; it is never added to openFiles.
                using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    SigStatusType status = WinTrust.VerifyEmbeddedSignature(file, "VerifyIssuer");
                    switch (status)
                    {
                        case SigStatusType.NotPresent:
                            return VerifyResult.NoSignature;

                        case SigStatusType.Valid:
                            {
                                X509Certificate certificate = X509Certificate.CreateFromSignedFile(file);
                                // GetIssuer is applied to certificate.Subject, so issuer is
                                // compared, ignoring case, with the CN of the signing
                                // certificate's subject. A null issuer never matches.
                                if (!GetIssuer(certificate.Subject).Equals(issuer, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    return VerifyResult.Invalid;
                                }
                                VerifiedFiles[file] = fs;
                                return VerifyResult.Valid;
                            }
                    }
                    return VerifyResult.Invalid;
                }
            }
            catch (Exception exception)
            {
                CertLogger.IsWrite("VerifyIssuer(file, issuer) Exception, Message: " + exception.Message + " for file: " + file + ", issuer: " + issuer, "VerifyIssuer");
                return VerifyResult.Invalid;
            }
        }

        /// <summary>
        /// Returns the subject CN through issuer instead of comparing it; issuer is set only on the
        /// Valid path.
        /// </summary>
        public static VerifyResult VerifyIssuer(string file, out string issuer)
        {
            issuer = string.Empty;
            try
            {
                using (FileStream fs = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    SigStatusType status = WinTrust.VerifyEmbeddedSignature(file, "VerifyIssuer");
                    switch (status)
                    {
                        case SigStatusType.NotPresent:
                            return VerifyResult.NoSignature;

                        case SigStatusType.Valid:
                            {
                                X509Certificate certificate = X509Certificate.CreateFromSignedFile(file);
                                issuer = GetIssuer(certificate.Subject);
                                VerifiedFiles[file] = fs;
                                return VerifyResult.Valid;
                            }
                    }
                    return VerifyResult.Invalid;
                }
            }
            catch (Exception exception)
            {
                // issuer here is either still empty or the value read before the exception.
                CertLogger.IsWrite("VerifyIssuer(file, out issuer) Exception, Message: " + exception.Message + " for file: " + file + ", issuer: " + issuer, "VerifyIssuer");
                return VerifyResult.Invalid;
            }
        }

        /// <summary>
        /// Returns a bool instead of throwing, and checks a fixed set of names rather than a
        /// manifest or a directory scan.
        /// </summary>
        public static bool VerifyForServiceStart()
        {
            string mainKey;
            try
            {
                string mainModuleFile = Process.GetCurrentProcess().MainModule.FileName;
                // Unlike VerifyAll, an unsigned or invalid main module falls through to return
                // false.
                if (Verify(mainModuleFile, "VerifyForServiceStart", null, out mainKey) == VerifyResult.Valid)
                {
                    // Seven fixed names in the base directory, each of which must verify against
                    // mainKey or SYVENOR_SMRKEY. Other files in the directory are not checked.
                    List<string> list = new List<string>();
                    list.Add("App.dll");
                    list.Add("Db.dll");
                    list.Add("LibShared.dll");
                    list.Add("LibWin.dll");
                    list.Add("Os.dll");
                    list.Add("SymDiagTables.dll");
                    list.Add("BrileRoShared.dll");
                    foreach (string fileName in list)
                    {
                        string fileKey;
                        if (Verify(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName), "VerifyForServiceStart", mainKey, out fileKey) != VerifyResult.Valid)
                        {
                            // The throw is caught by this method's own catch, so its only effect
                            // is a log entry before false is returned.
                            throw new DllVerifyException(Path.GetFileName(fileName), fileKey);
                        }
                    }
                    return true;
                }
            }
            catch (Exception exception)
            {
                CertLogger.IsWrite("VerifyForServiceStart() Exception, Message: " + exception.Message, "VerifyForServiceStart");
                return false;
            }
            return false;
        }

        private static string GetIssuer(string issuerString)
        {
            Match match = CertificateIssuerRegex.Match(issuerString);
            if (match.Success)
            {
                // Surrounding quotes are trimmed: a subject of "CN=\"A, B\", O=X" gives A, B. The
                // lazy group stops only at a ", O" sequence, so the comma inside the quotes does
                // not end it.
                return match.Groups["Issuer"].Value.Trim(new char[] { '"' });
            }
            // When no CN is followed by ", O", the result is an empty string.
            return string.Empty;
        }

        public enum VerifyResult
        {
            NoSignature,
            Invalid,
            Valid
        }

        /// <summary>
        /// VerifyEmbeddedSignature produces only NotPresent, Valid, NotSupported and Invalid from
        /// this set.
        /// </summary>
        private enum SigStatusType
        {
            NotChecked,
            ErrorDuringCheck,
            NotPresent,
            Invalid,
            Valid,
            NotSupported
        }

        /// <summary>
        /// Sequential layout keeps the fields in this order for marshaling into the native
        /// catalog-info structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WintrustCatalogInfo
        {
            internal int cbStructSize;
            internal int CatalogVersion;
            internal IntPtr pCatalogFilePath;
            internal IntPtr pMemberTag;
            internal IntPtr pMemberFilePath;
            internal IntPtr hMemberFile;
            internal IntPtr pCalculatedFileHash;
            internal int CalculatedFileHashSize;
            internal IntPtr CatalogContext;
            internal WintrustCatalogInfo(string catalogFile, string memberFilePath, string hash)
            {
                // Assigning a new value first zeroes every field, so fields not set below start at
                // zero.
                this = new DllVerify.WintrustCatalogInfo();
                this.cbStructSize = Marshal.SizeOf(typeof(DllVerify.WintrustCatalogInfo));
                this.hMemberFile = DllVerify.WinTrust.INVALID_HANDLE_VALUE;
                // The three strings are allocated in unmanaged memory, or left zero when null, and
                // are freed by Cleanup.
                this.pCatalogFilePath = DllVerify.WinTrustData.AllocString(catalogFile);
                this.pMemberFilePath = DllVerify.WinTrustData.AllocString(memberFilePath);
                this.pMemberTag = DllVerify.WinTrustData.AllocString(hash);
                this.pCalculatedFileHash = IntPtr.Zero;
                this.CalculatedFileHashSize = 0;
                this.CatalogContext = IntPtr.Zero;
            }

            internal IntPtr MarshalOut()
            {
                DllVerify.WinTrustData.n_alloc += 1L;
                IntPtr destination = Marshal.AllocHGlobal(Marshal.SizeOf(this));
                // false is passed because the destination is freshly allocated memory with no old
                // contents to release. The caller owns the returned block and frees it through
                // WinTrustData.Dispose.
                Marshal.StructureToPtr(this, destination, false);
                return destination;
            }

            internal static void Cleanup(IntPtr p)
            {
                // Reads the marshaled copy back to find the string pointers. Only the strings are
                // freed here; the block p itself is freed by the caller.
                DllVerify.WintrustCatalogInfo info = (DllVerify.WintrustCatalogInfo)Marshal.PtrToStructure(p, typeof(DllVerify.WintrustCatalogInfo));
                DllVerify.WinTrustData.Deallocate(info.pCatalogFilePath);
                DllVerify.WinTrustData.Deallocate(info.pMemberFilePath);
                DllVerify.WinTrustData.Deallocate(info.pMemberTag);
            }
        }

        private struct WinTrustFileInfo
        {
            private int StructSize;
            private IntPtr pszFilePath;
            private IntPtr hFile;
            private IntPtr pgKnownSubject;
            [SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
            internal IntPtr MarshalOut()
            {
                DllVerify.WinTrustData.n_alloc += 1L;
                IntPtr destination = Marshal.AllocHGlobal(Marshal.SizeOf(this));
                Marshal.StructureToPtr(this, destination, false);
                return destination;
            }

            [SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
            internal IntPtr MarshalOut(string filename)
            {
                // Sets the size and a freshly allocated path before copying. The path is allocated
                // directly rather than through AllocString, so n_alloc does not count it.
                this.StructSize = Marshal.SizeOf(typeof(DllVerify.WinTrustFileInfo));
                this.pszFilePath = Marshal.StringToHGlobalUni(filename);
                return this.MarshalOut();
            }

            internal static void Cleanup(IntPtr p)
            {
                DllVerify.WinTrustFileInfo info = (DllVerify.WinTrustFileInfo)Marshal.PtrToStructure(p, typeof(DllVerify.WinTrustFileInfo));
                // Frees only the path string; hFile and pgKnownSubject are left zero by this type
                // and need no cleanup.
                if (info.pszFilePath != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(info.pszFilePath);
                }
            }
        }

        private class DllVerifiedAssembly : VerifiedAssembly
        {
            /// <summary>
            /// Caches each path that passed. DllVerify.Verify throws on failure before the entry is
            /// written, so a failing path is checked again next time. Keys use the default
            /// case-sensitive comparer.
            /// </summary>
            private static Dictionary<string, bool> VerifiedPaths = new Dictionary<string, bool>();

            public static void Create()
            {
                VerifiedAssembly.Current = new DllVerify.DllVerifiedAssembly();
            }

            protected override void Verify(string path, string source)
            {
                if (!VerifiedPaths.ContainsKey(path))
                {
                    DllVerify.Verify(path, source);
                    VerifiedPaths[path] = true;
                }
            }
        }

        [Flags]
        private enum WinTrustDataProvFlags : uint
        {
            CacheOnlyUrlRetrieval = 0x1000,
            DisableMD2andMD4 = 0x2000,
            HashOnlyFlag = 0x200,
            LifetimeSigningFlag = 0x800,
            NoIe4ChainFlag = 2,
            NoPolicyUsageFlag = 4,
            RevocationCheckChain = 0x40,
            RevocationCheckChainExcludeRoot = 0x80,
            RevocationCheckEndCert = 0x20,
            RevocationCheckNone = 0x10,
            SaferFlag = 0x100,
            UseDefaultOsverCheck = 0x400,
            UseIe4TrustFlag = 1
        }

        private partial class WinTrustData : IDisposable
        {
            /// <summary>
            /// Passed by reference to WinVerifyTrust, so its layout is what the native call reads.
            /// </summary>
            public WinTrustData.WINTRUST_DATA data;
            /// <summary>
            /// Count unmanaged allocations and frees made by these helpers.
            /// </summary>
            internal static long n_alloc;
            internal static long n_dispose;

            private WinTrustData(DllVerify.WinTrustDataChoice union_choice, IntPtr union_ptr)
            {
                this.data = WinTrustData.WINTRUST_DATA.Create(union_choice, union_ptr);
                // The MD2/MD4 flag is added for OS version 7 or later, 6.2 or later, or 6.1 with a
                // non-empty service pack. For example, 6.1 with no service pack and 6.0 leave it
                // unset.
                if ((Environment.OSVersion.Version.Major > 6) || ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor > 1)) || ((Environment.OSVersion.Version.Major == 6) && (Environment.OSVersion.Version.Minor == 1) && !string.IsNullOrEmpty(Environment.OSVersion.ServicePack)))
                {
                    this.data.ProvFlags |= WinTrustDataProvFlags.DisableMD2andMD4;
                }
            }

            internal WinTrustData(WintrustCatalogInfo wci) : this(WinTrustDataChoice.Catalog, wci.MarshalOut())
            {
                this.data.StateAction = DllVerify.WinTrustDataStateAction.Verify;
                this.data.RevocationChecks = WinTrustDataRevocationChecks.WholeChain;
                // Clearing ProvFlags discards both the defaults from Create and any flag added by
                // the private constructor.
                this.data.ProvFlags = 0;
                this.data.URLReference = IntPtr.Zero;
                this.data.PolicyCallbackData = IntPtr.Zero;
                this.data.SIPClientData = IntPtr.Zero;
                this.data.StateData = IntPtr.Zero;
            }

            internal static IntPtr AllocString(string s)
            {
                // A null input yields a zero pointer and is not counted.
                if (s == null)
                {
                    return IntPtr.Zero;
                }
                WinTrustData.n_alloc += 1L;
                return Marshal.StringToHGlobalUni(s);
            }

            internal static void Deallocate(IntPtr p)
            {
                if (p != IntPtr.Zero)
                {
                    WinTrustData.n_dispose += 1L;
                    Marshal.FreeHGlobal(p);
                }
            }

            public void Dispose()
            {
                // Zeroing UnionDataPtr afterwards makes a second call a no-op. This matters
                // because the finalizer calls Dispose again after an explicit Dispose.
                if (this.data.UnionDataPtr != IntPtr.Zero)
                {
                    // File and Catalog blocks have inner strings to free first; for any other
                    // choice, only the outer block is freed.
                    switch (this.data.UnionChoice)
                    {
                        case DllVerify.WinTrustDataChoice.File:
                            DllVerify.WinTrustFileInfo.Cleanup(this.data.UnionDataPtr);
                            break;

                        case DllVerify.WinTrustDataChoice.Catalog:
                            DllVerify.WintrustCatalogInfo.Cleanup(this.data.UnionDataPtr);
                            break;
                    }
                    WinTrustData.n_dispose += 1L;
                    Marshal.FreeHGlobal(this.data.UnionDataPtr);
                    this.data.UnionDataPtr = IntPtr.Zero;
                }
            }

            ~WinTrustData()
            {
                this.Dispose();
            }

            /// <summary>
            /// Field order and sequential layout must match the native WINTRUST_DATA, and
            /// StructSize carries its marshaled size.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
            internal struct WINTRUST_DATA
            {
                internal int StructSize;
                internal IntPtr PolicyCallbackData;
                internal IntPtr SIPClientData;
                internal WinTrustDataUIChoice UIChoice;
                internal DllVerify.WinTrustDataRevocationChecks RevocationChecks;
                internal DllVerify.WinTrustDataChoice UnionChoice;
                internal IntPtr UnionDataPtr;
                internal WinTrustDataStateAction StateAction;
                internal IntPtr StateData;
                internal IntPtr URLReference;
                internal WinTrustDataProvFlags ProvFlags;
                internal WinTrustDataUIContext UIContext;
                [SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
                internal static DllVerify.WinTrustData.WINTRUST_DATA Create(DllVerify.WinTrustDataChoice union_choice, IntPtr union_ptr)
                {
                    DllVerify.WinTrustData.WINTRUST_DATA wintrust_data = new DllVerify.WinTrustData.WINTRUST_DATA();
                    wintrust_data.StructSize = Marshal.SizeOf(typeof(DllVerify.WinTrustData.WINTRUST_DATA));
                    wintrust_data.UIChoice = DllVerify.WinTrustDataUIChoice.None;
                    wintrust_data.RevocationChecks = DllVerify.WinTrustDataRevocationChecks.None;
                    wintrust_data.UnionChoice = union_choice;
                    wintrust_data.UnionDataPtr = union_ptr;
                    wintrust_data.StateAction = DllVerify.WinTrustDataStateAction.Ignore;
                    // The defaults are no UI, no revocation checking and URL retrieval from cache
                    // only; the catalog constructor then overrides several of them.
                    wintrust_data.ProvFlags = DllVerify.WinTrustDataProvFlags.RevocationCheckNone | DllVerify.WinTrustDataProvFlags.CacheOnlyUrlRetrieval;
                    wintrust_data.UIContext = DllVerify.WinTrustDataUIContext.Execute;
                    return wintrust_data;
                }
            }
        }

        private enum WinTrustDataChoice : uint
        {
            Blob = 3,
            Catalog = 2,
            Certificate = 5,
            File = 1,
            Signer = 4
        }

        private enum WinTrustDataRevocationChecks : uint
        {
            None,
            WholeChain
        }

        private enum WinTrustDataStateAction : uint
        {
            Ignore,
            Verify,
            Close,
            AutoCache,
            AutoCacheFlush
        }

        private enum WinTrustDataUIChoice : uint
        {
            All = 1,
            None = 2,
            NoBad = 3,
            NoGood = 4
        }

        private enum WinTrustDataUIContext : uint
        {
            Execute,
            Install
        }

        private sealed class WinTrust
        {
            /// <summary>
            /// Passed as the window handle to WinVerifyTrust, which signals that no interactive
            /// user is present.
            /// </summary>
            internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
            private const string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";

            private WinTrust() { }

            [DllImport("wintrust.dll", CharSet=CharSet.Unicode, ExactSpelling=true, SetLastError=false)]
            private static extern DllVerify.WinTrust.WinVerifyTrustResult WinVerifyTrust([In] IntPtr hwnd, [In, MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, [In] ref DllVerify.WinTrustData.WINTRUST_DATA pWVTData);

            public static DllVerify.SigStatusType VerifyEmbeddedSignature(string fileName, string source)
            {
                DllVerify.WinTrustData data = new DllVerify.WinTrustData(fileName);
                Guid pgActionID = new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2);
                // The native call validates the whole embedded signature, including certificate
                // chain trust. Dispose follows immediately; if the call throws, cleanup is left to
                // the finalizer.
                DllVerify.WinTrust.WinVerifyTrustResult result = WinVerifyTrust(INVALID_HANDLE_VALUE, pgActionID, ref data.data);
                data.Dispose();
                // For FileNotSigned, the int cast logs decimal -2146762496 and hex 800b0100.
                CertLogger.IsWrite(string.Format("VerifyEmbeddedSignature(fileName) WinVerifyTrust returned: decimal: {0}, hex: 0x{1}, string: {2} for {3}", new object[] { (int)result, Convert.ToString((int)result, 0x10), result, fileName }), source);
                switch (result)
                {
                    case DllVerify.WinTrust.WinVerifyTrustResult.Success:
                        return SigStatusType.Valid;

                    case DllVerify.WinTrust.WinVerifyTrustResult.SubjectFormUnknown:
                        return SigStatusType.NotSupported;

                    case DllVerify.WinTrust.WinVerifyTrustResult.FileNotSigned:
                        return SigStatusType.NotPresent;
                }
                // Every other result, such as an expired, revoked, untrusted or corrupt signature,
                // or an unlisted code, becomes Invalid.
                return SigStatusType.Invalid;
            }

            /// <summary>
            /// The uint backing holds the high-bit result codes exactly; the log casts them to int.
            /// </summary>
            private enum WinVerifyTrustResult : uint
            {
                ActionUnknown = 0x800b0002,
                FileNotSigned = 0x800b0100,
                ProviderUnknown = 0x800b0001,
                SignatureOrFileCorrupt = 0x80096010,
                Success = 0,
                SubjectCertificateRevoked = 0x800b010c,
                SubjectCertExpired = 0x800b0101,
                SubjectExplicitlyDistrusted = 0x800b0111,
                SubjectFormUnknown = 0x800b0003,
                SubjectNotTrusted = 0x800b0004,
                TimeStampNotVerified = 0x80096005
            }
        }
    }
}
