/*
 * Shared text helpers: the current culture, a case-insensitive ordinal comparer,
 * ASCII-to-full-width conversion, and a Decrypt that accepts only empty input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Simple
{
    /// <summary>
    /// 文本编码、比较和格式化的公共设施。
    /// </summary>
    public static class TextEncoder
    {
        /// <summary>
        /// 获取格式化文本时使用的当前区域性信息。
        /// </summary>
        public static IFormatProvider CurrentCultureInfo
        {
            get { return CultureInfo.CurrentCulture; }
        }

        /// <summary>
        /// 获取忽略大小写的字符串相等比较器。
        /// </summary>
        public static IEqualityComparer<string> StringIgnoreCaseEqualiter
        {
            get { return StringComparer.OrdinalIgnoreCase; }
        }

        /// <summary>
        /// 获取整数的全角文本。
        /// </summary>
        public static string GetFullWidth(int n)
        {
            // Formatting with the invariant culture keeps plain ASCII digits and '-', so -12
            // becomes "－１２".
            return GetFullWidth(n.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// 将文本中的半角字符（ASCII 可见字符和空格）转换为全角字符。
        /// </summary>
        public static string GetFullWidth(string s)
        {
            // Null and empty are returned unchanged.
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (c == ' ')
                {
                    // Space maps to the ideographic space U+3000, because adding 0xFEE0 to 0x20
                    // would give U+FF00, which is not a space.
                    sb.Append('\u3000');
                }
                else if (c > ' ' && c < '\u007f')
                {
                    // '!' (0x21) through '~' (0x7E) shift by 0xFEE0 into U+FF01 through U+FF5E.
                    // For example, 'A' (0x41) becomes U+FF21.
                    sb.Append((char)(c + 0xFEE0));
                }
                else
                {
                    // Control characters, DEL and non-ASCII characters pass through unchanged.
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 解密文本。空文本解密为空字符串；加密内容不予解密。
        /// </summary>
        /// <param name="cipherText">密文。</param>
        /// <returns>空字符串。</returns>
        /// <exception cref="NotSupportedException">密文不为空。</exception>
        public static string Decrypt(string cipherText)
        {
            // Null and empty both give an empty string, so callers never receive null from
            // Decrypt.
            if (string.IsNullOrEmpty(cipherText))
            {
                return string.Empty;
            }
            throw new NotSupportedException("不支持解密隐藏的文本。");
        }
    }
}
