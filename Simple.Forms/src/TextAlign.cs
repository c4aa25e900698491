using System.Windows.Forms;

namespace Simple.Forms
{
    /// <summary>
    /// 文本的水平对齐方式，其值即 <see cref="TextFormatFlags"/> 的水平对齐位，可直接与其它 TextFormatFlags 合并。
    /// </summary>
    public struct TextAlign
    {
        /// <summary>
        /// 左对齐。
        /// </summary>
        public static readonly TextAlign Left = new TextAlign(TextFormatFlags.Left);
        /// <summary>
        /// 水平居中。
        /// </summary>
        public static readonly TextAlign Center = new TextAlign(TextFormatFlags.HorizontalCenter);
        /// <summary>
        /// 右对齐。
        /// </summary>
        public static readonly TextAlign Right = new TextAlign(TextFormatFlags.Right);

        private readonly TextFormatFlags _flags;

        private TextAlign(TextFormatFlags flags)
        {
            _flags = flags;
        }

        /// <summary>
        /// 转换为对应的 TextFormatFlags 水平对齐位。
        /// </summary>
        /// <param name="align">对齐方式。</param>
        public static implicit operator TextFormatFlags(TextAlign align)
        {
            return align._flags;
        }
    }
}
