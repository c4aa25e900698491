/*
 * Text box with a transparent background and no border; transparent back-color support is enabled
 * before BackColor is set, since Control rejects Transparent otherwise.
 */
using System.Windows.Forms;
using System.Drawing;

namespace Simple.Forms
{
    /// <summary>
    /// 透明背景的文本框。
    /// </summary>
    public class TransparentTextBox : TextBox
    {
        /// <summary>
        /// 初始化透明背景文本框实例。
        /// </summary>
        public TransparentTextBox()
        {
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.BackColor = Color.Transparent;
            this.BorderStyle = BorderStyle.None;
        }
    }
}
