using System;
using System.Security.Cryptography;
using System.Text;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// The cipher of a report's encrypted data: AES (CBC, PKCS7 padding) keyed by the key and IV the
    /// key service returned (UserSdbKey). Encrypted text is the base64 of the cipher bytes of its
    /// UTF-8 form.
    /// </summary>
    public static class UserSdbEncryption
    {
        /// <summary>Throws when the key is not valid or the data was not encrypted with it.</summary>
        public static byte[] DecryptAsBytes(byte[] data, UserSdbKey key)
        {
            if (key == null || !key.IsValid)
                throw new InvalidOperationException("No valid decryption key.");
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(UserSdbKey.Decode(key.Key), UserSdbKey.Decode(key.IV)))
                return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// The plain text of an encrypted text; a value that is not base64 cipher text of this key
        /// (such as an empty or unencrypted cell) is given back as it is.
        /// </summary>
        public static string Decrypt(string text, UserSdbKey key)
        {
            if (string.IsNullOrEmpty(text) || key == null || !key.IsValid)
                return text;
            byte[] data;
            try
            {
                data = Convert.FromBase64String(text.Trim());
            }
            catch (FormatException)
            {
                return text;
            }
            // Cipher text is whole blocks.
            if (data.Length == 0 || data.Length % 16 != 0)
                return text;
            try
            {
                return new UTF8Encoding(false).GetString(DecryptAsBytes(data, key));
            }
            catch (CryptographicException)
            {
                return text;
            }
        }
    }
}
