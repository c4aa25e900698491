/*
 * Checks how several Simple.Forms controls and helpers measure, draw and respond on real forms:
 * SLabel wrapping, Rectangle.GetZoom, SControlSelector's active and lost looks, SplitPanel
 * dragging, MatchTextBox validation and the FeatheredSize type converter. Most tests show the
 * controls with XInput.Show, drive them with simulated mouse and keys, then read sizes, positions
 * or pixels back. The converter test changes the thread culture and restores it in finally.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Bus.Utils;
using Simple.Forms;
using Simple.Forms.Drawing;
using Xunit;

namespace Tests.Forms
{
    /// <summary>
    /// F2 SLabel、F4 SControlSelector、F7 SplitPanel、F8 MatchTextBox、F11 FeatheredSizeConverter。
    /// </summary>
    public class LayoutTests
    {
        [Fact]
        public void SLabel_auto_size_wraps_long_text_within_MaximumSize()
        {
            // A single-character label, so its height is one line; many's height is compared to it
            // to count lines.
            var one = new SLabel { AutoSize = true, MaximumSize = new Size(150, 0), GradientStart = Color.White, GradientEnd = Color.White, Text = "短" };
            var many = new SLabel { Location = new Point(0, 40), AutoSize = true, MaximumSize = new Size(150, 0), ForeColor = Color.Black,
                GradientStart = Color.White, GradientEnd = Color.White, BorderColor = Color.Transparent, LightWidth = 0,
                Text = "幼儿园的孩子们今天在操场上做游戏，老师记录下每个孩子的表现和成长。" };
            var line = new SLabel { Location = new Point(0, 170), AutoSize = true, ForeColor = Color.Black, GradientStart = Color.White,
                GradientEnd = Color.White, BorderColor = Color.Transparent, LightWidth = 0, Text = "确定要删除李小二的成长记录吗？" };
            using (var form = XInput.Show(new Size(400, 200), one, many, line))
            {
                // line is auto-sized to its whole text with no width limit, so ink in its right
                // quarter shows that drawing uses the full measured width.
                Assert.True(XInput.Inked(line, line.Width * 3 / 4, 0), "与标签同宽的一行画全（右四分之一也有字）：" + line.Size);
                Assert.True(many.Width <= 150, "宽不超过 MaximumSize：" + many.Width);
                Assert.True(many.Height >= 3 * one.Height, "长文本折成多行：" + one.Height + " / " + many.Height);
                Assert.True(XInput.Inked(many, 0, many.Height / 2), "下半部也画了文字");
            }

            // 比一个汉字还窄的标签照样量出、画出（每行至少一个字）。
            var narrow = new SLabel { Size = new Size(10, 60), ForeColor = Color.Black, GradientStart = Color.White, GradientEnd = Color.White, Text = "李小二" };
            // A 10-pixel-wide label, narrower than one character, must still draw text at its
            // top-left.
            Assert.True(XInput.Inked(narrow, 0, 0), "窄标签画出文字");
        }

        [Fact]
        public void GetZoom_fits_an_image_inside_its_area_keeping_its_shape()
        {
            // The image keeps its shape and is centred: a 200x100 image in a 100x20 area is
            // limited by height to 40x20 at x=(100-40)/2=30; a 50x50 image in 20x100 becomes 20x20
            // at y=(100-20)/2=40.
            Assert.Equal(new Rectangle(30, 0, 40, 20), new Rectangle(0, 0, 100, 20).GetZoom(new Size(200, 100)));
            Assert.Equal(new Rectangle(0, 40, 20, 20), new Rectangle(0, 0, 20, 100).GetZoom(new Size(50, 50)));
        }

        [Fact]
        public void SControlSelector_keeps_one_active_control_with_active_and_lost_looks()
        {
            var a = new SButton { Location = new Point(10, 10), Size = new Size(80, 30), Text = "甲" };
            var b = new SButton { Location = new Point(100, 10), Size = new Size(80, 30), Text = "乙" };
            // OffsetPosition (0,-3) lifts the active control by 3 pixels (Top 10 becomes 7) and
            // puts it back when it loses the active state.
            var sel = new SControlSelector { OffsetPosition = new Point(0, -3) };
            sel.ActiveStatus.GradientStart = sel.ActiveStatus.GradientEnd = Color.Orange;
            sel.LostStatus.GradientStart = sel.LostStatus.GradientEnd = Color.Gray;
            sel.SetCanSelector(a, true);
            sel.SetCanSelector(b, true);
            using (var form = XInput.Show(new Size(200, 60), a, b))
            {
                XInput.Click(a, 40, 20);
                Assert.Same(a, sel.ActiveControl);
                Assert.Equal(Color.Orange, a.GradientStart);
                Assert.Equal(7, a.Top);
                XInput.Click(b, 40, 20);
                Assert.Same(b, sel.ActiveControl);
                Assert.Same(a, sel.PrevActive);
                Assert.Equal(Color.Gray, a.GradientStart);
                Assert.Equal(10, a.Top);
                Assert.Equal(7, b.Top);
                // Moves the pointer to the form's corner, away from both buttons, before their
                // pixels are sampled.
                XInput.MoveTo(form, 198, 58);
                Assert.True(XInput.Near(XInput.Snap(b).GetPixel(40, 25), Color.Orange, 40) && XInput.Near(XInput.Snap(a).GetPixel(40, 25), Color.Gray, 40), "活动与失焦外观");
                // Activating a button the selector doesn't hold returns b to Top 10; clicking a
                // afterwards makes it active again.
                sel.ActiveSelect(new SButton());
                Assert.Equal(10, b.Top);
                XInput.Click(a, 40, 20);
                Assert.Equal(7, a.Top);
                Assert.Equal(10, b.Top);
            }

            // 由一组控件构造：唯一的橙色者为活动控件，灰色组的首个成员（不是 Control）给出失焦外观。
            var act = new SButton { GradientStart = Color.Orange };
            var lost = new ISControlStatus { GradientStart = Color.Gray };
            var sel2 = new SControlSelector(new ISControl[] { act, lost, new SButton { GradientStart = Color.Gray } });
            Assert.Same(act, sel2.ActiveControl);
            Assert.Equal(Color.Gray, sel2.LostStatus.GradientStart);
        }

        [Fact]
        public void SplitPanel_resizes_its_panes_on_a_splitter_drag()
        {
            // 304 pixels wide: Panel1 starts at 150, a 4-pixel splitter fills 150..153, and Panel2
            // starts at 154.
            var sp = new SplitPanel { Location = new Point(0, 0), Size = new Size(304, 100) };
            using (var form = XInput.Show(new Size(320, 120), sp))
            {
                // 指针从别处移到分隔处（显示分隔条），按下，经 mid 拖到 to 放开。
                Action<Point, Point, Point, Point> drag = (away, at, mid, to) =>
                {
                    XInput.MoveTo(sp, away.X, away.Y);
                    XInput.MoveTo(sp, at.X, at.Y);
                    Assert.True(sp.Spliter.Visible, "指针到分隔处时显示分隔条");
                    XInput.Button(true);
                    XInput.MoveTo(sp, mid.X, mid.Y);
                    XInput.MoveTo(sp, to.X, to.Y);
                    XInput.Button(false);
                };
                Assert.Equal(150, sp.Panel1.Width);
                drag(new Point(100, 50), new Point(151, 50), new Point(181, 60), new Point(211, 60));
                // Dragging from x=151 to x=211 (+60) gives Panel1 210, Panel2 Left 210+4=214, and
                // Panel2 Width 304-214=90.
                Assert.Equal(210, sp.Panel1.Width);
                Assert.Equal(90, sp.Panel2.Width);
                Assert.Equal(214, sp.Panel2.Left);

                sp.HidePanel = FixedPanel.Panel1;
                // Hiding Panel1 gives Panel2 the whole control.
                Assert.Equal(new Rectangle(Point.Empty, sp.Size), sp.Panel2.Bounds);
                sp.HidePanel = FixedPanel.None;

                // 竖排：比例 0.7 给 Panel1 高 67，分隔条在 67..71，向上拖 20。
                sp.Orientation = Orientation.Vertical;
                Assert.Equal(67, sp.Panel1.Height);
                drag(new Point(100, 30), new Point(100, 69), new Point(110, 59), new Point(110, 49));
                // Dragging from 69 to 49 (-20) gives Panel1 47, Panel2 Top 47+4=51, and Panel2
                // Height 100-51=49.
                Assert.Equal(47, sp.Panel1.Height);
                Assert.Equal(49, sp.Panel2.Height);
                Assert.Equal(51, sp.Panel2.Top);
            }
        }

        [Fact]
        public void MatchTextBox_refuses_keys_that_break_the_pattern_and_marks_bad_text_on_leave()
        {
            // The pattern allows only digits; with IsKeyMatch on, the default, typing "a" is
            // refused, so "5a7" becomes "57".
            var box = new MatchTextBox(@"^\d*$") { Location = new Point(10, 10), Width = 120 };
            var other = new TextBox { Location = new Point(10, 60) };
            using (var form = XInput.Show(new Size(200, 100), box, other))
            {
                box.Focus();
                XInput.Pump();
                XInput.Key("5");
                XInput.Key("a");
                XInput.Key("7");
                Assert.Equal("57", box.Text);

                // With key matching off, "x" is accepted; the mismatch shows only on leaving the
                // box, as red text and a tip in SystemColors.Info, and coming back to the box
                // clears the red.
                box.IsKeyMatch = false;
                box.InvalidText = "“{0}”不是数字";
                XInput.Key("x");
                Assert.Equal("57x", box.Text);
                other.Focus();
                XInput.Pump(300);
                Assert.Equal(Color.Red, box.ForeColor);
                using (var screen = new Bitmap(120, 20))
                {
                    using (var g = Graphics.FromImage(screen))
                        g.CopyFromScreen(box.PointToScreen(Point.Empty), Point.Empty, screen.Size);
                    bool tip = false;
                    // Scans the 120x20 screenshot for any pixel within 8 of the tip's background
                    // colour.
                    for (int x = 0; x < 120; x++) for (int y = 0; y < 20; y++) tip |= XInput.Near(screen.GetPixel(x, y), SystemColors.Info, 8);
                    Assert.True(tip, "离开时在框上显示提示");
                }
                box.Focus();
                XInput.Pump();
                Assert.NotEqual(Color.Red, box.ForeColor);
            }

            // 必填而无模式：空时不合格，有字即合格。
            var must = new MatchTextBox { MustInput = true };
            Assert.False(must.IsMatch);
            must.Text = "王";
            Assert.True(must.IsMatch, "必填框有字即合格");
        }

        [Fact]
        public void FeatheredSize_text_converts_to_a_value_and_back()
        {
            var conv = TypeDescriptor.GetConverter(typeof(FeatheredSize));
            // Parsing tolerates spaces around the four numbers; writing rounds to two decimals, so
            // 4.256 comes back as 4.26, and an InstanceDescriptor rebuilds an equal value.
            var v = (FeatheredSize)conv.ConvertFromInvariantString(" 1.5, 2 ,3,4.256 ");
            Assert.Equal(new[] { 1.5f, 2f, 3f, 4.256f }, new[] { v.Left, v.Top, v.Right, v.Bottom });
            Assert.Equal("1.5, 2, 3, 4.26", conv.ConvertToInvariantString(v));
            var desc = (InstanceDescriptor)conv.ConvertTo(v, typeof(InstanceDescriptor));
            Assert.Equal(v, (FeatheredSize)desc.Invoke());
            // Text that is not numbers gives FeatheredSize.Empty instead of throwing.
            Assert.Equal(FeatheredSize.Empty, (FeatheredSize)conv.ConvertFromInvariantString("一, 二, 三, 四"));
            // 小数点是逗号的区域设置下，文本与值来回转换不变。
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under de-DE the decimal separator is a comma, so text written in the current culture
            // must parse back to the same value.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            var w = new FeatheredSize(1.5f, 2, 3, 4.25f);
            try { Assert.Equal(w, (FeatheredSize)conv.ConvertFromString(conv.ConvertToString(w))); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
