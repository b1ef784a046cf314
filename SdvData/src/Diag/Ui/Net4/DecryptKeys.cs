/*
 * Fetches the key and IV for the user's database from a DecryptSource and stores them on its
 * UserSdbKey as SdSecureString values. The source is held in a static field: DecryptSource.Create
 * makes it on first need, and SetDecryptSource can replace it. IsDecryptionKeyValid runs a single
 * fetch lazily on its first read and then reports the stored key's validity.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.DC.Nix;

namespace Alvovio.Diag.Ui.Net4
{
    public class DecryptKeys
    {
        private Help.Globals.UserSdb _userSdb;
        private const string KeyDecryptServer = "https://decrypt-service.example";
        private static DecryptSource _decryptSource = null;

        internal class Decryption
        {
            public string Key { get; set; }
            public string IV { get; set; }
        }

        internal static DecryptSource GetDecryptSource()
        {
            return _decryptSource ?? (_decryptSource = DecryptSource.Create());
        }

        internal static void SetDecryptSource(DecryptSource decryptSource)
        {
            _decryptSource = decryptSource;
        }

        

        public DecryptKeys(Help.Globals.UserSdb userSdb)
        {
            _userSdb = userSdb;
        }

        /// <summary>
        /// Returns false at once when decryption is disabled. Otherwise the first read after
        /// HasTriedConnection was cleared makes one fetch that does not throw. Later reads only
        /// report IsValid, so a failed fetch is not repeated until the flag is cleared again.
        /// </summary>
        public static bool IsDecryptionKeyValid
        {
            get
            {
                if (EncryptedData.IsDisabled)
                {
                    return false;
                }
                if (Help.Globals.UserSdb.Current.Sdb.UserSdbKey.HasTriedConnection == false)
                {

                    new DecryptKeys(Help.Globals.UserSdb.Current).Decrypt(false, GetDecryptSource());
                }
                return Help.Globals.UserSdb.Current.Sdb.UserSdbKey.IsValid;
            }
        }

        /// <summary>
        /// Initiates the decrypt 
        /// </summary>
        internal void Decrypt(bool isExceptionThrown, DecryptSource decryptSource)
        {
            // The flag is set before the attempt, so a failed attempt still counts as tried.
            _userSdb.Sdb.UserSdbKey.HasTriedConnection = true;

            try
            {
                using (var db = _userSdb.OpenDb())
                {
                    // URL parameters are built from the open database and the source performs the
                    // fetch; a null result leaves any existing key and IV untouched.
                    var urlParameters = _userSdb.Sdb.UserSdbKey.GetUrlParameters(db);

                    var result = decryptSource.GetDecryption(urlParameters);

                    if (result != null)
                    {
                        // The result's plain-text Key and IV are nulled once each has been copied
                        // into an SdSecureString.
                        _userSdb.Sdb.UserSdbKey.Key = new SdSecureString(result.Key);
                        result.Key = null;
                        _userSdb.Sdb.UserSdbKey.IV = new SdSecureString(result.IV);
                        result.IV = null;
                    }
                }
            }
            catch (Exception)
            {
                // Failures are swallowed unless the caller asks for them; IsDecryptionKeyValid
                // does not ask.
                if (isExceptionThrown)
                {
                    throw;
                }
            }
        }
    }
}
