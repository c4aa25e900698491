/*
 * Provides business-level helpers: plain static wrappers over two Simple.Expansion methods, an MD5
 * hex digest, and formatting of strings, times and XML for insertion into SQL text literals.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Bus.Tools
{
    /// <summary>
    /// 业务层的扩展与辅助方法。
    /// IsNullOrEmpty、ToInt32 为普通静态方法（不是扩展方法），以免与 Simple.Expansion 的同名扩展方法在同时引用两个命名空间时产生二义性。
    /// </summary>
    public static class Expansion
    {
        /// <summary>
        /// 判断字符串是否为 null 或空字符串。
        /// </summary>
        public static bool IsNullOrEmpty(string s)
        {
            // Passes the call through to the Simple.Expansion method of the same name.
            return Simple.Expansion.IsNullOrEmpty(s);
        }

        /// <summary>
        /// 将对象转换为整数，无法转换时返回默认值。
        /// </summary>
        public static int ToInt32(object o, int def)
        {
            return Simple.Expansion.ToInt32(o, def);
        }

        /// <summary>
        /// 获取字符串（UTF-8）的MD5值，32位小写十六进制。
        /// </summary>
        public static string GetMD5(string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                // A null string hashes the same as an empty one.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(s ?? string.Empty));
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in hash)
                {
                    // "x2" gives two lowercase hex digits per byte, so byte 10 becomes "0a" and 16
                    // bytes give 32 characters.
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 清空字符串缓冲区。
        /// </summary>
        public static void Clear(StringBuilder sb)
        {
            if (sb != null)
            {
                sb.Clear();
            }
        }

        /// <summary>
        /// 格式化为可放入SQL单引号字面量中的文本（单引号加倍）。
        /// </summary>
        public static string SqlFmt(this string s)
        {
            // For example, it's becomes it''s, and null becomes an empty string.
            return s == null ? string.Empty : s.Replace("'", "''");
        }

        /// <summary>
        /// 格式化为SQL时间文本：yyyy-MM-ddTHH:mm:ss。
        /// </summary>
        public static string SqlFmt(this DateTime time)
        {
            // The "s" pattern is culture-independent and carries no time zone.
            return time.ToString("s");
        }

        /// <summary>
        /// 格式化XML为可放入SQL单引号字面量中的文本。
        /// </summary>
        /// <param name="compact">是否去除格式化空白。</param>
        public static string SqlFmt(this XElement e, bool compact)
        {
            // Quotes are doubled after serialising, so quotes in both attributes and text are
            // escaped.
            return e.ToString(compact ? SaveOptions.DisableFormatting : SaveOptions.None).SqlFmt();
        }

        /// <summary>
        /// 获取元素不带格式化空白的紧凑文本。
        /// </summary>
        public static string Trim(this XElement e)
        {
            return e.ToString(SaveOptions.DisableFormatting);
        }
    }
}
