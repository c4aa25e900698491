// Stand-in for the product's HTTP download host: undoes Bus.Tools.DownHelper.GetScrambleUrl
// ("__Y_<rand>__E_<time>__S_<base64>[__M_<w<<16|h>]") for u.do and img.do.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Simple.Net;

namespace StandInServer
{
    /// <summary>
    /// 一个扰乱过的下载路径：Base64 → zlib 解压 → 以 (rand &amp; 0xFFFF) 为种子的体扰乱数异或 → UTF-8。
    /// </summary>
    public class ScrambledPath
    {
        private static readonly Regex s_pat = new Regex(@"^__Y_(\d{1,20})__E_(-?\d{1,20})__S_(.{1,512}?)(?:__M_(\d{1,20}))?$");
        private static readonly DateTime s_base = new DateTime(2000, 1, 1);

        /// <summary>文件路径（明文）。</summary>
        public string Path { get; private set; }
        /// <summary>生成网址时客户端的时间。</summary>
        public DateTime Time { get; private set; }
        /// <summary>缩放宽、高；没有 __M_ 时为 0。</summary>
        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>解开查询文本；格式不对时抛出 FormatException / InvalidDataException。</summary>
        public static ScrambledPath Parse(string query)
        {
            Match m = s_pat.Match(Uri.UnescapeDataString(query));
            if (!m.Success) throw new FormatException("not a scrambled path");
            var refer = new ScrambleRefer((short)(long.Parse(m.Groups[1].Value) & 0xFFFF));
            var r = new ScrambledPath();
            byte[] t = ScrambleRefer.ScrambleBytes(BitConverter.GetBytes(int.Parse(m.Groups[2].Value)), refer.NumberScramble);
            r.Time = s_base.AddSeconds(BitConverter.ToInt32(t, 0));
            r.Path = Encoding.UTF8.GetString(ScrambleRefer.ScrambleBytes(Inflate(Convert.FromBase64String(m.Groups[3].Value)), refer.BodyScramble));
            if (m.Groups[4].Success)
            {
                int size = int.Parse(m.Groups[4].Value);
                r.Width = (size >> 16) & 0xFFFF;
                r.Height = size & 0xFFFF;
            }
            return r;
        }

        /// <summary>
        /// www 目录下的文件；路径出了该目录时为 null。
        /// </summary>
        public string FileUnder(string wwwRoot)
        {
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(wwwRoot, Path.Replace('\\', '/').TrimStart('/')));
            return full.StartsWith(wwwRoot, StringComparison.Ordinal) ? full : null;
        }

        /// <summary>zlib（RFC 1950）：2 字节头、deflate 数据、Adler-32 校验。</summary>
        private static byte[] Inflate(byte[] z)
        {
            if (z.Length < 6 || (z[0] & 0x0F) != 8 || ((z[0] << 8) | z[1]) % 31 != 0 || (z[1] & 0x20) != 0)
                throw new InvalidDataException("bad zlib header");
            byte[] data;
            using (var ds = new DeflateStream(new MemoryStream(z, 2, z.Length - 6), CompressionMode.Decompress))
            using (var ms = new MemoryStream())
            {
                ds.CopyTo(ms);
                data = ms.ToArray();
            }
            uint a = 1, b = 0;
            foreach (byte x in data) { a = (a + x) % 65521; b = (b + a) % 65521; }
            int i = z.Length - 4;
            if ((uint)(z[i] << 24 | z[i + 1] << 16 | z[i + 2] << 8 | z[i + 3]) != (b << 16 | a))
                throw new InvalidDataException("zlib checksum mismatch");
            return data;
        }
    }
}
