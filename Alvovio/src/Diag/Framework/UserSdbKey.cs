using System;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// The key of a report's encrypted data: the key and IV (base64) that the key service returned
    /// for the report. Nothing here makes a key; without the service's answer there is none.
    /// </summary>
    public class UserSdbKey
    {
        /// <summary>The DbVar naming the report's key at the key service.</summary>
        public const string KeyIdVar = "UserSdbKeyId";

        public bool HasTriedConnection { get; set; }
        public ISecureString Key { get; set; }
        public ISecureString IV { get; set; }

        /// <summary>True when the service's key and IV are an AES key (16, 24 or 32 bytes) and a 16-byte IV.</summary>
        public bool IsValid
        {
            get
            {
                byte[] key = Decode(Key), iv = Decode(IV);
                return key != null && (key.Length == 16 || key.Length == 24 || key.Length == 32) && iv != null && iv.Length == 16;
            }
        }

        /// <summary>True when the report holds encrypted contents.</summary>
        public bool IsDecryptable(Db db)
        {
            var blobs = new Sql<BlobTbl>(db);
            blobs.AddField(BlobTbl.RowId);
            blobs.Where.And(BlobTbl.IsEncrypted_LTH, SqlWhere.Operator.Equals, true);
            var files = new Sql<FsFiles>(db);
            files.AddField(FsFiles.RowId);
            files.Where.And(FsFiles.IsEncrypted_LTH, SqlWhere.Operator.Equals, true);
            return blobs.ExecuteRows(1).Rows.Count > 0 || files.ExecuteRows(1).Rows.Count > 0;
        }

        /// <summary>The report's key id as the last part of the service's address; throws when the report names none.</summary>
        public string GetUrlParameters(Db db)
        {
            string id = DbVar.Get<string>(db, KeyIdVar);
            if (string.IsNullOrEmpty(id))
                throw new InvalidOperationException("The report names no decryption key.");
            return Uri.EscapeDataString(id);
        }

        internal static byte[] Decode(ISecureString value)
        {
            string text = value == null ? null : value.GetStringInsecure();
            if (string.IsNullOrEmpty(text)) return null;
            try
            {
                return Convert.FromBase64String(text);
            }
            catch (FormatException)
            {
                return null;
            }
        }
    }
}
