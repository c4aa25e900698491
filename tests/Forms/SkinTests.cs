/*
 * Checks what the skinned controls draw by showing them on a form, capturing each control to a
 * bitmap with XInput.Snap and testing sample pixels against expected colours within a tolerance.
 * Each case switches off most decorations (border, glass, glow, gradient) so that only the feature
 * under test can colour the sampled pixel. The switch-button test also sends real clicks and
 * pointer moves through XInput and reads SelectedIndex back. The image cases build colour strips
 * with Strip, which MultiStatusImage cuts into equal frames, one plain colour per frame.
 */
using System.Drawing;
using System.Windows.Forms;
using Simple.Forms;
using Simple.Forms.Drawing;
using Simple.Imaging;
using Xunit;

namespace Tests.Forms
{
    /// <summary>
    /// F1 美化表面与 F3 按钮：在 Xvfb 的窗体里显示控件，画到位图上看像素。
    /// </summary>
    public class SkinTests
    {
        [Fact]
        public void Surfaces_paint_gradient_ends_round_corners_border_and_glass_band()
        {
            // Border and gradient ends are pure, distinct colours and LightWidth is 0, so no inner
            // glow mixes them. The top row should read red, the bottom row blue and column 0 lime.
            // Radius 20 leaves corner pixel (1,1) outside the rounded fill.
            var ctl = new SControl { Location = new Point(10, 10), Size = new Size(120, 80), Radius = 20, InnerBorder = false,
                GradientStart = Color.Red, GradientEnd = Color.Blue, BorderColor = Color.Lime, LightWidth = 0 };
            // Both gradient ends are blue, so a white pixel can only come from the glass band.
            // GlassHeight 0.5 of the 80-pixel height puts y=10 inside a top band and y=60 below
            // it.
            var pnl = new SPanel { Location = new Point(150, 10), Size = new Size(120, 80), Radius = 0,
                GradientStart = Color.Blue, GradientEnd = Color.Blue, BorderColor = Color.Transparent,
                GlassHeight = 0.5f, GlassFlow = GlassFlow.Top, GlassStart = Color.White, GlassEnd = Color.White };
            using (var form = XInput.Show(new Size(300, 120), ctl, pnl))
            {
                // A black form lets pixels outside the painted shape be told apart from the
                // gradient and border colours.
                form.BackColor = Color.Black;
                XInput.Pump();
                var b = XInput.Snap(ctl);
                // Rows 4 and 75 sit near the top and bottom edges. The test only asks which
                // channel dominates there, so the exact blend between the ends does not matter.
                Assert.True(b.GetPixel(60, 4).R > 200 && b.GetPixel(60, 4).B < 60, "上端是 GradientStart：" + b.GetPixel(60, 4));
                Assert.True(b.GetPixel(60, 75).B > 200 && b.GetPixel(60, 75).R < 60, "下端是 GradientEnd：" + b.GetPixel(60, 75));
                Assert.True(XInput.Near(b.GetPixel(0, 40), Color.Lime, 90), "左边框：" + b.GetPixel(0, 40));
                Assert.False(XInput.Near(b.GetPixel(1, 1), Color.Red, 90), "圆角之外不画渐变：" + b.GetPixel(1, 1));

                var p = XInput.Snap(pnl);
                Assert.True(XInput.Near(p.GetPixel(60, 10), Color.White, 40), "玻璃带在上半：" + p.GetPixel(60, 10));
                Assert.True(XInput.Near(p.GetPixel(60, 60), Color.Blue, 40), "下半仍是渐变色：" + p.GetPixel(60, 60));
                // The flow change is followed directly by a new snapshot, so the next drawing must
                // already use the new band position.
                pnl.GlassFlow = GlassFlow.Bottom;
                p = XInput.Snap(pnl);
                Assert.True(XInput.Near(p.GetPixel(60, 10), Color.Blue, 40) && XInput.Near(p.GetPixel(60, 60), Color.White, 40), "GlassFlow.Bottom 把玻璃带移到下半");
            }

            // 背景图（上红下蓝，40×30）停在右下角；右、下羽化带（黄）贴着图的右、下边。
            var pic = new Bitmap(40, 30);
            using (var g = Graphics.FromImage(pic))
            {
                // The top 15 rows stay red and the bottom 15 turn blue, so a sampled row shows
                // which half of the image landed there.
                g.Clear(Color.Red);
                g.FillRectangle(Brushes.Blue, 0, 15, 40, 15);
            }
            // With gradient, border and glass all transparent, only the background image and its
            // feathering reach the black form. Anchored bottom-right in a 120×80 control, the
            // 40×30 image spans x 80..119 and y 50..79. So (95,53) falls in its red half and
            // (95,68) in its blue half.
            var bg = new SControl { Size = new Size(120, 80), Radius = 0, BorderColor = Color.Transparent, GlassHeight = 0, LightWidth = 0,
                GradientStart = Color.Transparent, GradientEnd = Color.Transparent, SBackImage = pic,
                BackgroundAnchor = AnchorStyles.Bottom | AnchorStyles.Right, FeatheredColor = Color.Yellow, FeatheredSize = new FeatheredSize(0, 0, 8, 8) };
            using (var form = XInput.Show(new Size(140, 100), bg))
            {
                form.BackColor = Color.Black;
                XInput.Pump();
                var b = XInput.Snap(bg);
                Assert.True(XInput.Near(b.GetPixel(95, 53), Color.Red, 60) && XInput.Near(b.GetPixel(95, 68), Color.Blue, 60), "图从目标左上角起画：" + b.GetPixel(95, 53) + " / " + b.GetPixel(95, 68));
                // Yellow has high red and green, so a feather pixel at the image's right column
                // (119) or bottom row (79) must show both above 150.
                Assert.True(b.GetPixel(119, 60).R > 150 && b.GetPixel(119, 60).G > 150, "右羽化带在图的右边：" + b.GetPixel(119, 60));
                Assert.True(b.GetPixel(95, 79).R > 150 && b.GetPixel(95, 79).G > 150, "下羽化带在图的下边：" + b.GetPixel(95, 79));
                // (38,60) is left of the image and (100,28) is above it, so both must stay the
                // form's black.
                Assert.True(XInput.Near(b.GetPixel(38, 60), Color.Black, 40) && XInput.Near(b.GetPixel(100, 28), Color.Black, 40), "图外不画羽化带");
                // With no anchor the image is expected centred at x 40..79 and y 25..54. Then
                // (79,40) is on its right edge and (60,54) on its bottom edge, where the yellow
                // band's green shows.
                bg.BackgroundAnchor = AnchorStyles.None;
                b = XInput.Snap(bg);
                Assert.True(b.GetPixel(79, 40).G > 150 && b.GetPixel(60, 54).G > 150, "居中的图羽化带也贴着图的右、下边：" + b.GetPixel(79, 40) + " / " + b.GetPixel(60, 54));
            }

            // 订阅的 Paint 照常触发；宽为 0 的 ILUserControl、高 2 像素的 SControl 画时不抛出。
            int painted = 0;
            var sc = new SControl { Size = new Size(20, 20) };
            var su = new SUserControl { Size = new Size(20, 20) };
            var sp = new SPanel { Size = new Size(20, 20) };
            // Each handler sets its own bit, so 7 means all three control types raised Paint while
            // being snapped.
            sc.Paint += (s, e) => painted |= 1;
            su.Paint += (s, e) => painted |= 2;
            sp.Paint += (s, e) => painted |= 4;
            foreach (Control c in new Control[] { sc, su, sp }) XInput.Snap(c);
            Assert.Equal(7, painted);
            // These calls only need to return without throwing: a zero-width control and a
            // 2-pixel-high control with a half-height glass band are the degenerate sizes
            // exercised.
            new ILUserControl { Size = new Size(0, 40) }.DrawToBitmap(new Bitmap(1, 40), new Rectangle(0, 0, 1, 40));
            new SControl { Size = new Size(40, 2), GlassHeight = 0.5f }.DrawToBitmap(new Bitmap(40, 2), new Rectangle(0, 0, 40, 2));

            // 复制外观也带上玻璃方向、内边框与内发光。
            var from = new SControl { GlassFlow = GlassFlow.Bottom, InnerBorder = false, InnerLight = Color.Red, LightWidth = 5 };
            var to = new SControl();
            // CopyProperty takes the source first, while CopyISCProperty is called with the target
            // first. All three targets must end up with from's glass flow, inner border, inner
            // light and light width.
            SControl.CopyProperty(from, to);
            SUserControl.CopyProperty(from, su);
            ISControlStatus.CopyISCProperty(sc, from);
            foreach (ISControl c in new ISControl[] { to, su, sc })
                Assert.Equal(new object[] { GlassFlow.Bottom, false, Color.Red, 5 }, new object[] { c.GlassFlow, c.InnerBorder, c.InnerLight, c.LightWidth });

            // 九百万像素的白图平均仍是白色。
            var photo = new Bitmap(3000, 3000);
            // Nine million pixels of 255 sum to 2,295,000,000 per channel, which is beyond int
            // range. Pure white coming back exactly shows the average neither overflowed nor
            // drifted by rounding.
            using (var g = Graphics.FromImage(photo)) g.Clear(Color.White);
            Assert.Equal(Color.White.ToArgb(), PaintHelper.GetImageColor(photo).ToArgb());
        }

