using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Simple.Forms.Drawing;

namespace Simple.Forms
{
    /// <summary>
    /// ILForm 的默认绘制类：按窗体的 ILFormColorTable 绘制圆角区域、背景、边框、带图标与文字的标题栏，
    /// 以及控制框的普通、悬停、按下状态
    /// </summary>
    public class ILFormDefaultRenderer : ILFormRenderer
    {
        /// <summary>
        /// 窗口上边两个角的圆角大小
        /// </summary>
        private const int RADIUS = 8;
        /// <summary>
        /// 标题栏图标的边长
        /// </summary>
        private const int ICON_SIZE = 16;

        /// <summary>
        /// 上边两个角为圆角的窗口区域，最大化时为整个矩形
        /// </summary>
        public override Region CreateRegion(ILForm form)
        {
            Rectangle r = new Rectangle(Point.Empty, form.Size);
            if (form.WindowState == FormWindowState.Maximized)
                return new Region(r);
            using (GraphicsPath path = PaintHelper.CreateRoundPath(r, RADIUS, RoundStyle.Top, false))
            {
                return new Region(path);
            }
        }

        /// <summary>
        /// 去掉系统边框，窗口元素全部自绘
        /// </summary>
        public override void InitDcForm(ILForm form)
        {
            form.FormBorderStyle = FormBorderStyle.None;
        }

        /// <summary>
        /// 以 BaseBack 填充背景
        /// </summary>
        protected override void OnRenderDcFormBackground(ILFormBackgroundRenderEventArgs e)
        {
            using (SolidBrush brush = new SolidBrush(e.DcForm.ColorTable.BaseBack))
            {
                e.Graphics.FillRectangle(brush, e.ClipRectangle);
            }
        }

        /// <summary>
        /// 以 Border 画外框、InnerBorder 画内框
        /// </summary>
        protected override void OnRenderDcFormBorder(ILFormBorderRenderEventArgs e)
        {
            ILFormColorTable table = e.DcForm.ColorTable;
            Rectangle r = e.ClipRectangle;
            int radius = e.DcForm.WindowState == FormWindowState.Maximized ? 0 : RADIUS;
            PaintHelper.DrawBorder(e.Graphics, table.Border, r, 1, radius, RoundStyle.Top);
            r.Inflate(-1, -1);
            PaintHelper.DrawBorder(e.Graphics, table.InnerBorder, r, 1, radius, RoundStyle.Top);
        }

        /// <summary>
        /// 以 CaptionActive / CaptionDeactive 填充标题栏，上半部加一层光泽，再画图标与 CaptionText 色的标题
        /// </summary>
        protected override void OnRenderDcFormCaption(ILFormCaptionRenderEventArgs e)
        {
            ILForm form = e.DcForm;
            ILFormColorTable table = form.ColorTable;
            Graphics g = e.Graphics;
            Rectangle r = e.ClipRectangle;
            using (SolidBrush brush = new SolidBrush(e.Active ? table.CaptionActive : table.CaptionDeactive))
            {
                g.FillRectangle(brush, r);
            }
            using (SolidBrush shine = new SolidBrush(Color.FromArgb(40, 255, 255, 255)))
            {
                g.FillRectangle(shine, r.X, r.Y, r.Width, r.Height / 2);
            }

            // 图标：IconImage 优先，否则为窗体的 Icon；IconMargin 为其外边距。
            Padding m = form.IconMargin;
            Rectangle icon = new Rectangle(r.X + 6 + m.Left, r.Y + m.Top + (r.Height - m.Vertical - ICON_SIZE) / 2, ICON_SIZE, ICON_SIZE);
            int textLeft = r.X + 6;
            if (form.IconImage != null)
            {
                g.DrawImage(form.IconImage, icon);
                textLeft = icon.Right + m.Right + 4;
            }
            else if (form.ShowIcon && form.Icon != null)
            {
                g.DrawIcon(form.Icon, icon);
                textLeft = icon.Right + m.Right + 4;
            }

            Rectangle boxes = form.ControlBoxBounds;
            int textRight = boxes.IsEmpty ? r.Right - 6 : boxes.Left - 4;
            Rectangle text = new Rectangle(textLeft, r.Y, textRight - textLeft, r.Height);
            if (text.Width > 0)
            {
                TextRenderer.DrawText(g, form.Text, form.Font, text, table.CaptionText,
                    TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine
                    | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }

        /// <summary>
        /// 控制框：普通状态为 ControlBoxActive / ControlBoxDeactive，悬停为 ControlBoxHover，按下为 ControlBoxPressed，
        /// 关闭按钮悬停、按下时为 ControlCloseBoxHover / ControlCloseBoxPressed；内框为 ControlBoxInnerBorder，
        /// 符号为 CaptionText 色
        /// </summary>
        protected override void OnRenderDcFormControlBox(ILFormControlBoxRenderEventArgs e)
        {
            ILForm form = e.Form;
            ILFormColorTable table = form.ColorTable;
            Graphics g = e.Graphics;
            Rectangle r = e.ClipRectangle;
            bool close = e.ControlBoxStyle == ControlBoxStyle.Close;
            Color back;
            switch (e.ControlBoxtate)
            {
                case ControlBoxState.Hover:
                    back = close ? table.ControlCloseBoxHover : table.ControlBoxHover;
                    break;
                case ControlBoxState.Pressed:
                    back = close ? table.ControlCloseBoxPressed : table.ControlBoxPressed;
                    break;
                default:
                    back = e.Active ? table.ControlBoxActive : table.ControlBoxDeactive;
                    break;
            }
            using (SolidBrush brush = new SolidBrush(back))
            {
                g.FillRectangle(brush, r);
            }
            using (Pen pen = new Pen(table.ControlBoxInnerBorder))
            {
                g.DrawRectangle(pen, r.X + 1, r.Y + 1, r.Width - 3, r.Height - 3);
            }

            // 符号居中，约 9×9。
            int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
            SmoothingMode mode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (Pen pen = new Pen(table.CaptionText, 2))
            {
                switch (e.ControlBoxStyle)
                {
                    case ControlBoxStyle.Close:
                        g.DrawLine(pen, cx - 4, cy - 4, cx + 4, cy + 4);
                        g.DrawLine(pen, cx - 4, cy + 4, cx + 4, cy - 4);
                        break;
                    case ControlBoxStyle.Maximize:
                        if (form.WindowState == FormWindowState.Maximized)
                        {
                            pen.Width = 1;
                            g.DrawRectangle(pen, cx - 2, cy - 5, 7, 6);
                            g.DrawRectangle(pen, cx - 5, cy - 2, 7, 6);
                        }
                        else
                        {
                            g.DrawRectangle(pen, cx - 4, cy - 4, 9, 8);
                        }
                        break;
                    case ControlBoxStyle.Minimize:
                        g.DrawLine(pen, cx - 4, cy + 3, cx + 5, cy + 3);
                        break;
                }
            }
            g.SmoothingMode = mode;
        }
    }
}
