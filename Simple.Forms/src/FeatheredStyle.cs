using System;

namespace Simple.Forms
{
    /// <summary>
    /// 背景图像羽化的边，位与 <see cref="System.Windows.Forms.AnchorStyles"/> 相同，可用 AnchorEditor 编辑。
    /// </summary>
    [Flags]
    public enum FeatheredStyle
    {
        /// <summary>
        /// 不羽化。
        /// </summary>
        None = 0,
        /// <summary>
        /// 上边。
        /// </summary>
        Top = 1,
        /// <summary>
        /// 下边。
        /// </summary>
        Bottom = 2,
        /// <summary>
        /// 左边。
        /// </summary>
        Left = 4,
        /// <summary>
        /// 右边。
        /// </summary>
        Right = 8
    }
}
