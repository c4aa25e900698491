/*
 * Reads and writes key/value settings rows (columns sKey and sValue) in one SQLite table whose
 * name is given at construction. All three operations share one SQLiteConnection and lock on it.
 * Each one closes the connection if it is open, opens it for a single command, and closes it again
 * in a finally block. GetSettings loads every row marked ChangeType.Added. FlushSetings sends all
 * pending changes as one multi-statement command, and FlushSeting writes a single change. After a
 * successful write the item's Change is set back to Added, so later flushes skip it.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Text;

namespace Simple.Config
{
    /// <summary>
    /// SQLite 数据库连接和操作执行组件。
    /// </summary>
    public class SQLiteDBConnecter : IDBConnecter
    {
        /// <summary>
        /// The one connection used by every call; it is also the lock object, so operations on the
        /// same instance run one at a time.
        /// </summary>
        private SQLiteConnection _conn;
        private string _connStr = string.Empty;
        /// <summary>
        /// Inserted into the SQL text with string.Format rather than as a parameter, because SQL
        /// parameters cannot name a table.
        /// </summary>
        private string _setTabName = string.Empty;

        /// <summary>
        /// 以指定的数据库连接字符串初始化“IDbConnecter”接口的新实例。
        /// </summary>
        /// <param name="connStr">数据库连接字符串。</param>
        /// <param name="tableName">配置设置数据表名称。</param>
        public SQLiteDBConnecter(string connStr, string tableName)
        {
            // Null and empty strings are both rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(connStr))
            {
                throw new ArgumentNullException("connStr");
            }

            if (string.IsNullOrEmpty(tableName))
            {
                throw new ArgumentNullException("tableName");
            }

            _connStr = connStr;
            // Created but not opened; each operation opens it for the length of its command.
            _conn = new SQLiteConnection(connStr);
            _setTabName = tableName;
        }

        /// <summary>
        /// 获取数据库连接字符串。
        /// </summary>
        public string ConnectionString { get { return _connStr; } }

        /// <summary>
        /// 从数据库中获取当前的设置集合。
        /// </summary>
        /// <returns></returns>
        public List<DBSetKeyValue> GetSettings()
        {
            List<DBSetKeyValue> sets = new List<DBSetKeyValue>(64);

            lock (_conn)
            {
                // Brings the connection to Closed, so the Open call below always starts from that
                // state.
                if (_conn.State != System.Data.ConnectionState.Closed)
                {
                    _conn.Close();
                }

                using (SQLiteCommand cmd = new SQLiteCommand(string.Format("SELECT sKey, sValue FROM {0};", _setTabName), _conn))
                {
                    try
                    {
                        _conn.Open();
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            // Column 0 is the key and column 1 the value; a NULL cell's
                            // DBNull.ToString() gives an empty string. Rows are marked Added
                            // because they match the store.
                            sets.Add(new DBSetKeyValue(reader[0].ToString(), reader[1].ToString(), ChangeType.Added));
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                    finally
                    {
                        _conn.Close();
                    }
                }
            }

            return sets;
        }

        /// <summary>
        /// 刷新持久化配置集合到数据存储中。
        /// </summary>
        /// <param name="data"></param>
        public void FlushSetings(IEnumerable<DBSetKeyValue> data)
        {
            StringBuilder sbSql = new StringBuilder();
            List<DBSetKeyValue> targets = new List<DBSetKeyValue>(64);
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();

            // Example: items A (New, "x"), B (Added), C (Set, null) give "INSERT ... @k0, @v0" for
            // A, nothing for B, and "DELETE ... @k1" for C, with two targets.
            foreach (DBSetKeyValue item in data)
            {
                // The index is the count of statements emitted so far, so each statement gets its
                // own @k/@v names.
                int index = targets.Count;
                // A New item with a null Value emits nothing and stays New.
                if (item.Change == ChangeType.New && item.Value != null)
                {
                    sbSql.AppendFormat("INSERT INTO {0} (sKey, sValue) VALUES (@k{1}, @v{1});\r\n"
                        , _setTabName, index);
                    parameters.Add(new SQLiteParameter("@k" + index, item.Key));
                    parameters.Add(new SQLiteParameter("@v" + index, item.Value));
                    targets.Add(item);
                }
                else if (item.Change == ChangeType.Set && item.Value == null)
                {
                    sbSql.AppendFormat("DELETE FROM {0} WHERE sKey=@k{1};\r\n", _setTabName, index);
                    parameters.Add(new SQLiteParameter("@k" + index, item.Key));
                    targets.Add(item);
                }
                else if (item.Change == ChangeType.Set)
                {
                    sbSql.AppendFormat("UPDATE {0} SET sValue=@v{1} WHERE sKey=@k{1};\r\n",
                        _setTabName, index);
                    parameters.Add(new SQLiteParameter("@k" + index, item.Key));
                    parameters.Add(new SQLiteParameter("@v" + index, item.Value));
                    targets.Add(item);
                }
            }

            // With nothing pending, the connection is never touched.
            if (sbSql.Length > 0)
            {
                lock (_conn)
                {
                    if (_conn.State != System.Data.ConnectionState.Closed)
                    {
                        _conn.Close();
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(sbSql.ToString(), _conn))
                    {
                        cmd.Parameters.AddRange(parameters.ToArray());
                        int ret = 0;
                        try
                        {
                            _conn.Open();
                            ret = cmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            _conn.Close();
                        }

                        // Items are reset to Added only when the affected-row count equals the
                        // number of statements. If the count differs, no item is reset and all
                        // stay pending for a later flush.
                        if (ret.Equals(targets.Count))
                        {
                            foreach (DBSetKeyValue item in targets)
                            {
                                item.Change = ChangeType.Added;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 将修改的配置刷新到数据库中持久化（立即刷新）。
        /// </summary>
        /// <param name="data"></param>
        public void FlushSeting(DBSetKeyValue data)
        {
            string sql = string.Empty;

            // Unlike the batch method, a New item is inserted even with a null Value; the @value
            // parameter then stores an empty string.
            if (data.Change == ChangeType.New)
            {
                sql = string.Format("INSERT INTO {0} (sKey, sValue) VALUES (@key, @value);",
                    _setTabName);
            }
            else if (data.Change == ChangeType.Set && data.Value == null)
            {
                sql = string.Format("DELETE FROM {0} WHERE sKey=@key;",
                   _setTabName);
            }
            else if (data.Change == ChangeType.Set)
            {
                sql = string.Format("UPDATE {0} SET sValue=@value WHERE sKey=@key;",
                    _setTabName);
            }

            // Items in any other state, such as Added, produce no SQL, and nothing runs.
            if (sql.Length > 0)
            {
                lock (_conn)
                {
                    if (_conn.State != System.Data.ConnectionState.Closed)
                    {
                        _conn.Close();
                    }

                    using (SQLiteCommand cmd = new SQLiteCommand(sql, _conn))
                    {
                        cmd.Parameters.AddWithValue("@key", data.Key);
                        // @value is always bound, even for DELETE, which does not use it; null
                        // becomes an empty string.
                        cmd.Parameters.AddWithValue("@value", data.Value ?? string.Empty);
                        try
                        {
                            _conn.Open();
                            // The change is marked as persisted only when at least one row was
                            // affected. An UPDATE for a missing key leaves the item in Set.
                            if (cmd.ExecuteNonQuery() > 0)
                            {
                                data.Change = ChangeType.Added;
                            }
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        finally
                        {
                            _conn.Close();
                        }
                    }
                }
            }
        }
    }
}
