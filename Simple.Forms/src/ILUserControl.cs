/*
 * A UserControl that paints its own background as a linear gradient inside a rounded-corner
 * outline, with an optional border made of two nested one-pixel lines. Each appearance property
 * setter stores its value and calls Invalidate, so the next paint uses it. ResizeRedraw gives the
 * same effect when the control is resized. All drawing happens in OnPaintBackground, which gets
 * the outline shape from PaintHelper.CreateRoundPath. The constructor creates the designer
 * container, then turns on user painting and double buffering, and Dispose releases that
 * container.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using Simple.Forms.Drawing;

#endregion

namespace Simple.Forms
{
    /// <summary>
    /// 用户窗体自定义控件类。
    /// </summary>
    public class ILUserControl : UserControl
    {
        /// <summary>
        /// 所有窗体中包含的控件都由 <see cref="IContainer"/> 负责。
        /// </summary>
        private IContainer components;
        /// <summary>
        /// 控件圆角风格。
        /// </summary>
        private RoundStyle _roundStyle = RoundStyle.All;
        /// <summary>
        /// 控件圆角半径。
        /// </summary>
        private int _radius = 8;
        /// <summary>
        /// 背景渐变起点色。
        /// </summary>
        private Color _gradientStart = Color.Silver;
        /// <summary>
        /// 背景渐变终点色。
        /// </summary>
        private Color _gradientEnd = Color.White;
        /// <summary>
        /// 控件边框色。
        /// </summary>
        private Color _borderColor = Color.White;
        /// <summary>
        /// 背景渐变角度。
        /// </summary>
        private int _gAngle = 70;

        #region 构造函数及初始化

        /// <summary>
        /// 创建控件实例。
        /// </summary>
        public ILUserControl()
        {
            // Creates the components container that Dispose later releases, and sets font-based
            // auto scaling.
            InitializeComponent();

            // UserPaint with AllPaintingInWmPaint keeps background painting in the WM_PAINT pass,
            // and OptimizedDoubleBuffer reduces flicker. ResizeRedraw repaints the whole control
            // on resize, so the gradient and corners are recomputed. SupportsTransparentBackColor
            // allows an alpha BackColor.
            SetStyle(ControlStyles.UserPaint
                   | ControlStyles.ResizeRedraw
                   | ControlStyles.SupportsTransparentBackColor
                   | ControlStyles.AllPaintingInWmPaint
                   | ControlStyles.OptimizedDoubleBuffer, true);
            // Applies the style bits just set to the control.
            UpdateStyles();
        }

        #endregion 构造函数及初始化

        #region 重写属性、方法

        /// <summary>
        /// 控件背景色。
        /// </summary>
        [DefaultValue(typeof(Color), "0, 255, 255, 255")]
        public override Color BackColor
        {
            // The override only attaches the DefaultValue attribute, which the designer compares
            // against when deciding whether to serialize BackColor; both accessors forward to the
            // base.
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        #endregion 重写属性、方法

        #region 定义新属性

        /// <summary>
        /// 获取或设置控件圆角风格。
        /// </summary>
        [Category("外观")]
        [Description("控制控件圆角的风格。")]
        public RoundStyle RoundStyle
        {
            get { return _roundStyle; }
            set
            {
                _roundStyle = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置控件圆角尺寸。
        /// </summary>
        [Category("外观")]
        [Description("设置控件圆角尺寸。")]
        public int Radius
        {
            get { return _radius; }
            set
            {
                // No range check is made, so any value, including zero or a negative one, is
                // passed as it stands to CreateRoundPath on the next paint.
                _radius = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置控件背景渐变起点颜色。
        /// </summary>
        [Category("外观")]
        [Description("设置背景渐变的起点颜色。")]
        public Color GradientStart
        {
            get { return _gradientStart; }
            set
            {
                _gradientStart = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置控件背景渐变终点颜色。
        /// </summary>
        [Category("外观")]
        [Description("设置背景渐变的终点颜色。")]
        public Color GradientEnd
        {
            get { return _gradientEnd; }
            set
            {
                _gradientEnd = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置控件背景渐变角度。
        /// </summary>
        [Category("外观")]
        [Description("设置背景渐变角度。")]
        [DefaultValue(70)]
        public int GradientAngle
        {
            get { return _gAngle; }
            set
            {
                // Degrees passed to LinearGradientBrush, measured clockwise from the x axis; at 70
                // the colour runs from GradientStart towards GradientEnd mostly downward.
                _gAngle = value;
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置控件边框颜色。
        /// </summary>
        [Category("外观")]
        [Description("控制边框颜色。")]
        public Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        #endregion 定义新属性

        #region Protected methods.

        /// <summary>
        /// 重绘控件背景。
        /// </summary>
        /// <param name="e">包含事件数据。</param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The base call paints BackColor first, so with a transparent BackColor the parent
            // shows through at the corners outside the rounded path.
            base.OnPaintBackground(e);

            Rectangle rectangle = ClientRectangle;
            // A zero-width or zero-height rectangle cannot be used to build the gradient brush, so
            // painting stops here.
            if (rectangle.Width < 1 || rectangle.Height < 1)
                return;

            // A transparent BorderColor turns off both border lines, the outer and the inner one.
            bool drawBorder = !_borderColor.Equals(Color.Transparent);

            // 创建一个圆角矩形路径
            using (GraphicsPath path = PaintHelper.CreateRoundPath(rectangle, _radius, _roundStyle, true))
            {
                // 创建画刷并填充背景区域。
                using (LinearGradientBrush lb = new LinearGradientBrush(rectangle,
                   _gradientStart, _gradientEnd, _gAngle))
                {
                    // The brush spans the full client rectangle, but FillPath limits it to the
                    // rounded path.
                    e.Graphics.FillPath(lb, path);
                }

                // 绘制控件边框。
                if (drawBorder)
                {
                    using (Pen p = new Pen(_borderColor, 1f))
                    {
                        e.Graphics.DrawPath(p, path);
                    }
                }
            }

            // 画第2个边框
            if (drawBorder)
            {
                // Shrinks the rectangle by one pixel on each side so the inner line sits inside
                // the outer one; for example, 100x40 at (0,0) becomes 98x38 at (1,1), using the
                // same radius.
                rectangle.Inflate(-1, -1);

                // Picks a contrasting inner line: light grey when the border is white, white for
                // any other border colour.
                Color c = _borderColor.Equals(Color.White) ? Color.FromArgb(255, 204, 204, 204) : Color.White;

                using (GraphicsPath path = PaintHelper.CreateRoundPath(rectangle, _radius, _roundStyle, true))
                {
                    using (Pen p = new Pen(c, 1f))
                    {
                        e.Graphics.DrawPath(p, path);
                    }
                }
            }
        }

        #endregion Protected methods.

        #region 对象方法

        /// <summary>
        /// 释放控件使用的全部资源。
        /// </summary>
        /// <param name="disposing">
        /// true 若要释放托管和非托管资源；false 禁止释放。
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The components container is released only on an explicit dispose, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 设计器支持需要的方法 - 不要 
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }

        #endregion 对象方法
    }
}
