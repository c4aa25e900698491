using System;
using System.Windows.Forms;

namespace Bus.Apx
{
    /// <summary>
    /// 对Max对象的封装。
    /// </summary>
    public static class MaxC
    {
        /// <summary>
        /// 内部使用的设置实例的方法。
        /// </summary>
        /// <param name="m">要设置的实例。</param>
        public static void SetMaxObjectInstance(IMax m)
        {
            // Only one main window instance may be registered; a second call throws even if it
            // passes the same object or null.
            if (MaxObject != null) { throw new InvalidOperationException("主工作容器已经被设置了实例。"); }
            MaxObject = m;
        }

        /// <summary>
        /// 获取实例对象。
        /// </summary>
        public static IMax MaxObject { get; private set; }
    }
}
