using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC
{
    /// <summary>Reads the stored contents of a collected file back, through its TextFileTransform copies.</summary>
    public static class TextFileCollector
    {
        /// <summary>
        /// The contents of file file_uid (format Html: its HTML copy): the copy of the first of
        /// preferred_transforms the report holds (such as ReplaceNuls, the collector's copy of ANSI
        /// text in Unicode), else the contents as stored. transform tells which copy was taken
        /// (Original for the stored contents), null when the file has none; a null result with a
        /// transform means that copy's data is missing.
        /// </summary>
        public static Blob GetFileData(Db db, long file_uid, out TextFileTransform.Transform? transform, FormatType format, TextFileTransform.Transform[] preferred_transforms)
        {
            transform = null;
            var sql = new Sql<FsFiles>(db);
            sql.AddField(format.HasFlag(FormatType.Html) ? FsFiles.ContentsHtml : FsFiles.Contents_LTH);
            sql.Where.And(FsFiles.UID, SqlWhere.Operator.Equals, file_uid);
            DataRowCollection rows = sql.ExecuteRows(1).Rows;
            long blob_id = rows.Count == 0 ? 0 : SdConvert.ChangeType<long>(rows[0][0]);
            if (blob_id <= 0)
                return null;

            foreach (TextFileTransform.Transform type in preferred_transforms ?? new TextFileTransform.Transform[0])
            {
                TextFileTransform tft = TextFileTransform.Lookup(db, blob_id, type);
                if (tft != null)
                {
                    transform = type;
                    return Blob.GetBlob(db, tft.TransformedBlobId);
                }
            }

            transform = TextFileTransform.Transform.Original;
            return Blob.GetBlob(db, blob_id);
        }
    }
}
