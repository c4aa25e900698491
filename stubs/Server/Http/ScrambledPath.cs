// Stand-in for the product's HTTP download host: undoes Bus.Tools.DownHelper.GetScrambleUrl
// ("__Y_<rand>__E_<time>__S_<base64>[__M_<w<<16|h>]") for u.do and img.do.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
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

        /// <summary>解开查询文本；格式不对时抛出异常。</summary>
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
        /// 解开请求的查询文本，找到 www 目录下的文件；格式不对时应答 400，文件不在（或出了该目录）时应答 404，都返回 null。
        /// </summary>
        public static string Find(HttpCall call, out ScrambledPath p)
        {
            p = null;
            try { p = Parse(call.Query); }
            catch (Exception e) { call.SendText(400, "Bad path: " + e.Message); return null; }
            string file = call.WwwFile(p.Path.Replace('\\', '/'));
            if (file == null) call.SendText(404, "Not found: " + p.Path);
            return file;
        }

        /// <summary>zlib（RFC 1950）解压，头与 Adler-32 校验不对时抛出。</summary>
        private static byte[] Inflate(byte[] z)
        {
            using (var zs = new InflaterInputStream(new MemoryStream(z)))
            using (var ms = new MemoryStream())
            {
                zs.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
