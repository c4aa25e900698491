/*
 * Compresses bytes, or text encoded as UTF-8, into zlib data with SharpZipLib and back again. The
 * string forms are carried as Base64.
 */
using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace Bus.Tools
{
    /// <summary>
    /// zlib（RFC 1950）格式的压缩与解压。文本以UTF-8编码，压缩结果以Base64表示。
    /// </summary>
    public static class ZlibCompress
    {
        /// <summary>
        /// 压缩字节为zlib数据。
        /// </summary>
        public static byte[] CompressBytes(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The false argument keeps the zlib header and Adler-32 trailer instead of writing
                // raw deflate data.
                using (DeflaterOutputStream zs = new DeflaterOutputStream(ms, new Deflater(Deflater.DEFAULT_COMPRESSION, false)))
                {
                    // Keeps the MemoryStream open after the deflater is disposed, which flushes
                    // the final block, so ToArray can still read the data.
                    zs.IsStreamOwner = false;
                    zs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 压缩文本，返回zlib数据的Base64文本。
        /// </summary>
        public static string CompressString(string text)
        {
            // Null text compresses the same as empty text.
            return Convert.ToBase64String(CompressBytes(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }

        /// <summary>
        /// 解压由<see cref="CompressString(string)"/>得到的Base64文本。
        /// </summary>
        public static string DecompressString(string base64)
        {
            // Invalid Base64 throws FormatException, and the inflater expects the zlib header that
            // CompressBytes writes.
            using (InflaterInputStream zs = new InflaterInputStream(new MemoryStream(Convert.FromBase64String(base64))))
            using (StreamReader sr = new StreamReader(zs, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
    }
}
