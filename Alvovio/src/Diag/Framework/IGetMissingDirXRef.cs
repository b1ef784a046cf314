using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>A table whose rows refer to a collected folder by its UID (DirId).</summary>
    public interface IGetMissingDirXRef<T> : IGetMissingXRef<T> where T : TableRow
    {
        long DirId { get; }

        /// <summary>The rows that refer to a folder.</summary>
        List<T> LookupMissingDirXRefList(Db db);
    }
}
