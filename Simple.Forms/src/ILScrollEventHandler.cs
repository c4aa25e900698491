namespace Simple.Forms
{
    /// <summary>
    /// 表示处理 ILScrollbar 滚动事件的方法。
    /// </summary>
    /// <param name="sender">事件源。</param>
    /// <param name="e">滚动事件数据。</param>
    public delegate void ILScrollEventHandler(object sender, ILScrollEventArgs e);
}
