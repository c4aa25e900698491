namespace Bus.Apx
{
    /// <summary>
    /// 框架对象变化指挥者。
    /// </summary>
    /// <param name="args">CurrentApxChenged事件参数。</param>
    public delegate void CurrentApxChangedEventHandler(CurrentApxChangedEventArgs args);
}
