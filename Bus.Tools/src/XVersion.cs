/*
 * Parses version text with System.Version and packs its four parts into a single int, one byte per
 * part from major down to revision.
 */
using System;

namespace Bus.Tools
{
    /// <summary>
    /// 软件版本号，如“1.2.3.4”。可转换为整数：主、次、生成、修订号各占一个字节（高位到低位）。
    /// </summary>
    public class XVersion
    {
        private Version _ver;

        /// <summary>
        /// 由版本文本（如“1.2.3.4”）创建版本号。
        /// </summary>
        public XVersion(string text)
        {
            // System.Version throws on text that does not have two to four numeric parts.
            _ver = new Version(text);
        }

        /// <summary>
        /// 版本的整数形式：主版本号&lt;&lt;24 | 次版本号&lt;&lt;16 | 生成号&lt;&lt;8 | 修订号，各段超过255时抛出异常。
        /// </summary>
        public static explicit operator int(XVersion v)
        {
            // Build and Revision are -1 when the text leaves them out, and Max turns that into 0,
            // so "1.2" gives the parts 1, 2, 0 and 0.
            int[] parts = { v._ver.Major, v._ver.Minor, Math.Max(v._ver.Build, 0), Math.Max(v._ver.Revision, 0) };
            int ret = 0;
            foreach (int p in parts)
            {
                if (p > byte.MaxValue)
                {
                    throw new InvalidCastException(string.Format("版本号“{0}”的某段超过了255，无法转换为Int32。", v));
                }
                ret = (ret << 8) | p;
            }
            return ret;
        }

        /// <summary>
        /// 返回版本文本，与创建时的文本相同。
        /// </summary>
        public override string ToString()
        {
            return _ver.ToString();
        }
    }
}
