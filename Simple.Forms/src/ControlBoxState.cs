namespace Simple.Forms
{
    /// <summary>
    /// 窗体控制按钮的鼠标状态。
    /// </summary>
    public enum ControlBoxState
    {
        /// <summary>
        /// 普通状态。
        /// </summary>
        Normal,
        /// <summary>
        /// 鼠标悬停。
        /// </summary>
        Hover,
        /// <summary>
        /// 鼠标按下。
        /// </summary>
        Pressed
    }
}
