namespace Simple.Config
{
    /// <summary>
    /// 数据库配置项的修改状态。
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// 新增，尚未写入数据库。
        /// </summary>
        New,

        /// <summary>
        /// 已修改（值为 null 表示删除），尚未写入数据库。
        /// </summary>
        Set,

        /// <summary>
        /// 已写入数据库。
        /// </summary>
        Added
    }
}
