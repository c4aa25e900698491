namespace Simple.Forms
{
    /// <summary>
    /// 表示处理 ILFormRenderer 绘制窗体背景事件的方法。
    /// </summary>
    /// <param name="sender">事件源（ILFormRenderer）。</param>
    /// <param name="e">绘制事件数据。</param>
    public delegate void DcFormBackgroundRenderEventHandler(object sender, ILFormBackgroundRenderEventArgs e);
}
