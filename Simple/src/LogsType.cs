namespace Simple
{
    /// <summary>
    /// 日志对象的操作方式。
    /// </summary>
    public enum LogsType
    {
        /// <summary>
        /// 读取日志。
        /// </summary>
        Read,

        /// <summary>
        /// 写入日志。
        /// </summary>
        Wirte
    }
}
