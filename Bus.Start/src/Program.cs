/*
 * Starts the client: it sets up WinForms, logs in, and runs the main window, exiting with 1 when
 * no window was created. Start logs in with command-line or remembered credentials, then passes
 * the reply to InitLoginInfo. It stores the session code and relogin arguments, remembers the
 * login, and builds MainForm. That order matters because MainForm loads the children that
 * InitLoginInfo sets.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Bus.Core;
using Bus.Tools;
using Simple.Forms;
using Simple.Net;

namespace Bus.Start
{
    /// <summary>
    /// 程序入口：读取设置、登录、记录登录、打开主窗口。
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 程序名称（窗口与消息框的标题）。
        /// </summary>
        internal const string AppName = "幼儿园教师客户端";

        /// <summary>
        /// 程序入口。命令行：用户名 密码；省略时用最近登录中设为自动登录的一项。
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Unhandled exceptions on the UI thread are shown in a message box instead of ending
            // the program.
            Application.ThreadException += (s, e) => MsgBox.Show("程序发生错误。", AppName, e.Exception);
            MainForm main = Start(args);
            if (main == null)
            {
                return 1;
            }
            Application.Run(main);
            return 0;
        }

        /// <summary>
        /// 以命令行的用户名和密码（没有时取 RecentLogin 中自动登录的一项）登录，填写当前教师、幼儿园、班级和孩子，
        /// 记录登录并建立主窗口。登录不成功或出错时以 MsgBox 显示原因并返回 null。
        /// </summary>
        /// <param name="args">命令行参数：用户名 密码。</param>
        /// <returns>主窗口；登录不成功时为 null。</returns>
        public static MainForm Start(string[] args)
        {
            try
            {
                string user = "", pwd = "";
                // A single argument means an empty password. With no arguments and no auto-login
                // entry, both stay empty and the request is still sent.
                if (args.Length > 0)
                {
                    user = args[0];
                    pwd = args.Length > 1 ? args[1] : "";
                }
                else
                {
                    RecentLogin.LoginItem auto = RecentLogin.GetLogins().FirstOrDefault(l => l.AutoLogin);
                    if (auto != null)
                    {
                        user = auto.UserName;
                        pwd = auto.UserPwd;
                    }
                }

                // ReqHelper 从 set.config 读取服务器地址（ServerHost）。
                string reply;
                using (THHPResponse resp = ReqHelper.Get(ReqHelper.ReloginMethod, user, pwd))
                {
                    reply = resp.ReceiveText();
                    // For a non-zero code, the reply text itself is shown as the reason.
                    if (resp.ResponseCode != 0)
                    {
                        MsgBox.Show(reply, AppName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return null;
                    }
                }
                // Runs only after a successful reply, and the returned session code is kept for
                // later requests.
                ReqHelper.SessionCode = UserInfo.InitLoginInfo(reply);
                ReqHelper.ReloginArgs = new object[] { user, pwd };
                // The login is remembered with auto-login on, so a later start without arguments
                // reuses it.
                RecentLogin.Set(user, pwd, true);
                return new MainForm(user);
            }
            catch (Exception ex)
            {
                // Any exception, including one from a malformed reply, shows a message and ends
                // the login with null.
                MsgBox.Show("登录时发生错误。", AppName, ex);
                return null;
            }
        }
    }
}
