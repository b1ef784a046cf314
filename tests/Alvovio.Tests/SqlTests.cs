/*
 * Checks the query builder against a new database file at a unique temp path. xUnit creates a
 * fresh SqlTests instance for each test, so each test starts empty, and Dispose closes and deletes
 * the file. Statements are built through Sql<T> with AddField, Where, Join and AddOrderBy, then
 * run by Insert, Update, ExecuteScalar or ExecuteRows. The tests cover row ids, values stored as
 * data, row selection, error types, nested transactions and the group lookup.
 */
using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Xunit;

namespace Alvovio.Tests
{
    public class SqlTests : IDisposable
    {
        private readonly string _Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdb");
        private readonly Db _Db;

        public SqlTests()
        {
            _Db = new Db(_Path);
        }

        public void Dispose()
        {
            _Db.Dispose();
            File.Delete(_Path);
        }

        /// <summary>
        /// Returns what Insert returns; the assertions use it as the new row's id.
        /// </summary>
        private long AddVar(string name, string value)
        {
            var sql = new Sql<DbVarTbl>(_Db);
            sql.AddField(DbVarTbl.Name_LTH, name);
            sql.AddField(DbVarTbl.Value_LTH, value);
            return sql.Insert();
        }

        [Fact]
        public void InsertCreatesTheTableAndValuesStayData()
        {
            // The quote and SQL text must come back verbatim, and the second insert must still
            // succeed. That shows the value was stored as data and the table survived.
            long first = AddVar("a", "x'); DROP TABLE DbVarTbl; --");
            long second = AddVar("b", "2");
            // Ids are consecutive: if the first is 1, the second is 2.
            Assert.Equal(first + 1, second);

            var sql = new Sql<DbVarTbl>(_Db);
            sql.AddField(DbVarTbl.Value_LTH);
            sql.Where.And(DbVarTbl.Name_LTH, SqlWhere.Operator.Equals, "a");
            Assert.Equal("x'); DROP TABLE DbVarTbl; --", sql.ExecuteScalar());
        }

        [Fact]
        public void UpdateChangesOnlyTheRowsWhereSelects()
        {
            AddVar("a", "1");
            AddVar("b", "1");
            var update = new Sql<DbVarTbl>(_Db);
            update.AddField(DbVarTbl.Value_LTH, "2");
            // "b OR c" matches only b because c was never added, so Update reports 1 changed row
            // and "a" keeps "1".
            update.Where.And(DbVarTbl.Name_LTH, SqlWhere.Operator.Equals, "b").Or(DbVarTbl.Name_LTH, SqlWhere.Operator.Equals, "c");
            Assert.Equal(1, update.Update());
            Assert.Equal("1", DbVar.Get<string>(_Db, "a"));
            Assert.Equal("2", DbVar.Get<string>(_Db, "b"));
        }

        [Fact]
        public void JoinAndCaseInsensitiveOrder()
        {
            // "b\x" is inserted before "A\y", so a result led by "A\y" comes from the ORDER BY,
            // not from insertion order.
            foreach (var path in new[] { "b\\x", "A\\y" })
            {
                var view = new Sql<SdViewTbl>(_Db);
                view.AddField(SdViewTbl.DisplayedBy, "SdvData.Grid");
                var row = new Sql<SdViewPathTbl>(_Db);
                row.AddField(SdViewPathTbl.Path, path);
                // The id returned by the view insert becomes this path's foreign key, which the
                // join below follows.
                row.AddField(SdViewPathTbl.ViewRowIdFK, view.Insert());
                row.Insert();
            }
            var sql = new Sql<SdViewPathTbl>(_Db);
            sql.AddFields(SdViewPathTbl.Path, SdViewTbl.DisplayedBy);
            sql.Join(SqlInst.JoinType.Inner, SdViewTbl.RowId, SdViewPathTbl.ViewRowIdFK);
            sql.AddOrderBy(SdViewPathTbl.Path, SqlInst.OrderBy.AscendCaseIns);
            var rows = sql.ExecuteRows().Rows;
            Assert.Equal(2, rows.Count);
            Assert.Equal("A\\y", rows[0][0]);
            // Column 1 comes from SdViewTbl through the join, not from SdViewPathTbl.
            Assert.Equal("SdvData.Grid", rows[1][1]);
        }

        [Fact]
        public void FailuresThrowDbException()
        {
            // An unknown table and a null database must both surface as DbException, not as
            // another exception type.
            Assert.Throws<DbException>(() => new Sql(_Db, "NoSuchTable").ExecuteRows());
            Assert.Throws<DbException>(() => new Sql<DbVarTbl>(null).Insert());
        }

        [Fact]
        public void TransactionsNestAndCommitAtTheOutermostEnd()
        {
            // Two begins need two ends; after only the first end, a second connection cannot yet
            // see the DbVarTbl created inside the transaction.
            Sql.TransactionBegin(_Db);
            Sql.TransactionBegin(_Db);
            AddVar("a", "1");
            Sql.TransactionEnd(_Db);
            using (var other = new Db(_Path))
                Assert.Throws<DbException>(() => new Sql(other, "DbVarTbl").ExecuteRows());
            Sql.TransactionEnd(_Db);
            using (var other = new Db(_Path))
                Assert.Equal(1, new Sql(other, "DbVarTbl").ExecuteRows().Rows.Count);
        }

        [Fact]
        public void InListsAndAKeyInTwoGroupsIsListedOnce()
        {
            // Key 42 belongs to three groups, two of them queried together; it must appear once,
            // and an unknown group yields nothing.
            var key = new Sql<RegistryKeyTbl>(_Db);
            key.AddField(RegistryKeyTbl.UID, 42L);
            key.AddField(RegistryKeyTbl.Name_LTH, "Run");
            key.Insert();
            foreach (string group in new[] { "Startup", "Autoruns", "Other" })
            {
                var member = new Sql<SdGroupsTbl>(_Db);
                member.AddField(SdGroupsTbl.Group_LTH, group);
                // The enum is cast to int before it is stored.
                member.AddField(SdGroupsTbl.TypeI_LTHD, (int)SdGroupsTbl.ItemType.RegKey);
                member.AddField(SdGroupsTbl.ItemUID_LTH, 42L);
                member.Insert();
            }
            var keys = Diag.Os.StRegKey.LookupItemsInGroup(_Db, new[] { "Startup", "Autoruns" });
            Assert.Equal(42L, Assert.Single(keys).UID);
            Assert.Empty(Diag.Os.StRegKey.LookupItemsInGroup(_Db, new[] { "None" }));
        }
    }
}
