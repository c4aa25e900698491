namespace Simple.Forms
{
    /// <summary>
    /// 玻璃效果方向，即玻璃光泽贴靠控件的哪一边。
    /// </summary>
    public enum GlassFlow
    {
        /// <summary>
        /// 不绘制玻璃效果。
        /// </summary>
        None,
        /// <summary>
        /// 贴靠左边。
        /// </summary>
        Left,
        /// <summary>
        /// 贴靠上边。
        /// </summary>
        Top,
        /// <summary>
        /// 贴靠右边。
        /// </summary>
        Rigth,
        /// <summary>
        /// 贴靠下边。
        /// </summary>
        Bottom
    }
}
