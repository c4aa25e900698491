/*
 * Paints a panel's background in layers: the base background, then a linear gradient filling a
 * path that PaintHelper.CreateRoundPath builds from the client rectangle, the radius and the round
 * style, then a one-pixel outline of that path in the border colour, and, when the border colour
 * isn't transparent, a second outline one pixel further in. Every appearance property only stores
 * its value and calls Invalidate, so the change shows on the next OnPaintBackground. The
 * constructor's style flags make the control paint itself, double-buffered, and repaint fully
 * whenever it is resized.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Simple.Forms.Drawing;

namespace Simple.Forms
{
    /// <summary>
    /// 表示可包含其他控件的容器，并允许控制背景渐变色.
    /// </summary>
    public class ILPanel : Panel
    {
        /// <summary>
        /// Backing fields for the appearance properties. They are read only in OnPaintBackground,
        /// so a new value shows after the Invalidate that its setter issues.
        /// </summary>
        RoundStyle _roundStyle = RoundStyle.All;
        int _radius = 8;
        int _gradientAngle = 70;
        Color _gradientStart = Color.Silver;
        Color _gradientEnd = Color.White;
        Color _borderColor = Color.White;

        /// <summary>
        /// 初始化控件的新实例.
        /// </summary>
        public ILPanel()
        {
            // UserPaint with AllPaintingInWmPaint keeps all painting inside WM_PAINT, and
            // OptimizedDoubleBuffer draws it off-screen first. ResizeRedraw repaints the whole
            // client area on every resize, so the path is rebuilt at the new size rather than only
            // the exposed strip being repainted.
            SetStyle(ControlStyles.UserPaint
                | ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor
                | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer
                , true);
            // Applies the style bits just set to a window handle that may already exist.
            UpdateStyles();
           
        }

        /// <summary>
        /// 获取或设置控件圆角的风格.
        /// 圆角风格设置后，所有以该控件为基础的新控件或者恢复风格了的旧控件可直接使用该值.
        /// </summary>
        /// <value>
        ///     <see cref="RoundStyle"/> 值之一.
        /// </value>
        [Category("外观")]
        [Description("控制控件圆角的风格。")]
        public virtual RoundStyle RoundStyle
        {
            get { return _roundStyle; }
            set
            {
                _roundStyle = value;
                // Only schedules a repaint, so several property changes in a row cost a single
                // paint.
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置控件圆角尺寸.
        /// 圆角尺寸设置后，所有以该控件为基础的新控件或者恢复风格了的旧控件可直接使用该值.
        /// </summary>
        /// <value>
        /// 控件圆角的尺寸.
        /// </value>
        [Category("外观")]
        [Description("设置控件圆角尺寸。")]
        public virtual int Radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置背景渐变的起点颜色.
        /// 调用者有继承权限.
        /// </summary>
        /// <value>
        ///     <see cref="Color"/> 值之一.
        /// </value>
        [Description("设置背景渐变的起点颜色。")]
        [Category("外观")]
        public virtual Color GradientStart
        {
            get { return _gradientStart; }
            set
            {
                _gradientStart = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置背景渐变方向线的角度
        /// (从 X 轴以顺时针角度计算).
        /// 调用者有继承权限.
        /// </summary>
        /// <value>
        /// 角度.
        /// </value>
        [Description("背景渐变方向线的角度（从 X 轴以顺时针角度计算）。")]
        [Category("外观")]
        public virtual int GradientAngle
        {
            get { return _gradientAngle; }
            set
            {
                _gradientAngle = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置背景渐变的终点颜色.
        /// 调用者有继承权限.
        /// </summary>
        /// <value>
        ///     <see cref="Color"/> 值之一.
        /// </value>
        [Description("设置背景渐变的终点颜色。")]
        [Category("外观")]
        public virtual Color GradientEnd
        {
            get { return _gradientEnd; }
            set
            {
                _gradientEnd = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置边框颜色.
        /// </summary>
        /// <value>
        ///     <see cref="Color"/> 值之一.
        /// </value>
        [Category("外观")]
        [Description("控制边框颜色。")]
        public virtual Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.PaintBackground"/> 事件.
        /// </summary>
        /// <param name="e">
        /// 一个 <see cref="T:System.Windows.Forms.PaintEventArgs"/>，其中包含事件数据.
        /// </param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The base call fills the client area with BackColor first, so that colour shows
            // wherever the path below leaves pixels uncovered.
            base.OnPaintBackground(e);
            Rectangle bmpRect = ClientRectangle;
            // LinearGradientBrush throws on a rectangle whose width or height is 0, which happens
            // while the panel is collapsed or minimized, so painting stops here.
            if (bmpRect.Width.Equals(0) || bmpRect.Height.Equals(0))
            {
                return;
            }
            using (GraphicsPath path = PaintHelper.CreateRoundPath(bmpRect, _radius, _roundStyle, true))
            {
                // The gradient is skipped only when both ends are Color.Transparent. If one end is
                // transparent, the fill still fades from or to it.
                if (!_gradientStart.Equals(Color.Transparent)
                    || !_gradientEnd.Equals(Color.Transparent))
                {
                    // The brush spans the whole client rectangle, so the gradient's ends sit at
                    // the rectangle's edges and the path only clips it. With the defaults, Silver
                    // at 70° shades toward White.
                    using (LinearGradientBrush brush =
                        new LinearGradientBrush(ClientRectangle, _gradientStart, _gradientEnd, _gradientAngle))
                    {
                        e.Graphics.FillPath(brush, path);
                    }
                }
                // The outer outline is drawn whatever the border colour is. A transparent pen
                // leaves no visible mark.
                using (Pen pen = new Pen(_borderColor, 1))
                {
                    e.Graphics.DrawPath(pen, path);
                }
            }
            if (!_borderColor.Equals(Color.Transparent))
            {
                //画陪边.
                bmpRect.Inflate(-1, -1);
                // The inner line contrasts with the border: the default White border gets an inner
                // line of RGB 204,204,204, and any other border colour gets a White one.
                Color c = _borderColor.Equals(Color.White)
                    ? Color.FromArgb(255, 204, 204, 204)
                    : Color.White;
                // The inset path uses the same radius on the shrunken rectangle. For example, a
                // 100×50 client area gives a 98×48 path at (1,1).
                using (GraphicsPath path = PaintHelper.CreateRoundPath(bmpRect, _radius, _roundStyle, true))
                {
                    using (Pen pen = new Pen(c,1))
                    {
                        e.Graphics.DrawPath(pen, path);
                    }
                }
            }
        }

    }


}
