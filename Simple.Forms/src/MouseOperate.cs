namespace Simple.Forms
{
    /// <summary>
    /// 鼠标对控件的操作状态。
    /// </summary>
    public enum MouseOperate
    {
        /// <summary>
        /// 鼠标不在控件上。
        /// </summary>
        Leave,
        /// <summary>
        /// 鼠标悬停。
        /// </summary>
        Hover,
        /// <summary>
        /// 鼠标按下。
        /// </summary>
        Down,
        /// <summary>
        /// 鼠标弹起。
        /// </summary>
        Up,
        /// <summary>
        /// 鼠标移动。
        /// </summary>
        Move
    }
}
