/*
 * Builds the main window layout and registers the window and its parts with MaxC, ILForm and Apxs.
 * MainArea and RightArea read and write the child controls of the work area and right sidebar
 * panels that Apxs exposes. Setting a view through MainArea also shows that view's RightArea.
 */
using System.Drawing;
using System.Windows.Forms;
using Bus.Apx;
using Simple.Forms;

namespace Bus.Start
{
    /// <summary>
    /// 主窗口：左侧为学生列表，右边为框架（外层 SplitContainer 的 Panel1 内为工作区与状态栏，Panel2 为右部边栏）。
    /// 创建时登记为 ILForm.MainWindow、MaxC 的主窗口、Apxs 的框架面板和学生列表。
    /// </summary>
    public class MainForm : ILForm, IMax
    {
        private SplitContainer _frame;
        private SplitContainer _inner;
        private ChildrenList _children;

        /// <summary>
        /// 创建主窗口并登记；学生列表装入当前班级的孩子。
        /// </summary>
        /// <param name="userName">登录的用户名（显示在标题上）。</param>
        public MainForm(string userName)
        {
            Text = Program.AppName + " - " + userName;
            Size = new Size(1000, 680);
            StartPosition = FormStartPosition.CenterScreen;

            // _inner splits the left part of the frame into a work area above and a status bar
            // below. The fixed Panel2 keeps its size when the window is resized.
            _inner = new SplitContainer() { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, FixedPanel = FixedPanel.Panel2 };
            _frame = new SplitContainer() { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel2 };
            _frame.Panel1.Controls.Add(_inner);
            _children = new ChildrenList() { Dock = DockStyle.Left, Width = 200 };
            // 后加入的先停靠：学生列表在左，框架占其余部分。
            Controls.Add(_frame);
            Controls.Add(_children);
            // Leaves 32 pixels for the status bar below the work area and, on the next line, 220
            // pixels for the right sidebar.
            _inner.SplitterDistance = _inner.Height - 32;
            _frame.SplitterDistance = _frame.Width - 220;

            MaxC.SetMaxObjectInstance(this);
            ILForm.MainWindow = this;
            // The outer split container is given to Apxs as the frame that holds the work area,
            // status bar and sidebar.
            Apxs.SetMainPanel(_frame);
            Apxs.SetChildrenList(_children);
            // 还没有模块：状态栏与右部边栏收起。
            Apxs.VisibleStatusBar = Apxs.VisibleRightSitebar = false;
            // Fills the list with the children that the login loaded, before the window is shown.
            _children.ReloadChildren();
        }

        /// <summary>
        /// 获取或设置工作区中的画面；设置时其 RightArea 显示在右部边栏（为空时收起）。
        /// </summary>
        public IMaxChild MainArea
        {
            get { return Apxs.WorkAreaPanel.Child as IMaxChild; }
            set
            {
                Apxs.WorkAreaPanel.Child = value as Control;
                // A null view also clears the sidebar.
                RightArea = value == null ? null : value.RightArea;
            }
        }

        /// <summary>
        /// 获取或设置右部边栏的内容（为空时收起）。
        /// </summary>
        public Control RightArea
        {
            get { return Apxs.RightSitebarPanel.Child; }
            set { Apxs.RightSitebarPanel.Child = value; }
        }
    }
}
