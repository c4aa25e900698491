/*
 * Keeps one static layout for the host window: SetMainPanel splits a SplitContainer into three
 * ApxPanel wrappers (work area, status bar, right sidebar), and they must exist before CurrentApx
 * is assigned. Assigning CurrentApx puts the IApx control into the work area and its status bar
 * and sidebar controls into the other two panels. It then calls Initialize, raises
 * CurrentApxChanged and stores the new value. ApxPanel holds at most one child, which is stretched
 * and anchored to fill its Panel. Setting a child to null collapses the status bar or sidebar
 * split, and a non-null child shows it again. The children list can be registered only once.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Bus.Apx
{
    /// <summary>
    /// 框架对象表
    /// </summary>
    public class Apxs
    {
        /// <summary>
        /// 当前应用的改变事件
        /// </summary>
        public static event CurrentApxChangedEventHandler CurrentApxChanged;

        private static SplitContainer s_main = null;

        /// <summary>
        /// 当前应用的事件参数
        /// </summary>
        private static CurrentApxChangedEventArgs s_curChangeArgs = new CurrentApxChangedEventArgs();

        /// <summary>
        /// 获取或设置当前的IApx对象（自动适应工作区、部署状态栏、设置右部边栏）。
        /// </summary>
        public static IApx CurrentApx
        {
            // Stays unchanged while CurrentApxChanged handlers run, so it still holds the previous
            // IApx and is copied into PrevApx.
            get { return s_curApx; }
            set
            {
                // An IApx that is not a Control gives null here, so the work area is emptied
                // instead of failing.
                Control c = value as Control;

                //设置工作区内容
                WorkAreaPanel.Child = c;

                //设置状态栏内容
                if (value != null)
                {
                    // Each Child assignment also shows or collapses its split panel, so a null
                    // StatusBar or RightSitebar hides that area.
                    StatusBarPanel.Child = value.StatusBar;
                    RightSitebarPanel.Child = value.RightSitebar;
                    // 框架对象所用的环境已设置好。
                    value.Initialize();
                }
                else
                {
                    // The chained assignment sets both panels to null, which collapses both the
                    // status bar and the sidebar splits.
                    StatusBarPanel.Child = RightSitebarPanel.Child = null;
                }

                //发出通知
                if (CurrentApxChanged != null)
                {
                    // One shared args instance is reused for every change, so a handler that keeps
                    // it will later see newer values.
                    s_curChangeArgs.CurrentApx = value;
                    s_curChangeArgs.PrevApx = s_curApx;
                    CurrentApxChanged(s_curChangeArgs);
                }

                // Assigned last so that both Initialize and the event handlers run before the
                // getter returns the new value.
                s_curApx = value;
            }
        }
        /// <summary>
        /// 当前的IApx对象
        /// </summary>
        private static IApx s_curApx = null;

        /// <summary>
        /// 工作区面板对象
        /// </summary>
        private static ApxPanel s_apxWork = null;
        /// <summary>
        /// 获取工作区面板对象。
        /// </summary>
        public static ApxPanel WorkAreaPanel { get { return s_apxWork; } }

        /// <summary>
        /// 工具区面板对象。
        /// </summary>
        private static ApxPanel s_apxTool = null;
        /// <summary>
        /// 获取工具区面板对象。
        /// </summary>
        public static ApxPanel StatusBarPanel { get { return s_apxTool; } }
        /// <summary>
        /// 右部边栏面板对象。
        /// </summary>
        private static ApxPanel s_rightPanel = null;

        /// <summary>
        /// 获取右部边栏面板对象。
        /// </summary>
        public static ApxPanel RightSitebarPanel { get { return s_rightPanel; } }

        /// <summary>
        /// 获取学生列表对象。
        /// </summary>
        public static _ChildrenList ChildrenList { get { return s_clist; } }

        /// <summary>
        /// 学生列表对象。
        /// </summary>
        private static _ChildrenList s_clist = null;

        /// <summary>
        /// 获取学生列表对应的对象。
        /// </summary>
        public static Control ChildrenListControl { get { return s_clistCtrl; } }

        /// <summary>
        /// 学生列表对应的控件。
        /// </summary>
        private static Control s_clistCtrl = null;

        /// <summary>
        /// 设置学生列表为指定的对象。
        /// </summary>
        /// <param name="list">新的学生列表对象。</param>
        public static void SetChildrenList(_ChildrenList list)
        {
            // Passing null leaves the list unset, so a later call is still allowed; a second
            // non-null call throws.
            if (s_clist != null) { throw new Exception("列表已经初始化。"); }
            s_clist = list;
            // The list must also be a Control, otherwise this cast throws after s_clist has
            // already been assigned.
            s_clistCtrl = (Control)list;
        }

        private static SplitContainer s_inner;
        /// <summary>
        /// 设置框架面板使用的SplitContainer。
        /// </summary>
        /// <param name="c">作为框架窗口的SplitContainer。</param>
        public static void SetMainPanel(SplitContainer c)
        {
            // Only the first call takes effect; later calls are ignored without error.
            if (s_main == null)
            {
                // Expects the first control in Panel1 to be a nested SplitContainer; otherwise
                // s_inner is null and the next line throws.
                s_inner = c.Panel1.Controls[0] as SplitContainer;
                // The implicit Panel-to-ApxPanel conversion creates the single wrapper that Child
                // later compares against by reference.
                s_apxWork = s_inner.Panel1;
                s_apxTool = s_inner.Panel2;

                s_rightPanel = c.Panel2;

                s_main = c;
            }
        }

        private static void s_main_SizeChanged(object sender, EventArgs e)
        {
            int w = s_main.Width - s_main.SplitterDistance - s_main.SplitterWidth;
            if (!s_main.Panel2.Width.Equals(w))
            {
                s_main.SplitterDistance = s_main.SplitterDistance;
                s_rightPanel.BaseControl.Width = w;
            }
        }

        /// <summary>
        /// 获取或设置是否显示右部边栏。
        /// </summary>
        public static bool VisibleRightSitebar
        {
            // Visible means not collapsed; this uses s_main, so it fails before SetMainPanel has
            // run.
            get { return !s_main.Panel2Collapsed; }
            set { s_main.Panel2Collapsed = !value; }
        }

        /// <summary>
        /// 获取或设置是否显示工具栏
        /// </summary>
        public static bool VisibleStatusBar
        {
            get { return !s_inner.Panel2Collapsed; }
            set { s_inner.Panel2Collapsed = !value; }
        }
    }

    /// <summary>
    /// 框架面板对象。
    /// </summary>
    public class ApxPanel
    {
        private Panel _base;
        internal Control BaseControl { get { return _base; } }
        private Control _child;
        private Control _oldPnt;

        internal ApxPanel(Panel c)
        {
            // Only the ControlAdded handler is attached, and it positions each child as it is
            // added.
            _base = c;
            _base.BackColor = System.Drawing.Color.Transparent;

            _base.ControlAdded += new ControlEventHandler(_base_ControlAdded);
        }

        private void _base_SizeChanged(object sender, EventArgs e)
        {
            if (_base.Controls.Count.Equals(1))
            {
                if (!_base.Size.Equals(_child.Size))
                {
                    _child.Size = _base.Size;
                }
            }
        }

        private void _base_ControlAdded(object sender, ControlEventArgs e)
        {
            // Runs after the add has happened, so a second child is already in the panel when this
            // throws; the Child setter removes the old child first to avoid this.
            if (_base.Controls.Count > 1) { throw new Exception("ApxPanel内只能设置一个子对象。"); }
            Control c = _base.Controls[0];
            c.Location = s_locate;
            // The child's size matches the panel, and anchoring on all four sides keeps it matched
            // when the panel resizes.
            c.Size = _base.Size;
            c.Anchor = s_anchor;
        }

        private void _base_ParentChanged(object sender, EventArgs e)
        {
            if(_oldPnt!=null&&_base.Parent==null)
            {
                _oldPnt.Controls.Add(_base);
            }
            else if (_base.Parent != null)
            {
                _oldPnt = _base.Parent;
            }
        }

        private static Point s_locate = new Point(0, 0);
        private static AnchorStyles s_anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

        /// <summary>
        /// 获取或设置框架面板中使用的控件内容。
        /// </summary>
        public Control Child
        {
            get { return _child; }
            set
            {
                if (_base.Controls.Count > 0)
                {
                    // Removes the single existing child before the new one is added, so the
                    // one-child rule holds.
                    _base.Controls.RemoveAt(0);
                }

                _child = value;

                if (value != null)
                {
                    _base.Controls.Add(value);
                }

                // ApxPanel does not override Equals, so these checks only match the wrapper
                // instances stored by SetMainPanel.
                if (this.Equals(Apxs.StatusBarPanel))
                {
                    Apxs.VisibleStatusBar = value != null;
                }
                else if (this.Equals(Apxs.RightSitebarPanel))
                {
                    Apxs.VisibleRightSitebar = value != null;
                }
            }
        }

        /// <summary>
        /// 隐式转换为ApxPanel。
        /// </summary>
        /// <param name="c">Panel对象。</param>
        /// <returns>转换后的ApxPanel。</returns>
        public static implicit operator ApxPanel(Panel c)
        {
            if (c != null)
            {
                // Each conversion creates a new wrapper, so two conversions of the same Panel give
                // unequal ApxPanels.
                return new ApxPanel(c);
            }
            return null;
        }

        /// <summary>
        /// 隐式转换为Panel对象。
        /// </summary>
        /// <param name="c">ApxPanel对象。</param>
        /// <returns>转换后的Panel对象。</returns>
        public static implicit operator Panel(ApxPanel c)
        {
            if (c != null)
            {
                // Gives back the wrapped Panel itself, not a copy.
                return c._base;
            }
            return null;
        }
    }
}
