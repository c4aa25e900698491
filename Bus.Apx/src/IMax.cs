using System.Windows.Forms;

namespace Bus.Apx
{
    /// <summary>
    /// 程序主窗口的接口。
    /// </summary>
    public interface IMax
    {
        /// <summary>
        /// 获取或设置主工作区。注意：由于C#暂时无法形成“获取和设置类型不同的访问器”，所以，应使用泛型的IMaxChild对象实现。
        /// </summary>
        IMaxChild MainArea { get; set; }
        /// <summary>
        /// 获取或设置右侧内容区域的内容。
        /// </summary>
        Control RightArea { get; set; }
    }

    /// <summary>
    /// IMax对象的MainArea属性的画面接口。
    /// </summary>
    public interface IMaxChild
    {
        /// <summary>
        /// 获取右侧内容区域的内容。
        /// </summary>
        Control RightArea { get; }
    }
}
