/*
 * Keeps key/value settings in a SQLite table and mirrors them in an in-memory dictionary. The
 * constructor makes sure the table exists and loads every row into the dictionary. The indexer
 * then reads from that dictionary and pushes each change through the connecter at once. Every read
 * and write locks the dictionary, so cache updates and flushes happen one at a time.
 */
using System.Collections.Generic;
using System.IO;
using Simple.DB;

namespace Simple.Config
{
    /// <summary>
    /// 保存在 SQLite 数据库 Settings 表中的键值配置，修改立即写入数据库。
    /// </summary>
    public class DbSettings
    {
        /// <summary>
        /// 配置表的名称。
        /// </summary>
        public const string TableName = "Settings";

        readonly IDBConnecter _db;
        readonly Dictionary<string, DBSetKeyValue> _sets = new Dictionary<string, DBSetKeyValue>();

        /// <summary>
        /// 打开指定数据库文件中的配置，配置表不存在时创建。
        /// </summary>
        /// <param name="dbFile">数据库文件路径。</param>
        public DbSettings(string dbFile)
        {
            // The short-lived SQLiter only creates the table, after any schema registered for a
            // new file, and is closed before the connecter opens the same file by its full path.
            using (SQLiter db = new SQLiter(dbFile))
            {
                db.ExeSql("CREATE TABLE IF NOT EXISTS " + TableName + " (sKey TEXT NOT NULL PRIMARY KEY, sValue TEXT);");
            }
            _db = new SQLiteDBConnecter("Data Source=" + Path.GetFullPath(dbFile), TableName);
            foreach (DBSetKeyValue item in _db.GetSettings())
            {
                // Indexer assignment is used here, so a duplicate key among the loaded rows keeps
                // the last row instead of throwing.
                _sets[item.Key] = item;
            }
        }

        /// <summary>
        /// 获取或设置指定键的配置值；不存在的键返回 null，设置为 null 删除该键。
        /// </summary>
        /// <param name="key">配置键名称。</param>
        public string this[string key]
        {
            get
            {
                lock (_sets)
                {
                    DBSetKeyValue item;
                    return _sets.TryGetValue(key, out item) ? item.Value : null;
                }
            }
            set
            {
                lock (_sets)
                {
                    DBSetKeyValue item;
                    if (!_sets.TryGetValue(key, out item))
                    {
                        // Setting a missing key to null returns without touching the database. A
                        // missing key with a value becomes a new item marked New.
                        if (value == null)
                        {
                            return;
                        }
                        item = new DBSetKeyValue(key, value, ChangeType.New);
                        _sets.Add(key, item);
                    }
                    else
                    {
                        item.Value = value;
                        // An item loaded as Added is re-marked Set before the flush. Other marks
                        // stay as they are.
                        if (item.Change == ChangeType.Added)
                        {
                            item.Change = ChangeType.Set;
                        }
                    }
                    // The flush runs before the removal, so an item with a null value still
                    // reaches the connecter. Only afterwards is the key dropped from the cache,
                    // and later reads return null.
                    _db.FlushSeting(item);
                    if (value == null)
                    {
                        _sets.Remove(key);
                    }
                }
            }
        }
    }
}
