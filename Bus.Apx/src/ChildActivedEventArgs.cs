using System;
using Bus.Core;

namespace Bus.Apx
{
    /// <summary>
    /// ChildActived事件的参数。
    /// </summary>
    public class ChildActivedEventArgs : EventArgs
    {
        /// <summary>
        /// 获取或设置激活的学生的运行时数据。
        /// </summary>
        public ChildInfo ActivedChild { get; set; }
    }
}