        /// <summary>
        /// Builds a 40-pixel-high bitmap of 100-pixel-wide solid blocks, one per colour in argument
        /// order. A MultiStatusImage with the same frame count therefore gets one plain colour per
        /// frame.
        /// </summary>
        static Bitmap Strip(params Color[] colors)
        {
            var bmp = new Bitmap(100 * colors.Length, 40);
            using (var g = Graphics.FromImage(bmp))
                for (int i = 0; i < colors.Length; i++)
                    using (var br = new SolidBrush(colors[i])) g.FillRectangle(br, i * 100, 0, 100, 40);
            return bmp;
        }

        [Fact]
        public void SButton_shows_the_state_image_for_hover_down_and_disabled()
        {
            // All of the button's own drawing is made transparent so that the pixel at (50,30)
            // shows only the state image.
            var btn = new SButton { Location = new Point(20, 20), Size = new Size(100, 40), GlassHeight = 0, BorderColor = Color.Transparent,
                GradientStart = Color.Transparent, GradientEnd = Color.Transparent };
            // The hover, down and disabled states each carry their own look, so each needs the
            // same transparent setup as the normal state.
            foreach (var s in new[] { btn.MouseHoverStatus, btn.MouseDownStstus, btn.DisEnableDownStstus })
            {
                s.GradientStart = s.GradientEnd = s.BorderColor = Color.Transparent;
                s.GlassHeight = 0;
            }
            // Four frames: red, lime, blue and gray. The asserts below expect them in the order
            // normal, hover, down and disabled.
            btn.MultiStatusSource = new MultiStatusImage(Strip(Color.Red, Color.Lime, Color.Blue, Color.Gray), 4);
            using (var form = XInput.Show(new Size(200, 100), btn))
            {
                Assert.True(XInput.Near(XInput.Snap(btn).GetPixel(50, 30), Color.Red), "普通");
                XInput.MoveTo(btn, 50, 20);
                Assert.True(XInput.Near(XInput.Snap(btn).GetPixel(50, 30), Color.Lime), "悬停");
                // Pressing in place shows the down frame. Releasing returns to the hover frame
                // rather than normal, because the pointer is still over the button.
                XInput.Button(true);
                Assert.True(XInput.Near(XInput.Snap(btn).GetPixel(50, 30), Color.Blue), "按下");
                XInput.Button(false);
                Assert.True(XInput.Near(XInput.Snap(btn).GetPixel(50, 30), Color.Lime), "松开后回到悬停");
                btn.Enabled = false;
                Assert.True(XInput.Near(XInput.Snap(btn).GetPixel(50, 30), Color.Gray), "禁用用最后一格");
            }

            // 文字在图上：高按钮的文字占图上方的空间（居中），不挤在顶上一条里。
            var tall = new SButton { Size = new Size(100, 90), Text = "保存", ForeColor = Color.Black, GradientStart = Color.White, GradientEnd = Color.White,
                BorderColor = Color.Transparent, GlassHeight = 0, Image = Strip(Color.Yellow), TextImageRelation = TextImageRelation.TextAboveImage };
            using (var form = XInput.Show(new Size(120, 100), tall))
                Assert.True(XInput.Inked(tall, 0, 24), "文字在图上方的空间里居中");
        }

