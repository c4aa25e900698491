using System.Windows.Forms;

namespace Bus.Apx
{
    /// <summary>
    /// 框架对象接口。
    /// </summary>
    public interface IApx
    {
        /// <summary>
        /// 获取框架对象的名称。
        /// </summary>
        string ApxName { get; }
        /// <summary>
        /// 获取框架对象使用的状态栏对象。（可能为空）
        /// </summary>
        Control StatusBar { get; }
        /// <summary>
        /// 获取框架使用的右侧边栏对象。（可能为空）
        /// </summary>
        Control RightSitebar { get; }
        /// <summary>
        /// 当框架对象所用环境被设置时调用的方法。
        /// </summary>
        void Initialize();
    }
}
