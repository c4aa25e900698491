/*
 * Packs a Size into one int for the __M_ field that DownHelper builds.
 */
using System;
using System.Drawing;

namespace Bus.Tools
{
    internal static class InternalExtensions
    {
        public static int ToInt32(this Size s)
        {
            if(s.Width > ushort.MaxValue || s.Height > ushort.MaxValue)
            {
                throw new InvalidCastException("当前尺寸的宽或高超过了65535，无法转换为Int32。");
            }
            int ret = 0;
            // Width 3 and height 4 give (3 << 16) | 4 = 196612.
            ret |= s.Width << 16;
            ret |= s.Height;
            return ret;
        }
    }
}
