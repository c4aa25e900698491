/*
 * Opens MsgBox dialogs through XInput.WhileShown and compares the DialogResult each one returns.
 * WhileShown finds the visible box, runs checks on it and clicks a button to end the modal call.
 * The tests cover which buttons each MessageBoxButtons value shows, and an exception box with a
 * code, help text, a help link and collapsible details styled after the main window. They also
 * cover an alert check box written back into its AlertChecker, and overloads passed a null
 * exception. Controls are looked up by name, so these name strings must match the dialog's own
 * controls.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Simple;
using Simple.Forms;
using Xunit;

namespace Tests.Window
{
    /// <summary>
    /// F10 MsgBox：按钮的结果、异常的错误代码 / 帮助 / 详情、“不再提示”复选框写回，以及传入空异常。
    /// </summary>
    public class MsgBoxTests
    {
        /// <summary>
        /// Searches child controls recursively and requires exactly one match, so a missing or
        /// duplicated name fails the test.
        /// </summary>
        static Control C(Form box, string name)
        {
            return box.Controls.Find(name, true).Single();
        }

        [Fact]
        public void YesNo_returns_the_clicked_buttons_result()
        {
            var result = XInput.WhileShown(() => MsgBox.Show("要删除这条记录吗？", "确认", MessageBoxButtons.YesNo, MessageBoxIcon.Question), box =>
            {
                // YesNo shows only Yes and No, and clicking No must end the dialog with
                // DialogResult.No.
                Assert.True(C(box, "btnYes").Visible && C(box, "btnNo").Visible);
                Assert.False(C(box, "btnOK").Visible || C(box, "btnCancel").Visible);
                XInput.Click(C(box, "btnNo"));
            });
            Assert.Equal(DialogResult.No, result);

            result = XInput.WhileShown(() => MsgBox.Show("确定要删除李小二的成长记录吗？", "删除", MessageBoxButtons.RetryCancel, MessageBoxIcon.Question), box =>
            {
                Assert.True(C(box, "btnRetry").Visible && C(box, "btnCancel").Visible);
                Assert.False(C(box, "btnIgnore").Visible || C(box, "btnOK").Visible || C(box, "btnAbort").Visible, "RetryCancel 只有重试与取消");
                Control msg = C(box, "labMsg");
                // Looks for dark pixels from three quarters of the label's width onward, so a long
                // message must be drawn out to its right-hand part.
                Assert.True(XInput.Inked(msg, msg.Width * 3 / 4, 0), "整句都画出（右四分之一也有字）：" + msg.Size);
                XInput.Click(C(box, "btnRetry"));
            });
            Assert.Equal(DialogResult.Retry, result);
        }

        [Fact]
        public void Exception_shows_its_code_help_text_link_and_details_in_the_main_windows_style()
        {
            // The main window gets its own back colour so the test can check that the dialog
            // copies the main window's colour table.
            using (var main = new ILForm { Text = "主窗口", BackColor = Color.SeaGreen, StartPosition = FormStartPosition.Manual,
                Location = new Point(0, 0), Size = new Size(700, 500) })
            {
                main.Show();
                // 对话框以活动窗体为拥有者；别的用例留下的窗体不影响（否则取第一个打开的窗体）。
                XInput.Activate(main);
                // MainWindow is saved here and restored in the finally block, so other tests keep
                // their own value.
                ILForm prev = ILForm.MainWindow;
                ILForm.MainWindow = main;
                XInput.Pump(300);
                try
                {
                    // The arguments are the error code, message, help text and help link; the
                    // title must gain the code, labHlp must show the help text, and the details
                    // must hold the message and the link.
                    Exception ex = ErrBuilder.NewException("E1024", "保存幼儿档案失败。", "请检查网络后重试。", "http://127.0.0.1/help");
                    var result = XInput.WhileShown(() => MsgBox.Show("保存失败", ex), box =>
                    {
                        Assert.Same(main, box.Owner);
                        Assert.Equal(main.ColorTable.BaseBack, box.ColorTable.BaseBack);
                        Assert.Equal("保存失败（错误代码：E1024）", box.Text);
                        Assert.True(C(box, "labHlp").Visible);
                        Assert.Contains("请检查网络后重试。", C(box, "labHlp").Text);
                        Assert.True(C(box, "lnkHelp").Visible);

                        Control detail = C(box, "txtDetail");
                        // The details start below the box's bottom edge, and the box cannot be
                        // resized until lnkDetail expands it.
                        Assert.True(box.Height <= detail.Top, "详情起初收起");
                        Assert.False(box.CanResize);
                        XInput.Click(C(box, "lnkDetail"));
                        Assert.True(box.Height >= detail.Bottom, "点“查看详情”后展开：" + box.Height + " / " + detail.Bottom);
                        Assert.True(box.CanResize);
                        Assert.Contains("保存幼儿档案失败。", detail.Text);
                        Assert.Contains("http://127.0.0.1/help", detail.Text);
                        XInput.Click(C(box, "btnOK"));
                    });
                    Assert.Equal(DialogResult.OK, result);
                }
                finally
                {
                    ILForm.MainWindow = prev;
                    // Clearing the active-window record stops this form from being taken as the
                    // owner of later dialogs.
                    XInput.Activate(null);
                }
            }
        }

        [Fact]
        public void Alert_checker_box_is_shown_and_written_back()
        {
            // The box starts unchecked, so the click can be seen written back into IsChecked after
            // the box closes.
            var checker = new AlertChecker { CheckText = "以后不再提示", IsChecked = false };
            var result = XInput.WhileShown(() => MsgBox.Show("已清空回收站。", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Information, checker), box =>
            {
                var check = (CheckBox)C(box, "uCheck");
                Assert.True(check.Visible);
                Assert.Equal("以后不再提示", check.Text);
                // Clicks near the left edge at x=6 rather than at the centre of the check box.
                XInput.Click(check, 6, check.Height / 2);
                Assert.True(check.Checked);
                XInput.Click(C(box, "btnCancel"));
            });
            Assert.Equal(DialogResult.Cancel, result);
            // IsChecked is written back even though the dialog was cancelled.
            Assert.True(checker.IsChecked);
        }

        [Fact]
        public void A_null_exception_gives_a_plain_box()
        {
            // The cast selects the overload that takes an Exception; with null, the title stays
            // plain and the detail and help controls stay hidden.
            var result = XInput.WhileShown(() => MsgBox.Show("已保存。", "提示", (Exception)null), box =>
            {
                Assert.Equal("提示", box.Text);
                Assert.False(C(box, "lnkDetail").Visible || C(box, "labHlp").Visible || C(box, "lnkHelp").Visible);
                XInput.Click(C(box, "btnOK"));
            });
            Assert.Equal(DialogResult.OK, result);

            // 带按钮与图标（及复选框、拥有者）的重载同样接受空异常。
            var none = new Func<DialogResult>[] {
                () => MsgBox.Show("已保存。", "提示", (Exception)null, MessageBoxButtons.OK, MessageBoxIcon.Information),
                () => MsgBox.Show("已保存。", "提示", (Exception)null, MessageBoxButtons.OK, MessageBoxIcon.Information, null),
                () => MsgBox.Show((ILForm)null, "已保存。", "提示", (Exception)null, MessageBoxButtons.OK, MessageBoxIcon.Information),
                () => MsgBox.Show((ILForm)null, "已保存。", "提示", (Exception)null, MessageBoxButtons.OK, MessageBoxIcon.Information, null) };
            // Each overload runs in turn, and every one must show a box without the detail link or
            // help label and return OK.
            foreach (var show in none)
                Assert.Equal(DialogResult.OK, XInput.WhileShown(show, box =>
                {
                    Assert.False(C(box, "lnkDetail").Visible || C(box, "labHlp").Visible);
                    XInput.Click(C(box, "btnOK"));
                }));
        }
    }
}
