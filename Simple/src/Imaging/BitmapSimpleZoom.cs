/*
 * Loads an image file and redraws it into a new bitmap of exactly the requested size using bicubic
 * sampling. It then writes the result as JPEG, so the aspect ratio changes whenever the requested
 * size does not match the source's.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace Simple.Imaging
{
    /// <summary>
    /// 简单的位图缩放：把图片文件缩放到指定大小并另存为 JPEG。
    /// </summary>
    public static class BitmapSimpleZoom
    {
        /// <summary>
        /// 将图片缩放到指定宽高（不保持比例，由调用方算好）并保存为 JPEG 文件。
        /// </summary>
        /// <param name="srcFile">源图片文件。</param>
        /// <param name="destFile">保存的文件，已存在时覆盖。</param>
        /// <param name="width">目标宽度（像素）。</param>
        /// <param name="height">目标高度（像素）。</param>
        public static void ZoomImage(string srcFile, string destFile, int width, int height)
        {
            // Sizes below 1 are rejected before any file is opened. If both are invalid, width is
            // the one named.
            if (width < 1 || height < 1) throw new ArgumentOutOfRangeException(width < 1 ? "width" : "height");
            // 经文件流读写（而非 Image.FromFile / Save(string)），使路径按运行库的文件规则解析。
            using (var input = File.OpenRead(srcFile))
            using (var src = Image.FromStream(input))
            using (var dest = new Bitmap(width, height))
            {
                using (var g = Graphics.FromImage(dest))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(src, new Rectangle(0, 0, width, height));
                }
                // The destination is created only after drawing succeeds, and File.Create
                // truncates an existing file.
                using (var output = File.Create(destFile))
                {
                    dest.Save(output, ImageFormat.Jpeg);
                }
            }
        }
    }
}
