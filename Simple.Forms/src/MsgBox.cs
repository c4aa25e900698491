/*
 * Shows a skinned modal message box as a replacement for the system one. Every public static Show
 * overload funnels into the ten-parameter Show. That overload moves onto a UI thread if needed,
 * creates a private MsgBox and fills it through SetParms (owner, icon and sound, buttons, error
 * code, help text and link, exception detail, checkbox). It then beeps, shows the box modally,
 * reads the stored button result and disposes the box. A static constructor loads the five images
 * and icons that every instance shares, and UILayout sizes and positions the box whenever it
 * becomes visible. DialogButton_Click records the choice in _result and hides the form, which ends
 * the modal call.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;


namespace Simple.Forms
{
    /// <summary>
    /// 4.0之前的UI交互框，所有属性或方法的默认值为None，
    /// 请优先使用方法Show，不推荐实例化MsgBox
    /// </summary>
    public class MsgBox : ILForm
    {
        #region 静态成员

        #region 系统windows声音

        /// <summary>
        /// These values equal the MessageBoxIcon enum values (Hand 0x10, Question 0x20, Exclamation
        /// 0x30, Asterisk 0x40), so SetParms can cast the icon straight to ushort and use the
        /// result both as the switch key for the image and as the MessageBeep sound type;
        /// MessageBoxIcon.None casts to 0, which is MB_OK.
        /// </summary>
        private const ushort MB_OK = 0x0000;
        private const ushort MB_ICONHAND = 0x0010;
        private const ushort MB_ICONQUESTION = 0x0020;
        private const ushort MB_ICONEXCLAMATION = 0x0030;
        private const ushort MB_ICONASTERISK = 0x0040;
        //声音类别
        ushort MB_CURRENT;
        /// <summary>
        /// Win32 MessageBeep from user32 plays the system sound registered for the given type; the
        /// static Show beeps before ShowDialog(owner), and the private ShowDialog beeps in the
        /// no-owner path.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "MessageBeep")]
        static extern void MessageBeep(ushort uType);

        #endregion

        #region 内置图片、图标

        /// <summary>
        /// Filled once by the static constructor and shared by every instance; index 0 is used for
        /// None and any unmapped icon, 1 Asterisk, 2 Question, 3 Exclamation, 4 Hand, matching the
        /// load order of the embedded resources.
        /// </summary>
        static Bitmap[] s_Images = new Bitmap[5];   //5种图片
        /// <summary>
        /// Each entry is built from the image at the same index, so SetParms can set the picture
        /// and the window icon from one index.
        /// </summary>
        static Icon[] s_Icons = new Icon[5];        //5种图片对应的图标

        #endregion

        /// <summary>
        /// 实例化类型
        /// </summary>
        static MsgBox()
        {
            // Any failure here is wrapped and rethrown; because it escapes a static constructor,
            // the runtime reports it as a TypeInitializationException and MsgBox stays unusable
            // for the rest of the application domain.
            try
            {
                //加载图片与图标
                Assembly a = Assembly.GetExecutingAssembly();
                // The resource order fixes the index mapping used in SetParms, so adding or
                // reordering resources means updating that switch too.
                var s = a.GetManifestResourceStream("Simple.Forms.Res.Box_Icon_Tips.ico");
                s_Images[0] = (Bitmap)Image.FromStream(s);
                s = a.GetManifestResourceStream("Simple.Forms.Res.Box_Icon_Info.ico");
                s_Images[1] = (Bitmap)Image.FromStream(s);
                s = a.GetManifestResourceStream("Simple.Forms.Res.Box_Icon_Help.ico");
                s_Images[2] = (Bitmap)Image.FromStream(s);
                s = a.GetManifestResourceStream("Simple.Forms.Res.Box_Icon_Warning.ico");
                s_Images[3] = (Bitmap)Image.FromStream(s);
                s = a.GetManifestResourceStream("Simple.Forms.Res.Box_Icon_Error.ico");
                s_Images[4] = (Bitmap)Image.FromStream(s);
                for (int i = 0; i < s_Images.Length; i++)
                {
                    // The icons are made from the already loaded bitmaps, so the images must all
                    // be loaded before this loop runs.
                    s_Icons[i] = Icon.FromHandle(s_Images[i].GetHicon());
                }
                // By default every box copies its style from the main window; callers can replace
                // this through BoxStyleParent before calling Show.
                BoxStyleParent = FormAutoStyle.FromMainWindow;
				
                //初始化静态量
                NULL_WIN = null;
                // These readonly statics are the "not supplied" values that the short Show
                // overloads forward; they are null, so each reaches SetParms as a missing
                // argument.
                NULL_STR = null;
                NULL_ERR = null;
            }
            catch (Exception ex)
            {
                // The inner exception keeps the real cause, for example a missing resource stream.
                throw new Exception("MsgBox类型初始化异常。", ex);
            }
        }

        /// <summary>
        /// 禁止关闭窗体的操作
        /// </summary>
        private static void s_box_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close with CloseReason.None is intercepted: it is cancelled and the form is
            // hidden instead, so the instance survives and can be shown again; other close reasons
            // pass through.
            if (e.CloseReason == CloseReason.None)
            {
                e.Cancel = true;
                (sender as Control).Hide();
            }
        }
        /// <summary>
        /// 获取或者设置当前对话框样式所依照的窗体对象，
        /// 如果为空则使用系统自带的样式
        /// </summary>
        public static FormAutoStyle BoxStyleParent { get; set; }
        #endregion

        #region 成员字段
        /// <summary>
        /// Set by SetParms; OnFormClosing writes the checkbox state back into it, so the caller's
        /// object holds the user's choice after Show returns.
        /// </summary>
        AlertChecker _alertChecker;
        /// <summary>
        /// Reset to None by SetParms and set only by DialogButton_Click, so a box closed without
        /// pressing a button reports DialogResult.None.
        /// </summary>
        DialogResult _result;					//对话框的结果
        /// <summary>
        /// Holds hlpLink only when it is non-empty; lnkHelp_LinkClicked opens it.
        /// </summary>
        private string link = string.Empty;		//“查看帮助”的链接地址
        #endregion

        #region 构造析构
        /// <summary>
        /// 私有化实例
        /// </summary>
        private MsgBox()
        {
            //初始设计界面
            this.InitializeComponent();

            //设置标签可覆盖其他控件
            labMsg.BorderColor = Color.Transparent;
            // The designer gives the label a gray border; clearing the border, gradient, light
            // width and radius lets the label draw transparently over neighbouring controls.
            labMsg.GradientStart = Color.Transparent;
            labMsg.GradientEnd = Color.Transparent;
            labMsg.LightWidth = 0;
            labMsg.Radius = 0;

            //事件
            this.VisibleChanged += new EventHandler(MsgBox_VisibleChanged);
        }
        #endregion

        #region 私有方法


        /// <summary>
        /// 可见性发生改变后打开布局
        /// </summary>
        private void MsgBox_VisibleChanged(object sender, EventArgs e)
        {
            // Layout waits until the form becomes visible, which is after SetParms has set every
            // text and visibility, so the measured sizes reflect the final content.
            if (Visible)
            {
                UILayout();
            }
        }
        /// <summary>
        /// 屏蔽基类的显示方法
        /// </summary>
        private new void Show()
        {
          
        }
        /// <summary>
        /// 播放提示音并以模态形式显示对话框
        /// </summary>
        private new void ShowDialog()
        {
            //播放声音
            MessageBeep(MB_CURRENT);

            //显示
            try
            {
                // Shows the box modally without an owner; the sound was played just above.
                base.ShowDialog();
            }
            catch
            {
                // If the modal show throws and an owner exists, the show is retried on the owner's
                // thread through Invoke; with no owner the exception is swallowed, nothing is
                // shown and the result stays None.
                if (Owner != null)
                {
                    Owner.Invoke(new Action(() =>
                    {
                        base.ShowDialog();
                    }));
                }
            }
        }


        /// <summary>
        /// 对话框的最终结果
        /// </summary>
        private new DialogResult DialogResult
        {
            // Hides the base DialogResult so the static Show reads _result, the value
            // DialogButton_Click recorded, rather than the form's own result.
            get { return _result; }
        }
        /// <summary>
        /// 设置对话框的参数
        /// </summary>
        private void SetParms(ILForm owner, string msgText, string caption, string errCode,
            string hlpMsg, string hlpLink, Exception ex,
            MessageBoxButtons button, MessageBoxIcon icon, AlertChecker alertChecker)
        {
            // Texts, owner, icon, buttons and optional sections are all set before the box is
            // shown, because UILayout positions controls from their visibility and size; any
            // failure is wrapped in one exception.
            try
            {
                //初始化界面
                this._alertChecker = alertChecker;
                labMsg.Text = msgText;
                // A null caption becomes an empty title, so the error-code suffix below can be
                // appended safely.
                Text = string.IsNullOrEmpty(caption) ? string.Empty : caption;

                //拥有者窗体对象
                if (owner != null)
                {
                    // An explicit owner always wins over the heuristics below.
                    Owner = owner;
                }
                else
                {
                    // Without an explicit owner, the active form is used only if it is alive, is
                    // not another MsgBox and has a non-empty title.
                    if (ActiveForm != null && !ActiveForm.IsDisposed
                        && !ActiveForm.GetType().Equals(this.GetType())
                        && ActiveForm.Text.Length > 0)
                    {
                        Owner = ActiveForm;
                    }
                    else if (ActiveForm == null || !ActiveForm.Equals(this)
                        || Owner == null)
                    {
                        // On this fallback path, any owner left from earlier is cleared unless the
                        // active form is this box and it already has an owner, so ownership is not
                        // carried over by mistake.
                        if (Owner != null)
                        {
                            Owner = null;
                        }
                    }
                    // Last resort: the first entry in Application.OpenForms that is not disposed
                    // and is not this box, whether or not it is visible.
                    if (Owner == null)  //如果为空寻找任意一个打开的窗体作为拥有者
                    {
                        foreach (Form form in Application.OpenForms)
                        {
                            if (!form.IsDisposed
                                && !form.Equals(this))
                            {
                                Owner = form;
                                break;
                            }
                        }
                    }
                }

                //创建声音指针
                this.MB_CURRENT = (ushort)icon;
                // Index 0 stays for MessageBoxIcon.None and any value not listed; for example
                // MessageBoxIcon.Error equals Hand (0x10) and gives index 4, and Information
                // equals Asterisk (0x40) and gives index 1.
                int imgIndex = 0;   //图片下标
                switch (MB_CURRENT)
                {
                    case MB_ICONHAND:
                        imgIndex = 4;
                        break;
                    case MB_ICONQUESTION:
                        imgIndex = 2;
                        break;
                    case MB_ICONEXCLAMATION:
                        imgIndex = 3;
                        break;
                    case MB_ICONASTERISK:
                        imgIndex = 1;
                        break;
                }
                //设置图标
                picIcon.BackgroundImage = s_Images[imgIndex];
                // The title-bar icon matches the picture beside the message.
                Icon = s_Icons[imgIndex];

                //警告复选框
                if (_alertChecker != null && !string.IsNullOrEmpty(_alertChecker.CheckText))
                {
                    uCheck.Text = _alertChecker.CheckText;
                    uCheck.Visible = true;
                    uCheck.Checked = _alertChecker.IsChecked;
                }
                else
                {
                    uCheck.Visible = false;
                }
                //设置按钮
                SetButton(button);

                //错误代码
                if (!string.IsNullOrEmpty(errCode))
                {
                    // The error code is appended to the title; for example caption "保存" with code
                    // "E01" gives "保存（错误代码：E01）", and an empty caption leaves only the suffix.
                    Text = Text + "（错误代码：" + errCode + "）";
                }
                //帮助信息
                if (!string.IsNullOrEmpty(hlpMsg))
                {
                    // The help label appears only with text; UILayout stacks it under the message
                    // when visible.
                    labHlp.Text = "帮助信息：\r\n" + hlpMsg;
                    labHlp.Visible = true;
                }
                else
                {
                    labHlp.Visible = false;
                }
                //帮助链接
                if (!string.IsNullOrEmpty(hlpLink))
                {
                    // The link target is stored separately because lnkHelp shows fixed text rather
                    // than the address.
                    link = hlpLink;
                    lnkHelp.Visible = true;
                }
                else
                {
                    lnkHelp.Visible = false;
                }
                //错误信息
                if (ex != null)
                {
                    // The detail text box lies below the buttons; UILayout sets the height so it
                    // is cut off until lnkDetail_LinkClicked expands the form.
                    txtDetail.Text = ErrBuilder.ToErrText(ex);
                    lnkDetail.Visible = txtDetail.Visible = true;
                    lnkDetail.Text = "查看详情>>";
                }
                else
                {
                    lnkDetail.Visible = txtDetail.Visible = false;
                }//取消详情

                //复位属性
                this._result = System.Windows.Forms.DialogResult.None;
            }
            catch (Exception err)
            {
                // Wrapping keeps the original cause as the inner exception.
                throw new Exception("创建消息对话框失败。", err);
            }
        }
        /// <summary>
        /// 设置按钮
        /// </summary>
        private void SetButton(MessageBoxButtons button)
        {
            // Each case shows exactly the buttons for that choice, hides the rest and focuses a
            // default button. Because flpBtns lays out its children in designer order (OK, Yes,
            // No, Cancel, Abort, Retry, Ignore), the visible buttons keep that order. OK and any
            // value not listed fall to the default case with a single OK button.
            switch (button)
            {
                case MessageBoxButtons.OKCancel:
                    btnOK.Visible = btnCancel.Visible = true;
                    btnYes.Visible = btnNo.Visible = btnAbort.Visible = btnRetry.Visible = btnIgnore.Visible = false;
                    btnOK.Focus();
                    break;
                case MessageBoxButtons.YesNo:
                    btnYes.Visible = btnNo.Visible = true;
                    btnOK.Visible = btnCancel.Visible = btnAbort.Visible = btnRetry.Visible = btnIgnore.Visible = false;
                    btnYes.Focus();
                    break;
                case MessageBoxButtons.YesNoCancel:
                    btnYes.Visible = btnNo.Visible = btnCancel.Visible = true;
                    btnOK.Visible = btnAbort.Visible = btnRetry.Visible = btnIgnore.Visible = false;
                    btnYes.Focus();
                    break;
                case MessageBoxButtons.RetryCancel:
                    btnRetry.Visible = btnCancel.Visible = true;
                    btnOK.Visible = btnAbort.Visible = btnYes.Visible = btnNo.Visible = btnIgnore.Visible = false;
                    btnRetry.Focus();
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                    btnAbort.Visible = btnRetry.Visible = btnIgnore.Visible = true;
                    btnOK.Visible = btnYes.Visible = btnNo.Visible = btnCancel.Visible = false;
                    // Retry, not Abort, gets the initial focus in the abort/retry/ignore set.
                    btnRetry.Focus();
                    break;
                default:
                    btnOK.Visible = true;
                    btnYes.Visible = btnNo.Visible = btnAbort.Visible = btnRetry.Visible = btnCancel.Visible = btnIgnore.Visible = false;
                    btnOK.Focus();
                    break;
            }
        }
        /// <summary>
        /// 加载事件
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            // The base load runs first, then the text colour is taken from the shared colour
            // table.
            base.OnLoad(e);
            //预置颜色表
            ForeColor = ColorTable.CaptionText;
        }
        /// <summary>
        /// 布局界面
        /// </summary>
        private void UILayout()
        {
            //标题宽度
            this.MinimumSize = Size.Empty;
            // MinimumSize is cleared first so the width can shrink; for example a label ending at
            // x=300 gives width 315.
            this.Width = labMsg.Right + 15;
            //标题高度
            Control underControl = labMsg;
            // The help label and help link are stacked under the message 10 pixels apart, and each
            // moves only if it is visible, so hidden parts leave no gap.
            if (labHlp.Visible)
            {
                labHlp.Top = underControl.Bottom + 10;
                underControl = labHlp;
            }
            if (lnkHelp.Visible)
            {
                lnkHelp.Top = underControl.Bottom + 10;
                underControl = lnkHelp;
            }
            // The buttons go 10 pixels below whichever is lower, the stacked text or the icon; for
            // example a text bottom of 60 against an icon bottom of 106 puts the buttons at 116.
            flpBtns.Top = (underControl.Bottom > picIcon.Bottom ? underControl.Bottom : picIcon.Bottom) + 10;
            // The checkbox shares the button band on the left, offset 13 pixels down from the
            // panel top.
            uCheck.Top = flpBtns.Top + 13;
            // The form ends 8 pixels below the buttons, which hides the detail box placed further
            // down.
            Height = flpBtns.Bottom + 8;
            //对话框宽度
            int neededWidth = uCheck.Width + flpBtns.Width + 35;
            if (Width < neededWidth)
            {
                Width = neededWidth;
            }
            //详情
            if (txtDetail.Visible)
            {
                // The detail box spans the form less 12 pixels and sits 15 pixels below the
                // buttons; forms narrower than 400 are widened, and the box follows because it is
                // anchored left and right.
                txtDetail.Width = Width - 12;
                txtDetail.Top = flpBtns.Bottom + 15;
                if (Width < 400)
                {
                    Width = 400;
                }
            }
            //定位窗体
            if (Owner == null)
            {
                // Without an owner the box is centred using the primary screen's working-area
                // size.
                Location = new Point((Screen.PrimaryScreen.WorkingArea.Width - Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - Height) / 2);
            }
            else
            {
                // With an owner the box is centred over it and takes its back colour, which
                // triggers OnBackColorChanged to recolour the buttons.
                Location = new Point(Owner.Location.X + (Owner.Width - Width) / 2,
                    Owner.Location.Y + (Owner.Height - Height) / 2);
                BackColor = Owner.BackColor;
            }
            // The computed size becomes the minimum, so the user cannot shrink the box below its
            // content.
            this.MinimumSize = Size;
        }
        #endregion

        #region 静态方法

        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText)
        {
            // Resolves to the (string, string) overload, which gives an OK button and no icon.
            return Show(msgText, NULL_STR);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, MessageBoxIcon icon)
        {
            // NULL_WIN leaves the owner to be chosen by SetParms.
            return Show(NULL_WIN, msgText, NULL_STR, MessageBoxButtons.OK, icon);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, MessageBoxIcon icon)
        {
            return Show(NULL_WIN, msgText, caption, MessageBoxButtons.OK, icon);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption)
        {
            // Adds an OK button and then, in the next overload, MessageBoxIcon.None.
            return Show(msgText, caption, MessageBoxButtons.OK);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, MessageBoxButtons button)
        {
            return Show(msgText, caption, button, MessageBoxIcon.None);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, MessageBoxButtons button, MessageBoxIcon icon)
        {
            return Show(NULL_WIN, msgText, caption, button, icon);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, MessageBoxButtons button, MessageBoxIcon icon, AlertChecker alertChecker)
        {
            return Show(NULL_WIN, msgText, caption, button, icon, alertChecker);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(ILForm owner, string msgText, string caption,
            MessageBoxButtons button, MessageBoxIcon icon)
        {
            return Show(owner, msgText, caption, NULL_STR, NULL_STR, NULL_STR, NULL_ERR, button, icon);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(ILForm owner, string msgText, string caption,
            MessageBoxButtons button, MessageBoxIcon icon, AlertChecker alertChecker)
        {
            return Show(owner, msgText, caption, NULL_STR, NULL_STR, NULL_STR, NULL_ERR, button, icon, alertChecker);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, string errCode,
            MessageBoxButtons button, MessageBoxIcon icon)
        {
            // The (ILForm) cast picks the owner-taking overload and lets the error code reach the
            // title.
            return Show((ILForm)null, msgText, caption, errCode, NULL_STR, NULL_STR, NULL_ERR, button, icon);
        }


        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, string errCode, string hlpMsg, string hlpLink)
        {
            return Show((ILForm)null, msgText, caption, errCode, hlpMsg, hlpLink, NULL_ERR, MessageBoxButtons.OK, MessageBoxIcon.None);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, string errCode, string hlpMsg, string hlpLink, MessageBoxButtons button)
        {
            return Show((ILForm)null, msgText, caption, errCode, hlpMsg, hlpLink, NULL_ERR, button, MessageBoxIcon.None);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, string errCode, string hlpMsg, string hlpLink, MessageBoxButtons button, MessageBoxIcon icon)
        {
            return Show((ILForm)null, msgText, caption, errCode, hlpMsg, hlpLink, NULL_ERR, button, icon);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(Exception ex)
        {
            // ex is dereferenced for its Message before any check, so it must be non-null; the
            // caption is fixed and the icon is always Error.
            return Show((ILForm)null, ex.Message, "错误", ErrBuilder.GetErrCode(ex), ErrBuilder.GetHelpMessage(ex), ErrBuilder.GetHelpLink(ex), ex, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string caption, Exception ex)
        {
            // ex.Message is read before the null test on ex, so a null ex never reaches that test.
            return Show((ILForm)null, ex.Message, caption, ErrBuilder.GetErrCode(ex), ErrBuilder.GetHelpMessage(ex), ErrBuilder.GetHelpLink(ex), ex, MessageBoxButtons.OK, ex != null ? MessageBoxIcon.Error : MessageBoxIcon.None);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string caption, Exception ex, MessageBoxButtons button)
        {
            return Show((ILForm)null, ex.Message, caption, ErrBuilder.GetErrCode(ex), ErrBuilder.GetHelpMessage(ex), ErrBuilder.GetHelpLink(ex), ex, button, ex != null ? MessageBoxIcon.Error : MessageBoxIcon.None);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string caption, Exception ex, MessageBoxButtons button, MessageBoxIcon icon)
        {
            return Show((ILForm)null, ex.Message, caption, ErrBuilder.GetErrCode(ex), ErrBuilder.GetHelpMessage(ex), ErrBuilder.GetHelpLink(ex), ex, button, icon);
        }


        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, Exception ex)
        {
            // Each ErrBuilder call is guarded, so a null ex gives no code, help or detail and the
            // icon falls back to None; a non-null ex adds all of these with the Error icon.
            return Show((ILForm)null, msgText, caption, ex == null ? null : ErrBuilder.GetErrCode(ex), ex == null ? null : ErrBuilder.GetHelpMessage(ex), ex == null ? null : ErrBuilder.GetHelpLink(ex), ex, MessageBoxButtons.OK, ex != null ? MessageBoxIcon.Error : MessageBoxIcon.None);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, Exception ex, MessageBoxButtons button)
        {
            return Show((ILForm)null, msgText, caption, ex == null ? null : ErrBuilder.GetErrCode(ex), ex == null ? null : ErrBuilder.GetHelpMessage(ex), ex == null ? null : ErrBuilder.GetHelpLink(ex), ex, button, ex != null ? MessageBoxIcon.Error : MessageBoxIcon.None);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, Exception ex, MessageBoxButtons button, MessageBoxIcon icon)
        {
            return Show((ILForm)null, msgText, caption, ex == null ? null : ErrBuilder.GetErrCode(ex), ex == null ? null : ErrBuilder.GetHelpMessage(ex), ex == null ? null : ErrBuilder.GetHelpLink(ex), ex, button, icon);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(string msgText, string caption, Exception ex, MessageBoxButtons button, MessageBoxIcon icon, AlertChecker alertChecker)
        {
            return Show((ILForm)null, msgText, caption, ex == null ? null : ErrBuilder.GetErrCode(ex), ex == null ? null : ErrBuilder.GetHelpMessage(ex), ex == null ? null : ErrBuilder.GetHelpLink(ex), ex, button, icon, alertChecker);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(ILForm owner, string msgText, string caption, Exception ex, MessageBoxButtons button, MessageBoxIcon icon)
        {
            // Forwards a null AlertChecker, so no checkbox is shown.
            return Show(owner, msgText, caption, ex == null ? null : ErrBuilder.GetErrCode(ex), ex == null ? null : ErrBuilder.GetHelpMessage(ex), ex == null ? null : ErrBuilder.GetHelpLink(ex), ex, button, icon, null);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(ILForm owner, string msgText, string caption, Exception ex, MessageBoxButtons button, MessageBoxIcon icon, AlertChecker alertChecker)
        {
            return Show(owner, msgText, caption, ex == null ? null : ErrBuilder.GetErrCode(ex), ex == null ? null : ErrBuilder.GetHelpMessage(ex), ex == null ? null : ErrBuilder.GetHelpLink(ex), ex, button, icon, alertChecker);
        }

        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(ILForm owner, string msgText, string caption, string hlpMsg, string hlpLink, MessageBoxButtons button, MessageBoxIcon icon)
        {
            // No error code and no exception, so only the help sections can appear.
            return Show(owner, msgText, caption, NULL_STR, hlpMsg, hlpLink, NULL_ERR, button, icon, null);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(ILForm owner, string msgText, string caption, string errCode, string hlpMsg, string hlpLink, MessageBoxButtons button, MessageBoxIcon icon)
        {
            return Show(owner, msgText, caption, errCode, hlpMsg, hlpLink, NULL_ERR, button, icon, null);
        }

        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(ILForm owner, string msgText, string caption,
            string errCode, string hlpMsg, string hlpLink, Exception ex,
            MessageBoxButtons button, MessageBoxIcon icon)
        {
            return Show(owner, msgText, caption, errCode, hlpMsg, hlpLink, ex, button, icon, null);
        }
        /// <summary>
        /// 显示消息对话框
        /// </summary>
        public static DialogResult Show(ILForm owner, string msgText, string caption,
            string errCode, string hlpMsg, string hlpLink, Exception ex,
            MessageBoxButtons button, MessageBoxIcon icon, AlertChecker alertChecker)
        {
            // Stays None unless a box is shown and a button pressed.
            DialogResult result = DialogResult.None;
            // The form used for the thread check is the main window, then the active form, then
            // the supplied owner.
            Form form = ILForm.MainWindow ?? Form.ActiveForm;
            if (form == null && owner != null)      //尝试使用拥有者窗体
            {
                form = owner;
            }
            // With no reference form, or when the current thread already owns it, the box is built
            // and shown right here.
            if (form == null || !form.InvokeRequired)
            {
                MsgBox box = new MsgBox();
                box.SetParms(owner, msgText, caption, errCode, hlpMsg, hlpLink, ex, button, icon, alertChecker);
                
                if (box.Owner != null)
                {
                    // The global style is applied only when an owner was found.
                    box.AutoStyle = BoxStyleParent;
                    Form owr = box.Owner;
                    MessageBeep(box.MB_CURRENT);
                    box.ShowDialog(owr);
                    box.Owner = null;//ShowDialog之后窗体归属还原
                    // Focus returns to the owner once the modal call ends.
                    owr.Activate();
                    if (!owr.TopMost)   //关闭对话框后，排除拥有者窗体一闪而过的状况
                    {
                        owr.TopMost = true;
                        owr.TopMost = false;
                    }
                }
                else
                {
                    // The private ShowDialog plays the beep here; the owner branch above plays it
                    // itself, since ShowDialog(owr) binds to the base overload that takes an owner.
                    box.ShowDialog();
                }
                // Read after the modal call returns; DialogButton_Click has stored the chosen
                // button by then.
                result = box.DialogResult;
                // A new box is created for every call, so each one is disposed here.
                box.Dispose();
            }
            else
            {
                // From another thread, the same Show runs again on the reference form's thread,
                // where InvokeRequired is false; result is captured by the closure. Invoke is
                // synchronous, and the event is set at the end of the delegate and waited on
                // afterwards. If the inner Show throws, Invoke rethrows on the caller and WaitOne
                // is not reached.
                AutoResetEvent autoSet = new AutoResetEvent(false);
                form.Invoke(new Action(
                    () =>                       //任何窗体都必须要有拥有者窗体，否则弹出窗体无效（和MessageBox一样）
                    {
                        result = Show(owner, msgText, caption, errCode, hlpMsg, hlpLink, ex, button, icon, alertChecker);
                        autoSet.Set();
                    }));
                autoSet.WaitOne();
                autoSet.Close();
            }
            return result;
        }
        #endregion

        #region 响应事件

        /// <summary>
        /// 按钮点击事件
        /// </summary>
        private void DialogButton_Click(object sender, EventArgs e)
        {
            // The result comes from the sender's designer name, so renaming a button means
            // updating its case here; a name not listed leaves _result unchanged.
            Button btn = sender as Button;
            switch (btn.Name)
            {
                case "btnOK":
                    _result = DialogResult.OK;
                    break;
                case "btnYes":
                    _result = DialogResult.Yes;
                    break;
                case "btnNo":
                    _result = DialogResult.No;
                    break;
                case "btnCancel":
                    _result = DialogResult.Cancel;
                    break;
                case "btnAbort":
                    _result = DialogResult.Abort;
                    break;
                case "btnRetry":
                    _result = DialogResult.Retry;
                    break;
                case "btnIgnore":
                    _result = DialogResult.Ignore;
                    break;
            }
            // Hiding the modal form makes ShowDialog return, after which the static Show reads
            // _result.
            Hide();
        }

        /// <summary>
        /// 栏位显示详情
        /// </summary>
        private void lnkDetail_LinkClicked(object sender, EventArgs e)
        {
            // The box counts as collapsed while its height ends above the bottom of the detail
            // box. Expanding grows it to that bottom plus 6 and allows resizing. Collapsing resets
            // the height to 8 below the buttons; for example a button bottom of 145 gives 153.
            if (Height < txtDetail.Bottom)
            {
                Height = txtDetail.Bottom + 6;
                lnkDetail.Text = "<<隐藏详情";
                MinimumSize = Size;
                MaximizeBox = CanResize = true;
            }
            else
            {
                MinimumSize = new Size(Width, flpBtns.Bottom + 8);
                Height = MinimumSize.Height;
                lnkDetail.Text = "查看详情>>";
                MaximizeBox = CanResize = false;
            }
        }
        /// <summary>
        /// 查看帮助
        /// </summary>
        private void lnkHelp_LinkClicked(object sender, EventArgs e)
        {
            // The stored link is passed to Process.Start only when it is non-empty.
            if (!string.IsNullOrEmpty(link))
            {
                Process.Start(link);
            }
        }
        /// <summary>
        /// 背景颜色发生改变
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            base.OnBackColorChanged(e);
            // The null check skips back-colour changes raised before InitializeComponent has
            // created the buttons; after that, all seven take the table's base colour whatever the
            // new form colour is.
            if (btnOK != null)
            {
                btnOK.SkinColor = btnYes.SkinColor = btnNo.SkinColor = btnAbort.SkinColor = btnRetry.SkinColor = btnCancel.SkinColor = btnIgnore.SkinColor = ColorTable.BaseBack;
            }
        }
        /// <summary>
        /// 激活窗体
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }
        /// <summary>
        /// 尺寸发生改变
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            //重定义详细信息大小
            if (txtDetail.Top < Height)
            {
                // While the detail box starts inside the form, it fills down to 8 pixels above the
                // bottom edge; for example height 400 and top 160 give 232, so expanding or
                // maximising enlarges it.
                txtDetail.Height = Height - txtDetail.Top - 8;
            }
        }
        /// <summary>
        /// 闭合窗体
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Copies the checkbox back to the caller's AlertChecker when the form closes.
            if (_alertChecker != null)	//记录复选框的值
            {
                _alertChecker.IsChecked = uCheck.Checked;
            }
        }
        /// <summary>
        /// 窗体关闭后激活拥有者窗体
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (Owner != null)
            {
                // Setting and clearing TopMost raises the owner above other windows without
                // leaving it topmost.
                Owner.TopMost = true;
                Owner.TopMost = false;
            }
        }
        #endregion

        #region 释放资源
        protected override void Dispose(bool disposing)
        {
            // The designer component container is released before the base form's resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MsgBox));
            this.picIcon = new System.Windows.Forms.PictureBox();
            this.uCheck = new System.Windows.Forms.CheckBox();
            this.flpBtns = new System.Windows.Forms.FlowLayoutPanel();
            this.btnOK = new Simple.Forms.ILButton();
            this.btnYes = new Simple.Forms.ILButton();
            this.btnNo = new Simple.Forms.ILButton();
            this.btnCancel = new Simple.Forms.ILButton();
            this.btnAbort = new Simple.Forms.ILButton();
            this.btnRetry = new Simple.Forms.ILButton();
            this.btnIgnore = new Simple.Forms.ILButton();
            this.lnkDetail = new System.Windows.Forms.Label();
            this.txtDetail = new System.Windows.Forms.TextBox();
            this.labHlp = new System.Windows.Forms.Label();
            this.lnkHelp = new System.Windows.Forms.Label();
            this.labMsg = new Simple.Forms.SLabel();
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
            this.flpBtns.SuspendLayout();
            this.SuspendLayout();
            // 
            // picIcon
            // 
            this.picIcon.BackColor = System.Drawing.Color.Transparent;
            this.picIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.picIcon.Location = new System.Drawing.Point(17, 42);
            this.picIcon.Name = "picIcon";
            this.picIcon.Size = new System.Drawing.Size(64, 64);
            this.picIcon.TabIndex = 1;
            this.picIcon.TabStop = false;
            // 
            // uCheck
            // 
            this.uCheck.AutoSize = true;
            this.uCheck.BackColor = System.Drawing.Color.Transparent;
            this.uCheck.Location = new System.Drawing.Point(18, 142);
            this.uCheck.Name = "uCheck";
            this.uCheck.Size = new System.Drawing.Size(78, 16);
            this.uCheck.TabIndex = 2;
            this.uCheck.Text = "checkBox1";
            this.uCheck.UseVisualStyleBackColor = false;
            // 
            // flpBtns
            // 
            this.flpBtns.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.flpBtns.AutoSize = true;
            this.flpBtns.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flpBtns.BackColor = System.Drawing.Color.Transparent;
            this.flpBtns.Controls.Add(this.btnOK);
            this.flpBtns.Controls.Add(this.btnYes);
            this.flpBtns.Controls.Add(this.btnNo);
            this.flpBtns.Controls.Add(this.btnCancel);
            this.flpBtns.Controls.Add(this.btnAbort);
            this.flpBtns.Controls.Add(this.btnRetry);
            this.flpBtns.Controls.Add(this.btnIgnore);
            this.flpBtns.Location = new System.Drawing.Point(114, 129);
            this.flpBtns.Name = "flpBtns";
            this.flpBtns.Size = new System.Drawing.Size(462, 29);
            this.flpBtns.TabIndex = 3;
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.Transparent;
            this.btnOK.Location = new System.Drawing.Point(3, 3);
            this.btnOK.Name = "btnOK";
            this.btnOK.RoundStyle = Simple.Forms.RoundStyle.All;
            this.btnOK.Size = new System.Drawing.Size(60, 23);
            this.btnOK.SkinColor = System.Drawing.Color.Transparent;
            this.btnOK.TabIndex = 0;
            this.btnOK.Text = "确定(&O)";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.DialogButton_Click);
            // 
            // btnYes
            // 
            this.btnYes.BackColor = System.Drawing.Color.Transparent;
            this.btnYes.Location = new System.Drawing.Point(69, 3);
            this.btnYes.Name = "btnYes";
            this.btnYes.RoundStyle = Simple.Forms.RoundStyle.All;
            this.btnYes.Size = new System.Drawing.Size(60, 23);
            this.btnYes.SkinColor = System.Drawing.Color.Transparent;
            this.btnYes.TabIndex = 0;
            this.btnYes.Text = "是(&Y)";
            this.btnYes.UseVisualStyleBackColor = false;
            this.btnYes.Click += new System.EventHandler(this.DialogButton_Click);
            // 
            // btnNo
            // 
            this.btnNo.BackColor = System.Drawing.Color.Transparent;
            this.btnNo.Location = new System.Drawing.Point(135, 3);
            this.btnNo.Name = "btnNo";
            this.btnNo.RoundStyle = Simple.Forms.RoundStyle.All;
            this.btnNo.Size = new System.Drawing.Size(60, 23);
            this.btnNo.SkinColor = System.Drawing.Color.Transparent;
            this.btnNo.TabIndex = 0;
            this.btnNo.Text = "否(&N)";
            this.btnNo.UseVisualStyleBackColor = false;
            this.btnNo.Click += new System.EventHandler(this.DialogButton_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.Location = new System.Drawing.Point(201, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.RoundStyle = Simple.Forms.RoundStyle.All;
            this.btnCancel.Size = new System.Drawing.Size(60, 23);
            this.btnCancel.SkinColor = System.Drawing.Color.Transparent;
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "取消(&C)";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.DialogButton_Click);
            // 
            // btnAbort
            // 
            this.btnAbort.BackColor = System.Drawing.Color.Transparent;
            this.btnAbort.Location = new System.Drawing.Point(267, 3);
            this.btnAbort.Name = "btnAbort";
            this.btnAbort.RoundStyle = Simple.Forms.RoundStyle.All;
            this.btnAbort.Size = new System.Drawing.Size(60, 23);
            this.btnAbort.SkinColor = System.Drawing.Color.Transparent;
            this.btnAbort.TabIndex = 0;
            this.btnAbort.Text = "终止(&A)";
            this.btnAbort.UseVisualStyleBackColor = false;
            this.btnAbort.Click += new System.EventHandler(this.DialogButton_Click);
            // 
            // btnRetry
            // 
            this.btnRetry.BackColor = System.Drawing.Color.Transparent;
            this.btnRetry.Location = new System.Drawing.Point(333, 3);
            this.btnRetry.Name = "btnRetry";
            this.btnRetry.RoundStyle = Simple.Forms.RoundStyle.All;
            this.btnRetry.Size = new System.Drawing.Size(60, 23);
            this.btnRetry.SkinColor = System.Drawing.Color.Transparent;
            this.btnRetry.TabIndex = 0;
            this.btnRetry.Text = "重试(&R)";
            this.btnRetry.UseVisualStyleBackColor = false;
            this.btnRetry.Click += new System.EventHandler(this.DialogButton_Click);
            // 
            // btnIgnore
            // 
            this.btnIgnore.BackColor = System.Drawing.Color.Transparent;
            this.btnIgnore.Location = new System.Drawing.Point(399, 3);
            this.btnIgnore.Name = "btnIgnore";
            this.btnIgnore.RoundStyle = Simple.Forms.RoundStyle.All;
            this.btnIgnore.Size = new System.Drawing.Size(60, 23);
            this.btnIgnore.SkinColor = System.Drawing.Color.Transparent;
            this.btnIgnore.TabIndex = 0;
            this.btnIgnore.Text = "忽略(&I)";
            this.btnIgnore.UseVisualStyleBackColor = false;
            this.btnIgnore.Click += new System.EventHandler(this.DialogButton_Click);
            // 
            // lnkDetail
            // 
            this.lnkDetail.AutoSize = true;
            this.lnkDetail.BackColor = System.Drawing.Color.Transparent;
            this.lnkDetail.ForeColor = System.Drawing.Color.Blue;
            this.lnkDetail.Location = new System.Drawing.Point(16, 116);
            this.lnkDetail.Name = "lnkDetail";
            this.lnkDetail.Size = new System.Drawing.Size(65, 12);
            this.lnkDetail.TabIndex = 4;
            this.lnkDetail.TabStop = true;
            this.lnkDetail.Text = "查看详情>>";
            this.lnkDetail.Click += new System.EventHandler(this.lnkDetail_LinkClicked);
            // 
            // txtDetail
            // 
            this.txtDetail.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtDetail.BackColor = System.Drawing.SystemColors.Window;
            this.txtDetail.Location = new System.Drawing.Point(6, 177);
            this.txtDetail.Multiline = true;
            this.txtDetail.Name = "txtDetail";
            this.txtDetail.ReadOnly = true;
            this.txtDetail.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtDetail.Size = new System.Drawing.Size(575, 172);
            this.txtDetail.TabIndex = 5;
            // 
            // labHlp
            // 
            this.labHlp.AutoSize = true;
            this.labHlp.BackColor = System.Drawing.Color.Transparent;
            this.labHlp.Location = new System.Drawing.Point(97, 70);
            this.labHlp.Name = "labHlp";
            this.labHlp.Size = new System.Drawing.Size(41, 12);
            this.labHlp.TabIndex = 6;
            this.labHlp.Text = "label1";
            // 
            // lnkHelp
            // 
            this.lnkHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkHelp.AutoSize = true;
            this.lnkHelp.BackColor = System.Drawing.Color.Transparent;
            this.lnkHelp.Font = new System.Drawing.Font("宋体", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lnkHelp.ForeColor = System.Drawing.Color.Blue;
            this.lnkHelp.Location = new System.Drawing.Point(489, 107);
            this.lnkHelp.Name = "lnkHelp";
            this.lnkHelp.Size = new System.Drawing.Size(85, 13);
            this.lnkHelp.TabIndex = 7;
            this.lnkHelp.TabStop = true;
            this.lnkHelp.Text = "查看帮助信息";
            this.lnkHelp.Click += new System.EventHandler(this.lnkHelp_LinkClicked);
            // 
            // labMsg
            // 
            this.labMsg.AutoSize = true;
            this.labMsg.BackColor = System.Drawing.Color.Transparent;
            this.labMsg.BackgroundAnchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)));
            this.labMsg.BackgroundFeatheredStyle = ((Simple.Forms.FeatheredStyle)((Simple.Forms.FeatheredStyle.Bottom | Simple.Forms.FeatheredStyle.Right)));
            this.labMsg.BorderColor = System.Drawing.Color.Gray;
            this.labMsg.FeatheredColor = System.Drawing.Color.Transparent;
            this.labMsg.GlassHeight = 0F;
            this.labMsg.GradientStart = System.Drawing.Color.Transparent;
            this.labMsg.InnerBorder = true;
            this.labMsg.LightWidth = 0;
            this.labMsg.Location = new System.Drawing.Point(97, 45);
            this.labMsg.Name = "labMsg";
            this.labMsg.Radius = 0;
            this.labMsg.RoundStyle = Simple.Forms.RoundStyle.All;
            this.labMsg.Size = new System.Drawing.Size(47, 15);
            this.labMsg.TabIndex = 8;
            this.labMsg.Text = "sLabel1";
            // 
            // MsgBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.SkyBlue;
            this.CanResize = false;
            this.ClientSize = new System.Drawing.Size(587, 355);
            this.Controls.Add(this.labHlp);
            this.Controls.Add(this.lnkHelp);
            this.Controls.Add(this.labMsg);
            this.Controls.Add(this.txtDetail);
            this.Controls.Add(this.lnkDetail);
            this.Controls.Add(this.flpBtns);
            this.Controls.Add(this.uCheck);
            this.Controls.Add(this.picIcon);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.IconImage = ((System.Drawing.Bitmap)(resources.GetObject("$this.IconImage")));
            this.IconMargin = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MsgBox";
            ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
            this.flpBtns.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Designer-created controls; the seven ILButton fields sit in flpBtns in fixed order and
        /// share DialogButton_Click.
        /// </summary>
        protected PictureBox picIcon;
        protected CheckBox uCheck;
        protected FlowLayoutPanel flpBtns;
        protected Label lnkDetail;
        ILButton btnOK;
        ILButton btnYes;
        ILButton btnNo;
        ILButton btnCancel;
        ILButton btnAbort;
        ILButton btnRetry;
        ILButton btnIgnore;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Read-only multiline box for the exception text, placed below the buttons and shown only
        /// when an exception is passed.
        /// </summary>
        private TextBox txtDetail;
        protected Label lnkHelp;
        /// <summary>
        /// Message label; UILayout takes the form width from its right edge.
        /// </summary>
        private SLabel labMsg;
        protected Label labHlp;

        /// <summary>
        /// 没有传递参数的Windows窗体时的默认值
        /// </summary>
        public static readonly ILForm NULL_WIN;
        /// <summary>
        /// 没有传递参数的字符串时的默认值
        /// </summary>
        public static readonly string NULL_STR;
        /// <summary>
        /// 没有传递参数的Exception对象时的默认值
        /// </summary>
        public static readonly Exception NULL_ERR;
    }
}
