using System.Collections.Generic;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    /// <summary>A Windows service: its name, its image file (ServiceFile) and that file's FsFiles UID (FileId).</summary>
    public class Service : Table<Service>, IGetMissingFileXRef<Service>
    {
        public static readonly Field ServiceName_LTH = F<string>("ServiceName_LTH");
        public static readonly Field ServiceFile_LTH = F<string>("ServiceFile_LTH");
        public static readonly Field FileId_LTH = F<long>("FileId_LTH");

        public string ServiceName { get; set; }
        public string ServiceFile { get; set; }
        public long FileId { get; set; }

        /// <summary>The service of that name (any case); when there is none, null, or a DbException with throwIfMissing.</summary>
        public static Service Lookup(Db db, string serviceName, bool throwIfMissing)
        {
            var sql = new Sql<Service>(db);
            sql.Where.And(ServiceName_LTH, SqlWhere.Operator.Like, serviceName);
            List<Service> found = Read(sql);
            if (found.Count == 0 && throwIfMissing) throw new DbException("No service " + serviceName);
            return found.Count == 0 ? null : found[0];
        }

        public List<Service> LookupMissingFileXRefList(Db db)
        {
            var sql = new Sql<Service>(db);
            sql.Where.And(FileId_LTH, SqlWhere.Operator.Greater, 0);
            return Read(sql);
        }

        private static List<Service> Read(Sql sql)
        {
            return ReadRows(sql, r => new Service { ServiceName = r[0] as string, ServiceFile = r[1] as string, FileId = SdConvert.ChangeType<long>(r[2]) }, ServiceName_LTH, ServiceFile_LTH, FileId_LTH);
        }
    }
}
