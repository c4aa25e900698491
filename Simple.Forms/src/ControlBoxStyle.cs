namespace Simple.Forms
{
    /// <summary>
    /// 窗体控制按钮的种类。
    /// </summary>
    public enum ControlBoxStyle
    {
        /// <summary>
        /// 最小化按钮。
        /// </summary>
        Minimize,
        /// <summary>
        /// 最大化（还原）按钮。
        /// </summary>
        Maximize,
        /// <summary>
        /// 关闭按钮。
        /// </summary>
        Close
    }
}
