namespace Bus.Apx
{
    /// <summary>
    /// SelectChildrenChanged事件的处理方法。
    /// </summary>
    /// <param name="sender">发送者。</param>
    /// <param name="e">事件参数。</param>
    public delegate void SelectChildrenChangedEventHandler(object sender, SelectChildrenChangedEventArgs e);
}
