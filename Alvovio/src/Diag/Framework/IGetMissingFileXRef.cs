using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    /// <summary>A table whose rows refer to a collected file by its UID (FileId).</summary>
    public interface IGetMissingFileXRef<T> : IGetMissingXRef<T> where T : TableRow
    {
        long FileId { get; }

        /// <summary>The rows that refer to a file.</summary>
        List<T> LookupMissingFileXRefList(Db db);
    }
}
