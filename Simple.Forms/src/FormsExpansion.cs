using System.Windows.Forms;
using System.Drawing;

namespace Simple.Forms
{
    /// <summary>エクステンションメソッド拡張</summary>
    public static class FormsExpansion
    {
        /// <summary>指定した矩形で示す領域内に、縦横比を保って画像を収める矩形を求めます。</summary>
        /// <param name="area">領域の座標及びサイズを表すSystem.Drawing.Rectangle構造体</param>
        /// <param name="size">画像のサイズ</param>
        /// <returns>画像を描画する矩形</returns>
        public static Rectangle GetZoom(this Rectangle area, Size size)
        {
            var zoom = Rectangle.Empty;
            // The aspect ratios decide the fit: an image wider in shape than the area fills the
            // area's width and is centred vertically, otherwise it fills the height and is centred
            // horizontally.
            if ((long)size.Width * area.Height > (long)size.Height * area.Width)
            {
                // For example, a 200x100 image in an area 50 wide becomes 50x25.
                size = new Size(area.Width, (int)((double)area.Width / size.Width * size.Height));
                zoom = new Rectangle(area.Left, area.Top + (area.Height - size.Height) / 2, size.Width, size.Height);
            }
            else
            {
                size = new Size((int)((double)area.Height / size.Height * size.Width), area.Height);
                zoom = new Rectangle(area.Left + (area.Width - size.Width) / 2, area.Top, size.Width, size.Height);
            }
            return zoom;
        }
    }
}
