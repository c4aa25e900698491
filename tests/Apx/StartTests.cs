using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Bus.Apx;
using Bus.Core;
using Bus.Start;
using Bus.Tools;
using Simple;
using Simple.Forms;
using StandInServer;
using Xunit;

namespace Tests.Apx
{
    /// <summary>
    /// P1、A1-A3：程序的启动（Program.Start 对替身服务器登录）建立的主窗口、框架与学生列表。
    /// MaxC 与 Apxs 的登记一个进程只能一次，所以各用例共用第一次成功启动的主窗口，可按任意顺序运行。
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Stays null until a start returns a window and passes the NotNull check, so a failed
        /// first start is tried again by the next Main() call.
        /// </summary>
        static MainForm s_main;
        /// <summary>启动刚完成时的登记与会话（别的用例之后可能改动它们）。</summary>
        static ILForm s_window;
        static string s_session;
        static object[] s_relogin;

        /// <summary>在空闲端口启动替身服务器，ReqHelper 指向它；用户数据库放在新的临时目录。</summary>
        static void Serve()
        {
            // Both arguments are 0, and the port actually used is read back from StandIn.ThhpPort
            // on the next line, so ReqHelper follows whichever port this server instance bound.
            StandIn.Start(0, 0);
            ReqHelper.ServerTHHPPort = StandIn.ThhpPort;
            // A new GUID in "N" format (32 hex digits, no dashes) gives each Serve call its own
            // directory, so each start, including the wrong-password one, begins on a user
            // database no earlier start has written.
            string dir = Path.Combine(Path.GetTempPath(), "apx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Pather.UserDBFile = Path.Combine(dir, "user.db");
        }

        /// <summary>以 wangli 启动一次程序并显示主窗口。</summary>
        static MainForm Main()
        {
            if (s_main == null)
            {
                Serve();
                // Stopping the server in finally also covers a start that throws; the NotNull
                // check and the caching below run only after the server is down.
                try { s_main = Program.Start(new[] { "wangli", "wl2024" }); }
                finally { StandIn.Stop(); }
                Assert.NotNull(s_main);
                s_window = ILForm.MainWindow;
                s_session = ReqHelper.SessionCode;
                s_relogin = ReqHelper.ReloginArgs;
                // Showing and pumping messages before any test reads sizes lets the checks on row
                // widths, panel sizes and visibility see the laid-out form.
                s_main.Show();
                XInput.Pump(300);
            }
            return s_main;
        }

        /// <summary>
        /// Joins child names with commas for compact log entries: a null sequence gives "null", an
        /// empty one gives "", so A2's cleared selection logs "Selected:陈思远&gt;".
        /// </summary>
        static string Names(IEnumerable<ChildInfo> children)
        {
            return children == null ? "null" : string.Join(",", children.Select(c => c.Name));
        }

        /// <summary>
        /// Preorder walk of every descendant of c (c itself excluded), where each child comes
        /// before its own children; P1 uses it to read the message box's texts and to find its
        /// btnOK button.
        /// </summary>
        static IEnumerable<Control> All(Control c)
        {
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
        }

        [Fact]
        public void P1_StartLogsInRecordsTheLoginAndListsTheChildren()
        {
            MainForm main = Main();
            // Assert.Same compares references: the window returned by Start must be the very
            // object registered as ILForm.MainWindow and as MaxC.MaxObject.
            Assert.Same(main, s_window);
            Assert.Same(main, MaxC.MaxObject);
            Assert.True(main.Visible);
            Assert.Contains("wangli", main.Text);
            Assert.Equal(8, s_session.Length);
            // The cached relogin args must be exactly the command-line user and password;
            // CoreTests later relogs with ReqHelper.ReloginArgs.
            Assert.Equal(new object[] { "wangli", "wl2024" }, s_relogin);
            // The current class after login has ID 11, the same ClassID that CoreTests writes into
            // its Files rows.
            Assert.Equal(11, ClassInfo.Current.ID);

            // The login is stored under the user name with auto-login on and the password kept;
            // LastLogin only has to fall within the last 10 minutes, which leaves room for a slow
            // first start.
            RecentLogin.LoginItem rec = RecentLogin.GetRecentLogin("wangli");
            Assert.True(rec.AutoLogin && rec.UserPwd == "wl2024");
            Assert.True((DateTime.Now - rec.LastLogin).TotalMinutes < 10);

            // 学生列表在主窗口里，按学号列出班上的孩子，每行可见。
            var list = (ChildrenList)Apxs.ChildrenList;
            Assert.Same(list, Apxs.ChildrenListControl);
            Assert.Same(main, list.FindForm());
            Assert.Equal("李小明,张悦,陈思远,刘可欣", string.Join(",", list.Items.Select(i => i.Text)));
            Assert.Equal("2024001", list.Items[0].SubItems[0].Text);
            // Each row must be visible, wider than 50 pixels, and end within the list's height, so
            // all four children show without scrolling.
            Assert.All(list.Items, i => Assert.True(i.Visible && i.Width > 50 && i.Bottom <= list.Height));

            // 框架：外层 SplitContainer 的 Panel1 内为工作区与状态栏，Panel2 为右部边栏。
            var work = (Panel)Apxs.WorkAreaPanel;
            var frame = (SplitContainer)((Panel)Apxs.RightSitebarPanel).Parent;
            Assert.Same(frame.Panel1, ((SplitContainer)work.Parent).Parent);
            Assert.True(work.Width > 300 && work.Height > 300);
            // The list must end at or before the outer frame's left edge, so it never overlaps the
            // work area or the sidebar.
            Assert.True(list.Right <= frame.Left);
        }

        [Fact]
        public void P1_WrongPasswordIsShownInAMsgBox()
        {
            // Stays null if no message box appears, and the Contains check at the end then fails;
            // WhileShown runs the callback on the box, which reads its visible texts and then
            // clicks btnOK to close it, after which Start must return null.
            string shown = null;
            Serve();
            try
            {
                Assert.Null(XInput.WhileShown(() => Program.Start(new[] { "wangli", "wrong" }), box =>
                {
                    // Joining every visible descendant's text with "|" finds the error text
                    // wherever it sits in the box's layout.
                    shown = string.Join("|", All(box).Where(c => c.Visible).Select(c => c.Text));
                    All(box).OfType<Button>().First(b => b.Name == "btnOK").PerformClick();
                }));
            }
            finally
            {
                StandIn.Stop();
            }
            Assert.Contains("用户名或密码错误", shown);
        }

        /// <summary>框架中显示的模块：一个控件，可带状态栏和右部边栏。</summary>
        class Module : UserControl, IApx
        {
            public Module(string name, Control statusBar, Control rightSitebar)
            {
                ApxName = name; StatusBar = statusBar; RightSitebar = rightSitebar;
            }
            public string ApxName { get; private set; }
            public Control StatusBar { get; private set; }
            public Control RightSitebar { get; private set; }
            public int Initialized;
            public void Initialize() { Initialized++; }
        }

        [Fact]
        public void A1_CurrentApxShowsModulesWithAndWithoutTheirBars()
        {
            Main();
            var bar = new Label { Text = "状态" };
            var side = new Label { Text = "边栏" };
            var full = new Module("full", bar, side);
            var bare = new Module("bare", null, null);
            IApx before = Apxs.CurrentApx;
            var log = new List<string>();
            // Logs each switch as "current<previous", with "-" for null; a switch from nothing to
            // full logs "full<-".
            CurrentApxChangedEventHandler h = e => log.Add((e.CurrentApx == null ? "-" : e.CurrentApx.ApxName) + "<" + (e.PrevApx == null ? "-" : e.PrevApx.ApxName));
            Apxs.CurrentApxChanged += h;
            try
            {
                // Setting CurrentApx docks the module in the work area at the area's client size,
                // and moves its status bar and sidebar into their panels, showing both.
                Apxs.CurrentApx = full;
                XInput.Pump();
                var work = (Panel)Apxs.WorkAreaPanel;
                Assert.Same(work, full.Parent);
                Assert.Equal(work.ClientSize, full.Size);
                Assert.Same((Panel)Apxs.StatusBarPanel, bar.Parent);
                Assert.Same((Panel)Apxs.RightSitebarPanel, side.Parent);
                Assert.True(Apxs.VisibleStatusBar && Apxs.VisibleRightSitebar);
                Assert.True(bar.Visible && side.Visible && bar.Height > 0 && side.Width > 0);
                Assert.Equal(1, full.Initialized);

                // Switching to a module without bars detaches the previous module and its bar, and
                // hides both bar panels.
                Apxs.CurrentApx = bare;
                XInput.Pump();
                Assert.Same(work, bare.Parent);
                Assert.Null(full.Parent);
                Assert.Null(bar.Parent);
                Assert.False(Apxs.VisibleStatusBar || Apxs.VisibleRightSitebar);
                // 状态栏与边栏收起后，工作区占满框架。
                Assert.Equal(((Panel)Apxs.RightSitebarPanel).Parent.Height, work.Height);

                // The first entry's previous name comes from whatever was current before this
                // test, because the tests share one main window.
                Assert.Equal(new[] { "full<" + (before == null ? "-" : before.ApxName), "bare<full" }, log);
                Assert.Same(bare, Apxs.CurrentApx);
            }
            finally
            {
                Apxs.CurrentApxChanged -= h;
                // Resetting to null leaves no test module docked in the shared main window for the
                // other tests.
                Apxs.CurrentApx = null;
            }
        }

        [Fact]
        public void A2_ChildrenListSelectsChecksAndRaisesItsEvents()
        {
            Main();
            var list = (ChildrenList)Apxs.ChildrenList;
            // Reloading first gives this test the same rows whatever earlier tests did; finally
            // reloads again after turning the check boxes off.
            list.ReloadChildren();
            _ChildrenList cl = list;
            var log = new List<string>();
            SelectChildrenChangedEventHandler sel = (s, e) => log.Add(e.EventType + ":" + Names(e.OldSelect) + ">" + Names(e.NewSelect));
            ChildActivedEventHandler act = (s, e) => log.Add("active:" + e.ActivedChild.Name);
            cl.SelectChildrenChanged += sel;
            cl.ChildActived += act;
            try
            {
                // SetSelection takes a child ID (int) or a student number (string); an unknown ID
                // (999) clears the selection and still raises Selected with an empty new list.
                cl.SetSelection(102);
                Assert.Equal("张悦", Names(cl.GetSelect()));
                cl.SetSelection("2024003");
                Assert.Equal("陈思远", Names(cl.GetSelect()));
                cl.SetSelection(999);
                Assert.Empty(cl.GetSelect());
                Assert.Equal(new[] { "Selected:>张悦", "Selected:张悦>陈思远", "Selected:陈思远>" }, log);

                log.Clear();
                cl.ShowCheckBox = true;
                // SetChecked replaces the checked set, from IDs or from a comma-separated list of
                // student numbers where spaces are allowed; setting the same set again (without
                // the space) raises no event, hence only two log entries.
                cl.SetChecked(101, 104);
                Assert.Equal("李小明,刘可欣", Names(cl.GetChecked()));
                cl.SetChecked("2024002, 2024003");
                Assert.Equal("张悦,陈思远", Names(cl.GetChecked()));
                cl.SetChecked("2024002,2024003");
                Assert.Equal(new[] { "Checked:>李小明,刘可欣", "Checked:李小明,刘可欣>张悦,陈思远" }, log);
                Assert.True(list.Items[1].Checked && !list.Items[0].Checked);

                // 鼠标在列表中的行上：勾选框、按点取学生、双击激活。
                log.Clear();
                XInput.Pump();
                ILListItem row = list.Items[3];
                // The point 60 pixels into row 3 is mapped through screen coordinates into list
                // coordinates, which is what GetChildByPoint expects.
                Point inList = list.PointToClient(row.PointToScreen(new Point(60, row.Height / 2)));
                Assert.Equal("刘可欣", cl.GetChildByPoint(inList).Name);
                // The protected handlers are invoked by reflection on the row: a press at x=6
                // toggles the check box, which adds 刘可欣 to the checked set, and a double click at
                // x=60 activates her.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(row, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 6, row.Height / 2, 0) });
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(row, new object[] { new MouseEventArgs(MouseButtons.Left, 2, 60, row.Height / 2, 0) });
                Assert.Equal(new[] { "Checked:张悦,陈思远>张悦,陈思远,刘可欣", "active:刘可欣" }, log);
            }
            finally
            {
                cl.SelectChildrenChanged -= sel;
                cl.ChildActived -= act;
                cl.ShowCheckBox = false;
                list.ReloadChildren();
            }
        }

        /// <summary>
        /// A second IMax, used only to show that MaxC refuses another registration once the start
        /// has made one.
        /// </summary>
        class OtherMax : IMax
        {
            public IMaxChild MainArea { get; set; }
            public Control RightArea { get; set; }
        }

        /// <summary>
        /// Main-area content with its own RightArea, which A3 shows in the main window.
        /// </summary>
        class Screen : Panel, IMaxChild
        {
            public Control RightArea { get; set; }
        }

        [Fact]
        public void A3_MaxCHoldsTheMainWindowWhoseAreasShowAScreen()
        {
            MainForm main = Main();
            // The start already registered the main window and the children list, so both calls
            // throw; Assert.Throws<Exception> demands exactly Exception, not a subtype.
            Assert.Throws<InvalidOperationException>(() => MaxC.SetMaxObjectInstance(new OtherMax()));
            Assert.Throws<Exception>(() => Apxs.SetChildrenList(new ChildrenList()));
            Assert.Same(main, MaxC.MaxObject);

            var screen = new Screen { RightArea = new Label { Text = "详情" } };
            try
            {
                // Setting MainArea puts the screen in the work area and its RightArea in the right
                // sidebar, which turns visible; the getters then return the same objects.
                MaxC.MaxObject.MainArea = screen;
                XInput.Pump();
                Assert.Same((Panel)Apxs.WorkAreaPanel, screen.Parent);
                Assert.Same((Panel)Apxs.RightSitebarPanel, screen.RightArea.Parent);
                Assert.True(Apxs.VisibleRightSitebar);
                Assert.Same(screen, MaxC.MaxObject.MainArea);
                Assert.Same(screen.RightArea, MaxC.MaxObject.RightArea);

                // Clearing only RightArea is enough to hide the sidebar while the screen stays in
                // place.
                MaxC.MaxObject.RightArea = null;
                Assert.False(Apxs.VisibleRightSitebar);
            }
            finally
            {
                // Clearing MainArea in finally detaches the screen even if a check failed; the
                // line after it checks that the screen has no parent.
                MaxC.MaxObject.MainArea = null;
            }
            Assert.Null(screen.Parent);
        }
    }
}
