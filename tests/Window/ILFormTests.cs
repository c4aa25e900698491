/*
 * Shows an ILForm at a fixed position and checks its painting and mouse handling through XInput.
 * The checks cover pixel colours against the form's colour table and the close box's hover,
 * pressed and closed states. They also cover moving the form by dragging the caption, and resizing
 * it by dragging the corner only when CanResize is set. Real pointer events are sent, so the form
 * is shown, activated and pumped for a while before any check.
 */
using System.Drawing;
using System.Windows.Forms;
using Simple.Forms;
using Xunit;

namespace Tests.Window
{
    /// <summary>
    /// F9 自绘窗体 ILForm：按配色表绘制、控制框的悬停 / 按下 / 关闭、拖动标题栏移动、CanResize 时拖边改变大小。
    /// </summary>
    public class ILFormTests
    {
        /// <summary>
        /// Placing the form at (40,40) gives the drags below known starting points on the screen.
        /// </summary>
        static ILForm Open(int w, int h)
        {
            var form = new ILForm { Text = "窗口", BackColor = Color.SteelBlue, StartPosition = FormStartPosition.Manual,
                Location = new Point(40, 40), Size = new Size(w, h) };
            form.Show();
            form.Activate();
            XInput.Pump(300);
            return form;
        }

        [Fact]
        public void Caption_border_and_control_box_follow_the_colour_table_and_the_close_box_closes()
        {
            using (var form = Open(300, 200))
            {
                ILFormColorTable t = form.ColorTable;
                Assert.Equal(Color.SteelBlue.ToArgb(), t.BaseBack.ToArgb());
                // The expected caption and control-box colours are chosen by whether the form is
                // currently the active form.
                bool active = Form.ActiveForm == form;
                Bitmap b = XInput.Snap(form);
                // In the 300x200 form, pixel (150,25) lies in the caption, (150,100) in the client
                // area, and x=0, x=299 and y=199 on the border.
                Assert.Equal((active ? t.CaptionActive : t.CaptionDeactive).ToArgb(), b.GetPixel(150, 25).ToArgb());
                Assert.Equal(t.BaseBack.ToArgb(), b.GetPixel(150, 100).ToArgb());
                Assert.Equal(t.Border.ToArgb(), b.GetPixel(0, 100).ToArgb());
                Assert.Equal(t.Border.ToArgb(), b.GetPixel(299, 100).ToArgb());
                Assert.Equal(t.Border.ToArgb(), b.GetPixel(150, 199).ToArgb());
                Assert.Equal((active ? t.ControlBoxActive : t.ControlBoxDeactive).ToArgb(), b.GetPixel(265, 5).ToArgb());

                bool closed = false;
                form.FormClosed += (s, e) => closed = true;
                // Hovering at (280,12) must light the close box, whose colour is sampled at
                // (265,5).
                XInput.MoveTo(form, 280, 12);
                Assert.Equal(t.ControlCloseBoxHover.ToArgb(), XInput.Snap(form).GetPixel(265, 5).ToArgb());
                XInput.Button(true);
                Assert.Equal(t.ControlCloseBoxPressed.ToArgb(), XInput.Snap(form).GetPixel(265, 5).ToArgb());
                // Pressing alone must not close the form; only releasing over the close box does.
                Assert.False(closed);
                XInput.Button(false);
                Assert.True(closed, "在关闭框上松开左键关闭窗体");
            }
        }

        [Fact]
        public void Caption_drag_moves_and_edge_drag_resizes_only_when_CanResize()
        {
            using (var form = Open(300, 200))
            {
                XInput.MoveTo(form, 100, 15);
                XInput.Button(true);
                XInput.MoveTo(form, 150, 45);
                XInput.Button(false);
                // Dragging the caption by (+50,+30) moves the form from (40,40) to (90,70).
                Assert.Equal(new Point(90, 70), form.Location);

                form.CanResize = false;
                XInput.MoveTo(form, 298, 198);
                XInput.Button(true);
                XInput.MoveTo(form, 338, 218);
                XInput.Button(false);
                // With CanResize off, the same corner drag changes neither the size nor the
                // location.
                Assert.Equal(new Size(300, 200), form.Size);
                Assert.Equal(new Point(90, 70), form.Location);

                form.CanResize = true;
                XInput.MoveTo(form, 298, 198);
                XInput.Button(true);
                XInput.MoveTo(form, 338, 218);
                XInput.Button(false);
                // With CanResize on, dragging the corner at (298,198) by (+40,+20) grows 300x200
                // to 340x220.
                Assert.Equal(new Size(340, 220), form.Size);
            }
        }
    }
}
