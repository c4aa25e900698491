// Stand-in for the product's HTTP download host: img.do, a picture named by a scrambled path (Bus.Tools.DownHelper),
// scaled to fit the __M_ size (aspect kept, never enlarged), with Range.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace StandInServer
{
    [HttpPath("/img.do")]
    public class ImageHandler : IHttpHandler
    {
        public void Serve(HttpCall call)
        {
            ScrambledPath p;
            string file = ScrambledPath.Find(call, out p);
            if (file == null) return;
            using (Image src = Image.FromFile(file))
            {
                double k = 1;
                if (p.Width > 0 && p.Height > 0)
                    k = Math.Min(1, Math.Min((double)p.Width / src.Width, (double)p.Height / src.Height));
                int w = Math.Max(1, (int)Math.Round(src.Width * k)), h = Math.Max(1, (int)Math.Round(src.Height * k));
                bool jpeg = src.RawFormat.Equals(ImageFormat.Jpeg);
                using (var dst = new Bitmap(w, h))
                using (var ms = new MemoryStream())
                {
                    using (Graphics g = Graphics.FromImage(dst))
                    {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(src, 0, 0, w, h);
                    }
                    dst.Save(ms, jpeg ? ImageFormat.Jpeg : ImageFormat.Png);
                    call.SendStream(ms, jpeg ? "image/jpeg" : "image/png");
                }
            }
        }
    }
}
