namespace Simple.Forms
{
    /// <summary>
    /// 列表的显示样式。
    /// </summary>
    public enum ListStyle
    {
        /// <summary>
        /// 图标样式，各项按 ItemSize 平铺。
        /// </summary>
        Icon,
        /// <summary>
        /// 缩略图样式，各项按 ItemSize 平铺。
        /// </summary>
        Thumbnail,
        /// <summary>
        /// 列表样式，每项占一整行，可显示列头与列。
        /// </summary>
        List
    }
}
