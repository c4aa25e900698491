/*
 * Compresses a stream into a new MemoryStream and inflates a byte array back, both as raw Deflate
 * data without a header.
 */
using System.IO;
using System.IO.Compression;

namespace Simple.IO
{
    /// <summary>
    /// Deflate 压缩与解压。
    /// </summary>
    public static class DeflateCompress
    {
        /// <summary>
        /// 压缩流中自当前位置起的全部数据。
        /// </summary>
        /// <param name="s">要压缩的流。</param>
        /// <returns>压缩后的数据。</returns>
        public static MemoryStream CompressStream(Stream s)
        {
            MemoryStream ms = new MemoryStream();
            // leaveOpen is true so the MemoryStream survives disposal of the DeflateStream. That
            // disposal writes the final block, so the position is reset only after the using ends.
            using (DeflateStream ds = new DeflateStream(ms, CompressionMode.Compress, true))
            {
                s.CopyTo(ds);
            }
            ms.Position = 0;
            return ms;
        }

        /// <summary>
        /// 解压 Deflate 数据。
        /// </summary>
        /// <param name="data">压缩的数据。</param>
        /// <returns>解压后的数据。</returns>
        public static byte[] DecompressBytes(byte[] data)
        {
            // Disposing the DeflateStream also disposes the MemoryStream wrapped around data.
            using (DeflateStream ds = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            using (MemoryStream ms = new MemoryStream())
            {
                ds.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
