/*
 * A user control that paints its whole background itself by passing itself to
 * SControlRender.DrawISControl, so the renderer reads the rounded-corner, gradient, border,
 * feathering, glass and inner-light settings held in the fields below. Every property setter
 * except InnerBorder's stores the value and calls Invalidate, so a change shows on the next paint;
 * resizing also repaints the whole surface. OnPaint draws the background first and then lets the
 * base class raise Paint, so user drawing lands on top. The static CopyProperty transfers these
 * settings between any two ISControl objects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using Simple.Forms.Drawing;
using System.Xml.Linq;

namespace Simple.Forms
{
    /// <summary>
    /// 绘制自定义背景的用户控件。
    /// </summary>
    public class SUserControl : UserControl, ISControl
    {
        #region Fields
        /// <summary>
        /// Corner settings read by the renderer through RoundStyle and Radius. The 6 here must stay
        /// equal to DefaultValue(6) on Radius, or the designer will wrongly write or skip the
        /// value.
        /// </summary>
        private RoundStyle _roundStyle = RoundStyle.All;
        private int _radius = 6;

        /// <summary>
        /// The angle is measured clockwise from the X axis, so the default 90 runs the gradient
        /// downward from SkyBlue to SteelBlue.
        /// </summary>
        private int _gAngle = 90;
        private Color _gStart = Color.SkyBlue;
        private Color _gEnd = Color.SteelBlue;

        private Color _borderColor = Color.Gray;
        /// <summary>
        /// Read through InnerBorder; unlike the other fields, changing it does not by itself
        /// trigger a repaint.
        /// </summary>
        private bool _innerBorder = true;

        /// <summary>
        /// Where SBackImage is anchored; defaults to the top-left corner.
        /// </summary>
        private AnchorStyles _backAnchor = AnchorStyles.Top | AnchorStyles.Left;
        private FeatheredStyle _backFeaStyle = FeatheredStyle.Bottom | FeatheredStyle.Right;
        /// <summary>
        /// Feathering starts with the bottom and right edges selected, an empty size and a
        /// transparent color.
        /// </summary>
        private FeatheredSize _feaSize = FeatheredSize.Empty;
        private Color _feaColor = Color.Transparent;

        private Image _backImage = null;
        private float _glassH = 0;
        /// <summary>
        /// The glass highlight fades from white at alpha 175 to white at alpha 25; these literals
        /// must match the DefaultValue strings on GlassStart and GlassEnd.
        /// </summary>
        private Color _glassStart = Color.FromArgb(175, 255, 255, 255);
        private Color _glassEnd = Color.FromArgb(25, 255, 255, 255);
        private GlassFlow _glassFlow = GlassFlow.Top;

        private Color _innerLight = Color.SkyBlue;
        private int _lightWidth = 3;
        #endregion

        #region Constructors
        /// <summary>
        /// 初始化一个新的自定义背景的用户控件实例。
        /// </summary>
        public SUserControl()
        {
            // UserPaint makes the control draw itself in OnPaint, AllPaintingInWmPaint skips the
            // separate background-erase step, and OptimizedDoubleBuffer draws into a back buffer
            // first, which together avoid flicker when the rounded background is redrawn.
            // SupportsTransparentBackColor lets BackColor take a color with alpha below 255.
            this.SetStyle(ControlStyles.UserPaint |
                ControlStyles.SupportsTransparentBackColor |
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
        }
        #endregion

        #region Properties
        #region ISControl 成员
        /// <summary>
        /// 获取或设置控制的圆角备选项。
        /// </summary>
        [Category("ISControl")]
        [Description("圆角风格。")]
        public virtual RoundStyle RoundStyle
        {
            get { return _roundStyle; }
            // Setters here store the value and call Invalidate, so the new look is painted on the
            // next paint pass rather than immediately.
            set { _roundStyle = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置指定圆角的弧度。
        /// </summary>
        [Category("ISControl")]
        [Description("圆角弧度。")]
        [DefaultValue(6)]
        public virtual int Radius
        {
            get { return _radius; }
            set { _radius = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景渐变方向线的角度（从 X 轴以顺时针角度计算）。
        /// </summary>
        [Category("ISControl")]
        [Description("背景渐变方向线的角度（从 X 轴以顺时针角度计算）。")]
        [DefaultValue(90)]
        public virtual int GradientAngle
        {
            get { return _gAngle; }
            set { _gAngle = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景渐变的起点颜色。
        /// </summary>
        [Category("ISControl")]
        [Description("设置背景渐变的起点颜色。")]
        [DefaultValue(typeof(Color), "SkyBlue")]
        public virtual Color GradientStart
        {
            get { return _gStart; }
            set { _gStart = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景渐变的终点颜色。
        /// </summary>
        [Category("ISControl")]
        [Description("设置背景渐变的终点颜色。")]
        [DefaultValue(typeof(Color), "SteelBlue")]
        public virtual Color GradientEnd
        {
            get { return _gEnd; }
            set { _gEnd = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置控件的边框颜色。
        /// </summary>
        [Category("ISControl")]
        [Description("控制边框颜色。")]
        public virtual Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置是否绘制内边线。
        /// </summary>
        [Category("ISControl")]
        [Description("是否绘制内边线。")]
        public bool InnerBorder
        {
            get { return _innerBorder; }
            // No Invalidate call here: the new value is used only when something else repaints the
            // control.
            set { _innerBorder = value; }
        }
        /// <summary>
        /// 获取或设置放置在控件背景的图片。
        /// </summary>
        [Category("ISControl")]
        [Description("背景图片。")]
        [DefaultValue(null)]
        public virtual Image SBackImage
        {
            get { return _backImage; }
            set { _backImage = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景图片停靠的方向。
        /// </summary>
        [Category("ISControl")]
        [Description("背景图片停靠方向。")]
        [Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof(UITypeEditor))]
        public virtual AnchorStyles BackgroundAnchor
        {
            // Edited in the designer with the WinForms anchor picker, named by an
            // assembly-qualified string so this assembly does not reference System.Design at
            // compile time.
            get { return _backAnchor; }
            set { _backAnchor = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置羽化的选项。
        /// </summary>
        [Category("ISControl")]
        [Description("背景边缘羽化方向。")]
        [Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a",
            typeof(UITypeEditor))]
        public virtual FeatheredStyle BackgroundFeatheredStyle
        {
            get { return _backFeaStyle; }
            set { _backFeaStyle = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景羽化效果的尺寸。
        /// </summary>
        [Category("ISControl")]
        [Description("背景顶部羽化四周尺寸。")]
        [DefaultValue(typeof(FeatheredSize), "0, 0, 0, 0")]
        public virtual FeatheredSize FeatheredSize
        {
            get { return _feaSize; }
            // Stored as given; no range check is made on the feathering sizes.
            set { _feaSize = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置背景的羽化色。
        /// </summary>
        [Category("ISControl")]
        [Description("背景羽化主色。")]
        public virtual Color FeatheredColor
        {
            get { return _feaColor; }
            set { _feaColor = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置玻璃效果的高度。
        /// </summary>
        [Category("ISControl")]
        [Description("玻璃渐变高度。")]
        [DefaultValue(0)]
        public virtual float GlassHeight
        {
            get { return _glassH; }
            // Any float is accepted; nothing here clamps it to the control height.
            set { _glassH = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置玻璃效果的起始颜色。
        /// </summary>
        [Category("ISControl")]
        [Description("玻璃效果开始颜色。")]
        [DefaultValue(typeof(Color), "175, 255, 255, 255")]
        public virtual Color GlassStart
        {
            get { return _glassStart; }
            set { _glassStart = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置玻璃效果的终止颜色。
        /// </summary>
        [Category("ISControl")]
        [Description("玻璃效果终止颜色。")]
        [DefaultValue(typeof(Color), "25, 255, 255, 255")]
        public virtual Color GlassEnd
        {
            get { return _glassEnd; }
            set { _glassEnd = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置控件玻璃效果的流向。
        /// </summary>
        [Category("ISControl")]
        [Description("玻璃效果方向。")]
        [DefaultValue(GlassFlow.Top)]
        public virtual GlassFlow GlassFlow
        {
            get { return _glassFlow; }
            set { _glassFlow = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置控件内发光颜色。
        /// </summary>
        [Category("ISControl")]
        [Description("内发光颜色。")]
        [DefaultValue(typeof(Color), "SkyBlue")]
        public virtual Color InnerLight
        {
            get { return _innerLight; }
            set { _innerLight = value; this.Invalidate(); }
        }
        /// <summary>
        /// 获取或设置控件内发光宽度。
        /// </summary>
        [Category("ISControl")]
        [Description("内发光尺寸。")]
        [DefaultValue(3)]
        public virtual int LightWidth
        {
            get { return _lightWidth; }
            set { _lightWidth = value; this.Invalidate(); }
        }
        #endregion
        #endregion

        #region Methods
        #region Protected
        /// <summary>
        /// 执行绘制背景。
        /// </summary>
        /// <param name="e">提供有关绘制控件的事件数据。</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // The using block disposes the AntiAliasGraphics wrapper right after the background is
            // drawn, before base.OnPaint runs.
            using (new AntiAliasGraphics(e.Graphics))
            {
                // The control passes itself as the ISControl, so the renderer reads the properties
                // above and fills the whole client rectangle.
                Simple.Forms.Drawing.SControlRender.DrawISControl(this, e.Graphics, this.ClientRectangle);
            }
            // Called after the background so Paint event handlers draw on top of it.
            base.OnPaint(e);
        }
        /// <summary>
        /// 响应控件的大小已更改事件。
        /// </summary>
        /// <param name="e">提供有关控件的事件数据。</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // The background shape depends on ClientRectangle, so the whole surface is
            // invalidated; otherwise a resize could repaint only the newly exposed strip and leave
            // stale rounded corners.
            this.Invalidate();
        }
        #endregion

        #region Public
        /// <summary>
        /// 复制属性。
        /// </summary>
        public static void CopyProperty(ISControl from, ISControl to)
        {
            // Does nothing if either side is null. Each property is written only when it differs,
            // so a target whose setters call Invalidate, as this class does, is not repainted for
            // unchanged values.
            if (from != null && to != null)
            {
                if (to.RoundStyle != from.RoundStyle)
                {
                    to.RoundStyle = from.RoundStyle;
                }
                if (to.Radius != from.Radius)
                {
                    to.Radius = from.Radius;
                }
                if (to.GradientAngle != from.GradientAngle)
                {
                    to.GradientAngle = from.GradientAngle;
                }
                if (to.GradientStart != from.GradientStart)
                {
                    to.GradientStart = from.GradientStart;
                }
                if (to.GradientEnd != from.GradientEnd)
                {
                    to.GradientEnd = from.GradientEnd;
                }
                if (to.BorderColor != from.BorderColor)
                {
                    to.BorderColor = from.BorderColor;
                }
                if (to.BackgroundAnchor != from.BackgroundAnchor)
                {
                    to.BackgroundAnchor = from.BackgroundAnchor;
                }
                // Images are compared by reference, so a different Image object with the same
                // pixels is still assigned.
                if (to.SBackImage != from.SBackImage)
                {
                    to.SBackImage = from.SBackImage;
                }
                if (to.BackgroundFeatheredStyle != from.BackgroundFeatheredStyle)
                {
                    to.BackgroundFeatheredStyle = from.BackgroundFeatheredStyle;
                }
                // FeatheredSize is assigned without a comparison, so its setter runs on every
                // call.
                to.FeatheredSize = from.FeatheredSize;
                if (to.FeatheredColor != from.FeatheredColor)
                {
                    to.FeatheredColor = from.FeatheredColor;
                }
                if (to.GlassHeight != from.GlassHeight)
                {
                    to.GlassHeight = from.GlassHeight;
                }
                if (to.GlassStart != from.GlassStart)
                {
                    to.GlassStart = from.GlassStart;
                }
                if (to.GlassEnd != from.GlassEnd)
                {
                    to.GlassEnd = from.GlassEnd;
                }
                if (to.InnerBorder != from.InnerBorder)
                {
                    to.InnerBorder = from.InnerBorder;
                }
                if (to.GlassFlow != from.GlassFlow)
                {
                    to.GlassFlow = from.GlassFlow;
                }
                if (to.InnerLight != from.InnerLight)
                {
                    to.InnerLight = from.InnerLight;
                }
                if (to.LightWidth != from.LightWidth)
                {
                    to.LightWidth = from.LightWidth;
                }
            }
        }
        #endregion
        #endregion
    }
}