        [Fact]
        public void SwitchButton_moves_its_bar_on_each_click_and_ignores_an_out_of_range_index()
        {
            // Three ';'-separated labels across 150 pixels make 50-pixel cells: x 0..49, 50..99
            // and 100..149.
            var sw = new SwitchButton { Location = new Point(10, 10), Size = new Size(150, 30), GlassHeight = 0, Text = "甲;乙;丙" };
            sw.BackgroundColor = Color.Black;
            using (var form = XInput.Show(new Size(200, 60), sw))
            {
                Assert.Equal(0, sw.SelectedIndex);
                // Each click advances the selection by one cell, whatever the click position. One
                // click from 0 gives 1, and the two clicks further down go from 1 to 2 and then
                // wrap back to 0.
                XInput.Click(sw, 100, 15);
                Assert.Equal(1, sw.SelectedIndex);
                // The pointer is moved off the switch before the snapshot, so any hover drawing
                // stays out of the sampled colours.
                XInput.MoveTo(form, 198, 58);
                var b = XInput.Snap(sw);
                // x 75 is in the middle cell and x 20 in the first. The bar counts as blue when
                // blue exceeds red by more than 60; the track fails that test.
                Color bar = b.GetPixel(75, 25), track = b.GetPixel(20, 25);
                Assert.True(bar.B > bar.R + 60 && track.B < track.R + 20, "选择条（蓝）在中间一格，左格是底色：" + bar + " / " + track);
                // At width 90 the cells are 30 pixels wide, so x 45 lies in the middle cell and x
                // 75 in the third.
                sw.Width = 90;
                b = XInput.Snap(sw);
                bar = b.GetPixel(45, 25); track = b.GetPixel(75, 25);
                Assert.True(bar.B > bar.R + 60 && track.B < track.R + 20, "改变大小后选择条随即回到中间一格：" + bar + " / " + track);
                sw.BarWidth = 0.5f;
                bar = XInput.Snap(sw).GetPixel(25, 25);
                Assert.True(bar.B > bar.R + 60, "改选择条宽度后条仍在两端之间居中：" + bar);
                XInput.Click(sw, 20, 15);
                XInput.Click(sw, 20, 15);
                Assert.Equal(0, sw.SelectedIndex);
                // Index 3 is past the last of three items, so the assignment is ignored and Text
                // keeps all three labels.
                sw.SelectedIndex = 3;
                Assert.Equal(0, sw.SelectedIndex);
                Assert.Equal("甲;乙;丙", sw.Text);
                XInput.MoveTo(form, 198, 58);
            }

            // 只给各项的状态图（红、绿）、图在文字前：选第二项时图与文字都在选择条里，从右到左时图在条的右端。
            var pic = new SwitchButton { Size = new Size(200, 40), GlassHeight = 0, Text = "甲;乙", BackgroundColor = Color.White,
                TextImageRelation = TextImageRelation.ImageBeforeText, MultiStatusImage = new MultiStatusImage(Strip(Color.Red, Color.Lime), 2) };
            using (var form = XInput.Show(new Size(220, 60), pic))
            {
                // Two items across 200 pixels put the second cell at x 100..199. The second frame
                // of the red/lime strip is lime, expected at x 112 near the bar's left end, and at
                // x 188 near its right end once RightToLeft is set.
                pic.SelectedIndex = 1;
                Assert.True(XInput.Near(XInput.Snap(pic).GetPixel(112, 20), Color.Lime), "第二项的状态图在条的左端：" + XInput.Snap(pic).GetPixel(112, 20));
                Assert.True(XInput.Inked(pic, 122, 0), "文字在图后、条内");
                pic.RightToLeft = RightToLeft.Yes;
                Assert.True(XInput.Near(XInput.Snap(pic).GetPixel(188, 20), Color.Lime), "从右到左时状态图在条的右端：" + XInput.Snap(pic).GetPixel(188, 20));
            }
        }
    }
}
