using System;

namespace Bus.Apx
{
    /// <summary>
    /// CurrentApx发生变化时的事件参数。
    /// </summary>
    public class CurrentApxChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 获取当前ApxObject对象。
        /// </summary>
        public IApx CurrentApx { get; internal set; }
        /// <summary>
        /// 获取之前的ApxObject对象。
        /// </summary>
        public IApx PrevApx { get; internal set; }

        /// <summary>
        /// 内部使用的构造函数。
        /// </summary>
        internal CurrentApxChangedEventArgs() { }

        /// <summary>
        /// 创建一个CurrentApxChangedEventArgs类的新实例。
        /// </summary>
        /// <param name="cur">当前ApxObject对象。</param>
        /// <param name="prev">之前的ApxObject对象。</param>
        public CurrentApxChangedEventArgs(IApx cur, IApx prev)
        {
            // Setters are internal, so outside this assembly values can only be supplied through
            // this constructor.
            CurrentApx = cur; PrevApx = prev;
        }
    }
}
