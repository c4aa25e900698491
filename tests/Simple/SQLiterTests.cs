/*
 * Runs SQLiter against a real database file whose schema is registered with SetSchema before the
 * file is first opened, so the table exists in the new file. The first test exercises ExeSql,
 * GetScalar, GetRow, GetField and GetArray, with plain text and with SQLQuery parameters, then
 * reopens the file to confirm the rows stayed. The second test shows that a failing statement in a
 * batch undoes the earlier insert and raises an exception whose message names ExeSql.
 */
using System;
using System.IO;
using Simple.DB;
using Xunit;

namespace Tests.Simple
{
    /// <summary>S3：SQLiter 在真实文件上的五种调用；新文件按登记的结构建表。</summary>
    public class SQLiterTests
    {
        [Fact]
        public void FiveCallsOnNewFileWithSchema()
        {
            using (var dir = new TempDir())
            {
                var file = dir.File("data.db");
                SQLiter.SetSchema(file, "CREATE TABLE t (id INTEGER PRIMARY KEY, name TEXT, at DATETIME);");
                using (var db = new SQLiter(file) { KeepConnect = true })
                {
                    // ExeSql returns the rows affected across both statements, 1 + 1 = 2.
                    Assert.Equal(2, db.ExeSql("INSERT INTO t VALUES (1, 'a', '2024-05-06T07:08:09'); INSERT INTO t VALUES (2, 'b', NULL);"));
                    // Convert.ToInt64 accepts whichever numeric type GetScalar returns for COUNT.
                    Assert.Equal(2L, Convert.ToInt64(db.GetScalar("SELECT COUNT(*) FROM t")));
                    var row = db.GetRow("SELECT id, name, at FROM t WHERE id=1");
                    Assert.Equal("a", row[1]);
                    // The text stored in the DATETIME column comes back as a DateTime.
                    Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 9), (DateTime)row[2]);
                    // When no row matches, GetRow gives null rather than an empty array.
                    Assert.Null(db.GetRow("SELECT id FROM t WHERE id=9"));
                    Assert.Equal(new object[] { "a", "b" }, db.GetField("SELECT name FROM t ORDER BY id"));
                    var all = db.GetArray("SELECT id, at FROM t ORDER BY id");
                    Assert.Equal(2, all.Count);
                    // A NULL column in GetArray rows is DBNull.Value, not null.
                    Assert.Equal(DBNull.Value, all[1][1]);
                    var insert = new SQLQuery("INSERT INTO t (id, name) VALUES (@id, @name);");
                    // The quote in the name is passed as a parameter value, so the SQL text needs
                    // no escaping.
                    insert.SetParmValue(3, "O'Brien");
                    Assert.Equal(1, db.ExeSql(insert));
                    var select = new SQLQuery("SELECT name FROM t WHERE id=@id");
                    select.SetParmValue(3);
                    Assert.Equal("O'Brien", db.GetRow(select)[0]);
                }
                using (var db = new SQLiter(file))
                {
                    // Three rows remain after reopening: two from the batch and one from the
                    // parameterised insert.
                    Assert.Equal(3, db.GetField("SELECT id FROM t").Length);
                }
            }
        }

        [Fact]
        public void FailedStatementRollsBackTheBatch()
        {
            using (var dir = new TempDir())
            {
                var file = dir.File("data.db");
                SQLiter.SetSchema(file, "CREATE TABLE t (id INTEGER PRIMARY KEY);");
                using (var db = new SQLiter(file))
                {
                    var ex = Assert.Throws<Exception>(() => db.ExeSql("INSERT INTO t VALUES (1); INSERT INTO nope VALUES (1);"));
                    Assert.Contains("ExeSql", ex.Message);
                    // The table is still empty, so the first insert was undone together with the
                    // failing one.
                    Assert.Empty(db.GetField("SELECT id FROM t"));
                }
            }
        }
    }
}
