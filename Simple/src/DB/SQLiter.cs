/*
 * Wraps one SQLiteConnection per instance and runs SQL through it. Every public call opens the
 * connection if needed, builds a command with named parameters, runs it, and then closes the
 * connection unless KeepConnect is true. ExeSql runs statements inside their own transaction. The
 * query methods run without one and differ only in how they turn the reader or scalar into a
 * result. A static table maps full file paths to schema SQL, which the constructor runs once when
 * the file is missing or empty; the main database's schema is registered from an embedded resource
 * before any instance exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace Simple.DB
{
    /// <summary>
    /// SQLite 数据库访问组件。每个实例使用一个连接，各方法按需打开连接，执行后关闭（除非设置了 KeepConnect）。
    /// 新建数据库文件时执行为该文件登记的结构 SQL；主数据库的结构随程序集提供。
    /// </summary>
    public class SQLiter : IDisposable
    {
        /// <summary>
        /// Keys are full paths compared without case, so different spellings of the same file share
        /// one schema entry. The lock guards the table because SetSchema and constructors may run
        /// on different threads.
        /// </summary>
        static readonly Dictionary<string, string> s_schemas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        SQLiteConnection _conn;

        static SQLiter()
        {
            // Runs once before the type is first used, so MainDBFile always has its schema
            // registered before any constructor looks it up.
            using (Stream s = typeof(SQLiter).Assembly.GetManifestResourceStream("Simple.DB.MainDB.sql"))
            using (StreamReader reader = new StreamReader(s))
            {
                SetSchema(MainDBFile, reader.ReadToEnd());
            }
        }

        /// <summary>
        /// 获取主数据库文件的路径（程序目录下的 main.db）。
        /// </summary>
        public static string MainDBFile
        {
            get { return Pather.DomainPath + "main.db"; }
        }

        /// <summary>
        /// 登记数据库文件的结构 SQL，该文件新建时执行。
        /// </summary>
        /// <param name="dbFile">数据库文件路径。</param>
        /// <param name="schemaSql">建立表结构的 SQL 文本。</param>
        public static void SetSchema(string dbFile, string schemaSql)
        {
            lock (s_schemas)
            {
                // A later registration for the same path replaces the earlier SQL, and it only
                // affects files created after this call.
                s_schemas[Path.GetFullPath(dbFile)] = schemaSql;
            }
        }

        /// <summary>
        /// 打开主数据库。
        /// </summary>
        public SQLiter()
            : this(MainDBFile)
        {
        }

        /// <summary>
        /// 打开指定的数据库文件，文件不存在时新建并执行为其登记的结构 SQL。
        /// </summary>
        /// <param name="dbFile">数据库文件路径。</param>
        public SQLiter(string dbFile)
        {
            string full = Path.GetFullPath(dbFile);
            string dir = Path.GetDirectoryName(full);
            // The directory is created first so that opening the connection can create the file
            // inside it.
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            FileInfo fi = new FileInfo(full);
            // A zero-length file counts as new too, so a file left empty still gets its schema.
            bool isNew = !fi.Exists || fi.Length == 0;
            _conn = new SQLiteConnection("Data Source=" + full);
            if (isNew)
            {
                string schema;
                lock (s_schemas)
                {
                    s_schemas.TryGetValue(full, out schema);
                }
                // With no registered schema, a new file stays empty until the first statement. The
                // schema runs as one ExeSql call, so a failure rolls the whole script back and
                // throws out of the constructor.
                if (!string.IsNullOrEmpty(schema))
                {
                    ExeSql(schema);
                }
            }
        }

        /// <summary>
        /// 获取或设置是否在各次调用之间保持连接打开；保持时由 Dispose 关闭连接。
        /// </summary>
        public bool KeepConnect { get; set; }

        /// <summary>
        /// 在一个事务中执行 SQL，返回受影响的行数。
        /// </summary>
        public int ExeSql(string sqlStr)
        {
            return ExeSql(sqlStr, null, null);
        }

        /// <summary>
        /// 在一个事务中执行参数化 SQL，返回受影响的行数。
        /// </summary>
        public int ExeSql(SQLQuery query)
        {
            return ExeSql(query.SQLString, query.Parameters, query);
        }

        int ExeSql(string sqlStr, List<SQLQuery.Parameter> pars, SQLQuery query)
        {
            // The transaction must begin after Open because BeginTransaction needs an open
            // connection. The command is bound to it so Commit covers everything the SQL text
            // does.
            Open();
            SQLiteTransaction trans = _conn.BeginTransaction();
            SQLiteCommand comm = NewCommand(sqlStr, pars, trans);
            try
            {
                int ret = comm.ExecuteNonQuery();
                trans.Commit();
                return ret;
            }
            catch (Exception ex)
            {
                trans.Rollback();
                // The wrapped message shows the query's own Message text when there is one,
                // otherwise the raw SQL, and keeps the original exception as the inner one.
                throw new Exception(string.Format(TextEncoder.CurrentCultureInfo, "ExeSql异常:\r\n{0};\r\n错误信息:{1};", query == null ? sqlStr : query.Message(), ex.ToString()), ex);
            }
            finally
            {
                // These run whether the call succeeded or not. Done comes last so the connection
                // closes only after the transaction and command are released.
                trans.Dispose();
                comm.Dispose();
                Done();
            }
        }

        /// <summary>
        /// 获取第一行第一列的值；没有行时返回 null。
        /// </summary>
        public object GetScalar(string sqlStr)
        {
            return GetScalar(sqlStr, null, null);
        }

        /// <summary>
        /// 以参数化 SQL 获取第一行第一列的值；没有行时返回 null。
        /// </summary>
        public object GetScalar(SQLQuery query)
        {
            return GetScalar(query.SQLString, query.Parameters, query);
        }

        object GetScalar(string sqlStr, List<SQLQuery.Parameter> pars, SQLQuery query)
        {
            // ExecuteScalar gives null when there is no row, and DBNull when the first column
            // holds NULL.
            return Query("GetScalar", sqlStr, pars, query, comm => comm.ExecuteScalar());
        }

        /// <summary>
        /// 获取第一行的各列值；没有行时返回 null。
        /// </summary>
        public object[] GetRow(string sqlStr)
        {
            return GetRow(sqlStr, null, null);
        }

        /// <summary>
        /// 以参数化 SQL 获取第一行的各列值；没有行时返回 null。
        /// </summary>
        public object[] GetRow(SQLQuery query)
        {
            return GetRow(query.SQLString, query.Parameters, query);
        }

        object[] GetRow(string sqlStr, List<SQLQuery.Parameter> pars, SQLQuery query)
        {
            return Query("GetRow", sqlStr, pars, query, comm =>
            {
                using (SQLiteDataReader dr = comm.ExecuteReader())
                {
                    // Only the first row is read. Any further rows or result sets are left unread
                    // when the reader is disposed.
                    if (dr.Read())
                    {
                        object[] item = new object[dr.FieldCount];
                        dr.GetValues(item);
                        return item;
                    }
                    return null;
                }
            });
        }

        /// <summary>
        /// 获取各行第一列的值；没有行时返回空数组。
        /// </summary>
        public object[] GetField(string sqlStr)
        {
            // This method has no parameterized form. dr[0] keeps DBNull for NULL cells, so the
            // array length always equals the row count of the first result set.
            return Query("GetField", sqlStr, null, null, comm =>
            {
                using (SQLiteDataReader dr = comm.ExecuteReader())
                {
                    List<object> list = new List<object>(20);
                    while (dr.Read())
                    {
                        list.Add(dr[0]);
                    }
                    return list.ToArray();
                }
            });
        }

        /// <summary>
        /// 获取全部行（各结果集的行依次排列）。
        /// </summary>
        public List<object[]> GetArray(string sqlStr)
        {
            return GetArray(sqlStr, null, null);
        }

        /// <summary>
        /// 以参数化 SQL 获取全部行（各结果集的行依次排列）。
        /// </summary>
        public List<object[]> GetArray(SQLQuery query)
        {
            return GetArray(query.SQLString, query.Parameters, query);
        }

        List<object[]> GetArray(string sqlStr, List<SQLQuery.Parameter> pars, SQLQuery query)
        {
            return Query("GetArray", sqlStr, pars, query, comm =>
            {
                using (SQLiteDataReader dr = comm.ExecuteReader())
                {
                    List<object[]> list = new List<object[]>(20);
                    // The do/while walks every result set, so a text with two SELECTs returns the
                    // rows of the first followed by those of the second, and rows may differ in
                    // length.
                    do
                    {
                        while (dr.Read())
                        {
                            object[] item = new object[dr.FieldCount];
                            dr.GetValues(item);
                            list.Add(item);
                        }
                    } while (dr.NextResult());
                    return list;
                }
            });
        }

        /// <summary>
        /// 打开连接执行一次查询；出错时以方法名和 SQL 包装异常；执行后释放命令（未保持连接时关闭连接）。
        /// </summary>
        T Query<T>(string name, string sqlStr, List<SQLQuery.Parameter> pars, SQLQuery query, Func<SQLiteCommand, T> read)
        {
            // Unlike ExeSql, this runs without a transaction. The name argument only labels the
            // wrapped exception.
            Open();
            SQLiteCommand comm = NewCommand(sqlStr, pars, null);
            try
            {
                return read(comm);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format(TextEncoder.CurrentCultureInfo, "{0}异常:\r\n{1};\r\n错误信息:{2};", name, query == null ? sqlStr : query.Message(), ex.ToString()), ex);
            }
            finally
            {
                comm.Dispose();
                Done();
            }
        }

        /// <summary>
        /// 以 SQL 文本建立命令，并按名称（含 @）绑定参数值。
        /// </summary>
        SQLiteCommand NewCommand(string sqlStr, List<SQLQuery.Parameter> pars, SQLiteTransaction trans)
        {
            SQLiteCommand comm = new SQLiteCommand(sqlStr, _conn, trans);
            if (pars != null)
            {
                foreach (SQLQuery.Parameter p in pars)
                {
                    // Names are passed as they stand, so they must match the placeholders in the
                    // SQL text, including the '@' prefix.
                    comm.Parameters.AddWithValue(p.Name, p.Value);
                }
            }
            return comm;
        }

        void Open()
        {
            // Checking the state lets a connection kept open by KeepConnect be reused instead of
            // reopened.
            if (_conn.State != ConnectionState.Open)
            {
                _conn.Open();
            }
        }

        void Done()
        {
            if (!KeepConnect)
            {
                _conn.Close();
            }
        }

        /// <summary>
        /// 关闭连接并释放资源。
        /// </summary>
        public void Dispose()
        {
            // Closes even when KeepConnect is set. Clearing the field makes a second Dispose do
            // nothing.
            if (_conn != null)
            {
                _conn.Close();
                _conn.Dispose();
                _conn = null;
            }
        }
    }
}
