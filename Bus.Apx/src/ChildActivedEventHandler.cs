namespace Bus.Apx
{
    /// <summary>
    /// ChildActived事件的处理方法。
    /// </summary>
    /// <param name="sender">发送者。</param>
    /// <param name="e">事件参数对象。</param>
    public delegate void ChildActivedEventHandler(object sender, ChildActivedEventArgs e);
}
