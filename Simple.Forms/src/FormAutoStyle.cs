namespace Simple.Forms
{
    /// <summary>
    /// ILForm 的样式从何而来
    /// </summary>
    public enum FormAutoStyle
    {
        /// <summary>
        /// 不跟随其他窗体，使用窗体自己的配色
        /// </summary>
        None,
        /// <summary>
        /// 跟随主窗体（ILForm.MainWindow）的配色
        /// </summary>
        FromMainWindow
    }
}
