namespace Simple.Config
{
    /// <summary>
    /// 数据库中的一条键值配置项。
    /// </summary>
    public class DBSetKeyValue
    {
        /// <summary>
        /// 以指定的键、值和修改状态初始化“DBSetKeyValue”类的新实例。
        /// </summary>
        /// <param name="key">配置键名称。</param>
        /// <param name="value">配置值。</param>
        /// <param name="change">修改状态。</param>
        public DBSetKeyValue(string key, string value, ChangeType change)
        {
            Key = key;
            Value = value;
            Change = change;
        }

        /// <summary>
        /// 获取配置键名称。
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// 获取或设置配置值，null 表示删除。
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// 获取或设置修改状态。
        /// </summary>
        public ChangeType Change { get; set; }
    }
}
