/*
 * Paints a FlowLayoutPanel with a rounded, gradient-filled background and a two-tone border, while
 * the base class still arranges the child controls. Six appearance fields feed the paint code.
 * Each property setter stores its value and calls Invalidate, so the next paint uses the new
 * value. OnPaintBackground first lets the base class paint the back color, then fills the rounded
 * path and draws the outer border. Unless the border is transparent, it also draws a second border
 * one pixel inside.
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
    /// 能自动排列子控件的面板。
    /// </summary>
    public class AutoWrapPanel : FlowLayoutPanel
    {
        /// <summary>
        /// The defaults give a silver-to-white gradient at 70 degrees, 8-pixel corners and a white
        /// border; Radius is stored without any range check.
        /// </summary>
        private RoundStyle _roundStyle = RoundStyle.All;
        private int _radius = 8;
        private int _gradientAngle = 70;
        private Color _gradientStart = Color.Silver;
        private Color _gradientEnd = Color.White;
        private Color _borderColor = Color.White;

        /// <summary>
        /// 初始化类 <see cref="AutoWrapPanel"/> 的新实例。
        /// </summary>
        public AutoWrapPanel()
        {
            // ResizeRedraw repaints the whole client area on resize, which the gradient needs
            // because it spans the full client rectangle; double buffering with all painting in
            // WM_PAINT keeps the layered fill and borders from flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        #region 外观属性

        /// <summary>
        /// 获取或设置控制控件圆角的风格。
        /// </summary>
        [Category("外观")]
        [Description("控制控件圆角的风格。")]
        public virtual RoundStyle RoundStyle
        {
            get { return _roundStyle; }
            set { _roundStyle = value; Invalidate(); }
        }
        /// <summary>
        /// 获取或设置控件圆角尺寸。
        /// </summary>
        [Category("外观")]
        [Description("设置控件圆角尺寸。")]
        public virtual int Radius
        {
            get { return _radius; }
            set { _radius = value; Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景渐变的起点颜色。
        /// </summary>
        [Category("外观")]
        [Description("设置背景渐变的起点颜色。")]
        public virtual Color GradientStart
        {
            get { return _gradientStart; }
            set { _gradientStart = value; Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景渐变的角度。
        /// </summary>
        [Category("外观")]
        [Description("背景渐变方向线的角度（从 X 轴以顺时针角度计算）。")]
        public virtual int GradientAngle
        {
            get { return _gradientAngle; }
            set { _gradientAngle = value; Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景渐变的终点颜色。
        /// </summary>
        [Category("外观")]
        [Description("设置背景渐变的终点颜色。")]
        public virtual Color GradientEnd
        {
            get { return _gradientEnd; }
            set { _gradientEnd = value; Invalidate(); }
        }
        /// <summary>
        /// 获取或设置边框颜色。
        /// </summary>
        [Category("外观")]
        [Description("控制边框颜色。")]
        public virtual Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; Invalidate(); }
        }
    
        #endregion
        
        #region 方法重写

        /// <summary>
        /// 绘制背景。
        /// </summary>
        /// <param name="e">事件数据。</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            Rectangle rect = this.ClientRectangle;
            // LinearGradientBrush throws on a rectangle with zero width or height, so a collapsed
            // panel shows only the back color painted by the base class.
            if (rect.Width.Equals(0) || rect.Height.Equals(0)) { return; }

            using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, _radius, _roundStyle, true))
            {
                // The fill is skipped only when both ends are Transparent; a single visible end is
                // enough to fill.
                if (!_gradientStart.Equals(Color.Transparent) || !_gradientEnd.Equals(Color.Transparent))
                {
                    // The brush spans the client rectangle rather than the path, and the angle is
                    // in degrees clockwise from the X axis; pixels outside the rounded corners
                    // keep the base back color.
                    using (LinearGradientBrush bkbr = new LinearGradientBrush(this.ClientRectangle, _gradientStart, _gradientEnd, _gradientAngle))
                    {
                        e.Graphics.FillPath(bkbr, path);
                    }
                }
                // The outer border is drawn whatever its color; a transparent pen simply leaves no
                // mark.
                using (Pen pen = new Pen(_borderColor))
                {
                    e.Graphics.DrawPath(pen, path);
                }
            }
            if (!_borderColor.Equals(Color.Transparent))
            {
                // Shrinking by one pixel per side turns, for example, a 100x40 client rectangle at
                // (0,0) into 98x38 at (1,1), so the inner line sits just inside the outer one.
                rect.Inflate(-1, -1);
                // A white border gets a light gray (204,204,204) inner line, and any other border
                // color gets a white inner line.
                Color innerColor = _borderColor.Equals(Color.White) ? Color.FromArgb(204, 204, 204) : Color.White;
                using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, _radius, _roundStyle, true))
                {
                    using (Pen pen = new Pen(innerColor))
                    {
                        e.Graphics.DrawPath(pen, path);
                    }
                }
            }
        }

        #endregion
    }
}
