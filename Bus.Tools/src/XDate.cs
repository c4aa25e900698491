using System;

namespace Bus.Tools
{
    /// <summary>
    /// 程序时钟。
    /// </summary>
    public static class XDate
    {
        /// <summary>
        /// 程序时钟认可的最小时间（1900-01-01），可存入服务器的日期字段。
        /// </summary>
        public static readonly DateTime MinValue = new DateTime(1900, 1, 1);

        /// <summary>
        /// 获取当前时间。
        /// </summary>
        public static DateTime Now
        {
            get { return DateTime.Now; }
        }
    }
}
