using System;

namespace Simple.Forms
{
    /// <summary>
    /// 圆角风格，指定哪几个边角做成圆角。
    /// </summary>
    /// <remarks>
    /// 四个单角各占一位，其余值是单角的并集，可以按位测试与合并。
    /// </remarks>
    [Flags]
    public enum RoundStyle
    {
        /// <summary>
        /// 四个角都不是圆角。
        /// </summary>
        None = 0,
        /// <summary>
        /// 左上角。
        /// </summary>
        TopLeft = 1,
        /// <summary>
        /// 右上角。
        /// </summary>
        TopRight = 2,
        /// <summary>
        /// 左下角。
        /// </summary>
        BottomLeft = 4,
        /// <summary>
        /// 右下角。
        /// </summary>
        BottomRight = 8,
        /// <summary>
        /// 左边两个角。
        /// </summary>
        Left = TopLeft | BottomLeft,
        /// <summary>
        /// 右边两个角。
        /// </summary>
        Right = TopRight | BottomRight,
        /// <summary>
        /// 上边两个角。
        /// </summary>
        Top = TopLeft | TopRight,
        /// <summary>
        /// 下边两个角。
        /// </summary>
        Bottom = BottomLeft | BottomRight,
        /// <summary>
        /// 上边两个角与左下角（PaintHelper.CreateRoundPath 按此三个角画出轮廓）。
        /// </summary>
        TopAndBottom = TopLeft | TopRight | BottomLeft,
        /// <summary>
        /// 四个角。
        /// </summary>
        All = TopLeft | TopRight | BottomLeft | BottomRight
    }
}
