namespace Simple
{
    /// <summary>
    /// 表示写入一条日志时引发的事件的处理方法。
    /// </summary>
    /// <param name="info">写入的日志信息。</param>
    public delegate void LogingEventHandler(LogInfo info);
}
