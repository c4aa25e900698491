using System.Collections.Generic;

namespace Simple.Config
{
    /// <summary>
    /// 保存键值配置的数据库连接接口。
    /// </summary>
    public interface IDBConnecter
    {
        /// <summary>
        /// 获取数据库连接字符串。
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// 从数据库中获取当前的设置集合。
        /// </summary>
        List<DBSetKeyValue> GetSettings();

        /// <summary>
        /// 刷新持久化配置集合到数据存储中。
        /// </summary>
        void FlushSetings(IEnumerable<DBSetKeyValue> data);

        /// <summary>
        /// 将修改的配置刷新到数据库中持久化（立即刷新）。
        /// </summary>
        void FlushSeting(DBSetKeyValue data);
    }
}
