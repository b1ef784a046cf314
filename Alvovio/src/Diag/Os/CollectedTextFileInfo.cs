/*
 * Reads back the files whose contents the report holds as a blob (Contents_LTH above zero) and
 * pairs each one with the product and description text from its version rows. Both lookups build a
 * file list and pass it to Read. Read loads all FsFileVersion rows in one query, indexes them by
 * file UID, and joins the non-empty values of each file with "; ".
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    /// <summary>A file whose contents the report holds as text (a contents blob), with the products and descriptions its version rows (FsFileVersion) give.</summary>
    public class CollectedTextFileInfo
    {
        private CollectedTextFileInfo(IFileInfo file)
        {
            FileEntry = file;
        }

        public IFileInfo FileEntry { get; private set; }
        public string ProductsText { get; private set; }
        public string DescriptionsText { get; private set; }

        public static List<CollectedTextFileInfo> LookupAll(Db db)
        {
            return Read(db, FileInfo.LookupWithConditions(db, new SqlWhere().And(FsFiles.Contents_LTH, SqlWhere.Operator.Greater, 0)));
        }

        /// <summary>The text files put in any of groups (SdGroupsTbl).</summary>
        public static List<CollectedTextFileInfo> LookupAllInGroups(Db db, IEnumerable<string> groups)
        {
            var sql = new Sql<SdGroupsTbl>(db);
            sql.AddField(SdGroupsTbl.ItemUID_LTH);
            sql.Where.And(SdGroupsTbl.TypeI_LTHD, SqlWhere.Operator.Equals, SdGroupsTbl.ItemType.File).And(SdGroupsTbl.Group_LTH, SqlWhere.Operator.In, groups);
            // Gets the item UIDs of the File-type group entries in any of groups; the values stay
            // as raw column objects for the IN condition.
            var uids = sql.ExecuteRows().Rows.Cast<DataRow>().Select(r => r[0]).ToList();
            // Keeps only the grouped files that also have a contents blob.
            return Read(db, FileInfo.LookupWithConditions(db, new SqlWhere().And(FsFiles.Contents_LTH, SqlWhere.Operator.Greater, 0).And(FsFiles.UID, SqlWhere.Operator.In, uids)));
        }

        private static List<CollectedTextFileInfo> Read(Db db, List<IFileInfo> files)
        {
            var sql = new Sql<FsFileVersion>(db);
            sql.AddFields(FsFileVersion.FileUIDFK, FsFileVersion.ProductName_LTH, FsFileVersion.FileDescription_LTH);
            // Each key is the converted file UID. Looking up a UID that has no rows yields an
            // empty sequence, so such a file gets empty strings rather than an error.
            var versions = sql.ExecuteRows().Rows.Cast<DataRow>().ToLookup(r => SdConvert.ChangeType<long>(r[0]));
            // For example, version rows with the products "Tool" and "" and the descriptions
            // "Main" and "Helper" give ProductsText "Tool" and DescriptionsText "Main; Helper".
            return files.Select(f => new CollectedTextFileInfo(f)
            {
                ProductsText = string.Join("; ", versions[f.UID].Select(r => r[1] as string).Where(s => !string.IsNullOrEmpty(s))),
                DescriptionsText = string.Join("; ", versions[f.UID].Select(r => r[2] as string).Where(s => !string.IsNullOrEmpty(s)))
            }).ToList();
        }
    }
}
