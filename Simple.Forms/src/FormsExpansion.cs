using System.Windows.Forms;
using System.Drawing;

namespace Simple.Forms
{
    /// <summary>エクステンションメソッド拡張</summary>
    public static class FormsExpansion
    {
        /// <summary>指定した矩形で示す領域内に、縦横比を保って画像を収める矩形を求めます。</summary>
        /// <param name="p">領域の座標及びサイズを表すSystem.Drawing.Rectangle構造体</param>
        /// <param name="s">画像のサイズ</param>
        /// <returns>画像を描画する矩形</returns>
        public static Rectangle GetZoom(this Rectangle p, Size s)
        {
            var f = Rectangle.Empty;
            // The aspect ratios decide the fit: an image wider in shape than the area fills the
            // area's width and is centred vertically, otherwise it fills the height and is centred
            // horizontally.
            if ((long)s.Width * p.Height > (long)s.Height * p.Width)
            {
                // For example, a 200x100 image in an area 50 wide becomes 50x25.
                s = new Size(p.Width, (int)((double)p.Width / s.Width * s.Height));
                f = new Rectangle(p.Left, p.Top + (p.Height - s.Height) / 2, s.Width, s.Height);
            }
            else
            {
                s = new Size((int)((double)p.Height / s.Height * s.Width), p.Height);
                f = new Rectangle(p.Left + (p.Width - s.Width) / 2, p.Top, s.Width, s.Height);
            }
            return f;
        }
    }
}
