using Bus.Core;
using System.Drawing;

namespace Bus.Apx
{
    /// <summary>
    /// 学生列表对象。
    /// </summary>
    public interface _ChildrenList
    {
        /// <summary>
        /// 选择发生变化时触发。
        /// </summary>
        event SelectChildrenChangedEventHandler SelectChildrenChanged;
        /// <summary>
        /// 学生被框架激活时触发。
        /// </summary>
        event ChildActivedEventHandler ChildActived;

        /// <summary>
        /// 获取或设置是否显示复选框。
        /// </summary>
        bool ShowCheckBox { get; set; }

        /// <summary>
        /// 获取或设置是否允许多选。
        /// </summary>
        bool MultiSelect { get; set; }

        /// <summary>
        /// 选择指定id的学生。
        /// </summary>
        /// <param name="id">学生id。</param>
        void SetSelection(int id);
        /// <summary>
        /// 选择指定学号的学生。
        /// </summary>
        /// <param name="stuNum">学号。</param>
        void SetSelection(string stuNum);

        /// <summary>
        /// 勾选指定Id的学生。
        /// </summary>
        /// <param name="ids">需要勾选的学生Id。</param>
        void SetChecked(params int[] ids);

        /// <summary>
        /// 勾选指定学号的学生。
        /// </summary>
        /// <param name="stuNums">需要勾选的学生学号（多个以逗号隔开）。</param>
        void SetChecked(string stuNums);

        /// <summary>
        /// 在指定的原点获取学生运行时信息。
        /// </summary>
        /// <param name="point">指定的原点。</param>
        /// <returns>学生的运行时信息。</returns>
        ChildInfo GetChildByPoint(Point point);

        /// <summary>
        /// 获取选择的学生运行时信息。
        /// </summary>
        /// <returns>已经选择的学生运行时信息。</returns>
        ChildInfo[] GetSelect();

        /// <summary>
        /// 获取勾选的学生运行时信息。
        /// </summary>
        /// <returns>已经勾选的学生运行时信息。</returns>
        ChildInfo[] GetChecked();

        /// <summary>
        /// 重新装入学生列表。
        /// </summary>
        void ReloadChildren();
    }
}
