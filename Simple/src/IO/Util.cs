using System;

namespace Simple.IO
{
    /// <summary>
    /// 数值与字节之间的转换（小端字节序）。
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// 将 32 位整数转换为 4 个字节。
        /// </summary>
        public static byte[] ToBytes(int value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// 将 64 位整数转换为 8 个字节，低位在前。
        /// </summary>
        public static byte[] ToBytes(long value)
        {
            return BitConverter.GetBytes(value);
        }

        /// <summary>
        /// 将字节数组开头的 4 个字节转换为 32 位整数。
        /// </summary>
        public static int ToInt32(byte[] buffer)
        {
            return BitConverter.ToInt32(buffer, 0);
        }

        /// <summary>
        /// 将字节数组中指定位置起的若干个字节（最多 4 个，低位在前）转换为 32 位整数。
        /// </summary>
        public static int ToInt32(byte[] buffer, int offset, int count)
        {
            int value = 0;
            for (int i = Math.Min(count, 4) - 1; i >= 0; i--)
            {
                value = (value << 8) | buffer[offset + i];
            }
            return value;
        }
    }
}
