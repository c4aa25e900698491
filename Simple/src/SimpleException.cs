using System;

namespace Simple
{
    /// <summary>
    /// 带有名称的程序异常，调用者可按名称区分异常的种类。
    /// </summary>
    public class SimpleException : Exception
    {
        /// <summary>
        /// 以指定的错误消息初始化“SimpleException”类的新实例。
        /// </summary>
        /// <param name="message">错误消息。</param>
        public SimpleException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 获取或设置异常的名称。
        /// </summary>
        public string Name { get; set; }
    }
}
