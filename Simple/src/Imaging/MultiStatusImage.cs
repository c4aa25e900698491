/*
 * Cuts a horizontal strip image into equal-width cells on demand and caches each cell as its own
 * bitmap. Repeated requests for the same state return the same Image object, and the source must
 * stay alive until every cell has been cut.
 */
using System;
using System.Drawing;

namespace Simple.Imaging
{
    /// <summary>
    /// 多状态图片：一张横向排列若干等宽状态图的图片，按状态序号取出其中一格。
    /// </summary>
    /// <remarks>
    /// 按钮类控件的用法：[0] 普通，[1] 悬停，[2] 按下，最后一格为禁用。
    /// </remarks>
    public class MultiStatusImage
    {
        private readonly Image _source;
        private readonly Image[] _images;

        /// <summary>
        /// 由横向排列的状态图初始化。
        /// </summary>
        /// <param name="source">包含全部状态的图片，宽度按状态数等分。</param>
        /// <param name="statusCount">状态数，至少为 1。</param>
        public MultiStatusImage(Image source, int statusCount)
        {
            if (source == null) throw new ArgumentNullException("source");
            // Requiring statusCount to be no larger than the width keeps every cell at least one
            // pixel wide.
            if (statusCount < 1 || statusCount > source.Width) throw new ArgumentOutOfRangeException("statusCount");
            _source = source;
            _images = new Image[statusCount];
        }

        /// <summary>
        /// 获取状态数。
        /// </summary>
        public int StatusCount
        {
            get { return _images.Length; }
        }

        /// <summary>
        /// 获取指定状态的图片（首次取用时从源图切出并缓存）。
        /// </summary>
        /// <param name="index">状态序号，0 到 StatusCount - 1。</param>
        public Image this[int index]
        {
            get
            {
                if (index < 0 || index >= _images.Length) throw new ArgumentOutOfRangeException("index");
                if (_images[index] == null)
                {
                    // Integer division drops the remainder. A 100-pixel strip with 3 states gives
                    // 33-pixel cells at x 0, 33 and 66, and the last pixel column is never used.
                    int w = _source.Width / _images.Length;
                    var bmp = new Bitmap(w, _source.Height);
                    using (var g = Graphics.FromImage(bmp))
                    {
                        // Copies the source rectangle pixel for pixel into a bitmap of the same
                        // size.
                        g.DrawImage(_source, new Rectangle(0, 0, w, _source.Height),
                            new Rectangle(index * w, 0, w, _source.Height), GraphicsUnit.Pixel);
                    }
                    _images[index] = bmp;
                }
                return _images[index];
            }
        }
    }
}
