/*
 * Declares the product-to-folder map table and reads back the rows that point at a folder.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A product's folder: Name is the product, DirId the FsDirectories UID of the folder.</summary>
    public class FsRegMap : Table<FsRegMap>, IGetMissingDirXRef<FsRegMap>
    {
        public static readonly Field Name_LTH = F<string>("Name_LTH");
        public static readonly Field DirId_LTH = F<long>("DirId_LTH");

        public string Name { get; set; }
        public long DirId { get; set; }

        public List<FsRegMap> LookupMissingDirXRefList(Db db)
        {
            var sql = new Sql<FsRegMap>(db);
            // Only rows whose DirId is above 0 are returned; ReadRows fills Name and DirId from
            // the two listed columns, in that order.
            sql.Where.And(DirId_LTH, SqlWhere.Operator.Greater, 0);
            return ReadRows(sql, r => new FsRegMap { Name = r[0] as string, DirId = SdConvert.ChangeType<long>(r[1]) }, Name_LTH, DirId_LTH);
        }
    }
}
