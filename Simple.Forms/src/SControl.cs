/*
 * A Windows Forms control that stores the ISControl appearance settings in its own fields and
 * paints itself from them. Most setters store the value and then call Invalidate, so the change
 * appears on the next paint. OnPaint passes the control, its Graphics and ClientRectangle to
 * SControlRender.DrawISControl inside an anti-alias scope, and a resize queues a repaint of the
 * whole area. The static CopyProperty moves every interface member from one ISControl to another,
 * comparing before each assignment.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using Simple.Forms.Drawing;

namespace Simple.Forms
{
	/// <summary>实现了接口 Simple.Forms.ISControl 的控件，加强类型转换。</summary>
	public class SControl : Control, ISControl
	{
		/// <summary>
		/// These initializers set how a new control first looks. A property without a DefaultValue
		/// attribute, such as RoundStyle or BorderColor, has no default for the designer to compare
		/// against, so its value is written out whatever it is.
		/// </summary>
		private RoundStyle _roundStyle = RoundStyle.All;
		private int _radius = 6;
		private int _gAngle = 90;
		private Color _gStart = Color.SkyBlue;
		private Color _gEnd = Color.SteelBlue;
		private Color _borderColor = Color.Gray;
		private bool _innerBorder = true;
		private AnchorStyles _backAnchor = AnchorStyles.Top | AnchorStyles.Left;
		/// <summary>
		/// Starts null, so no background image is drawn until one is assigned. The setter keeps the
		/// reference it receives, so the control shares that Image instance with the caller.
		/// </summary>
		private Image _backImage;
		private FeatheredStyle _backFeaStyle = FeatheredStyle.Bottom | FeatheredStyle.Right;
		private FeatheredSize _feaSize = FeatheredSize.Empty;
		private Color _feaColor = Color.Transparent;
		private float _glassH;
		/// <summary>
		/// Both glass colors are white and differ only in alpha, 175 at the start and 25 at the
		/// end, so the glass band fades from mostly opaque white to faint white.
		/// </summary>
		private Color _glassStart = Color.FromArgb(175, 255, 255, 255);
		private Color _glassEnd = Color.FromArgb(25, 255, 255, 255);
		private GlassFlow _glassFlow = GlassFlow.Top;
		private Color _innerLight = Color.SkyBlue;
		/// <summary>
		/// The default here is 3, which matches its DefaultValue attribute. ISControlStatus starts
		/// LightWidth at 0 instead.
		/// </summary>
		private int _lightWidth = 3;

		/// <summary>圆角风格。</summary>
		[Description("圆角风格。"), Category("ISControl")]
		public virtual RoundStyle RoundStyle
		{
			get { return _roundStyle; }
			// The setter invalidates even when the new value equals the old one. This is why
			// CopyProperty compares values before it assigns them.
			set { _roundStyle = value; Invalidate(); }
		}

		/// <summary>圆角弧度。</summary>
		[DefaultValue(6), Description("圆角弧度。"), Category("ISControl")]
		public virtual int Radius
		{
			get { return _radius; }
			set { _radius = value; Invalidate(); }
		}

		/// <summary>背景渐变方向线的角度（从 X 轴以顺时针角度计算）。</summary>
		[DefaultValue(90), Description("背景渐变方向线的角度（从 X 轴以顺时针角度计算）。"), Category("ISControl")]
		public virtual int GradientAngle
		{
			get { return _gAngle; }
			// The angle is stored as given, with no wrapping or clamping, so 450 stays 450 rather
			// than becoming 90.
			set { _gAngle = value; Invalidate(); }
		}

		/// <summary>设置背景渐变的起点颜色。</summary>
		[DefaultValue(typeof(Color), "SkyBlue"), Description("设置背景渐变的起点颜色。"), Category("ISControl")]
		public virtual Color GradientStart
		{
			get{ return _gStart; }
			set { _gStart = value; Invalidate(); }
		}

		/// <summary>设置背景渐变的终点颜色。</summary>
		[DefaultValue(typeof(Color), "SteelBlue"), Description("设置背景渐变的终点颜色。"), Category("ISControl")]
		public virtual Color GradientEnd
		{
			get { return _gEnd; }
			set { _gEnd = value; Invalidate(); }
		}

		/// <summary>控制边框颜色。</summary>
		[Description("控制边框颜色。"), Category("ISControl")]
		public virtual Color BorderColor
		{
			get { return _borderColor; }
			set { _borderColor = value; Invalidate(); }
		}

		/// <summary>是否绘制内边线。</summary>
		[Description("是否绘制内边线。"), Category("ISControl")]
		public bool InnerBorder
		{
			get { return _innerBorder; }
			set { _innerBorder = value; }
		}

		/// <summary>背景图片停靠方向。</summary>
		[Description("背景图片停靠方向。"), Category("ISControl"), Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public virtual AnchorStyles BackgroundAnchor
		{
			get { return _backAnchor; }
			set { _backAnchor = value; Invalidate(); }
		}

		/// <summary>背景图片。</summary>
		[DefaultValue(null), Category("ISControl"), Description("背景图片。")]
		public virtual Image SBackImage
		{
			get { return _backImage; }
			set { _backImage = value; Invalidate(); }
		}

		/// <summary>背景边缘羽化方向。</summary>
		[Description("背景边缘羽化方向。"), Category("ISControl"), Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public virtual FeatheredStyle BackgroundFeatheredStyle
		{
			get { return _backFeaStyle; }
			set { _backFeaStyle = value; Invalidate(); }
		}

		/// <summary>背景顶部羽化四周尺寸。</summary>
		[DefaultValue(typeof(FeatheredSize), "0, 0, 0, 0"), Description("背景顶部羽化四周尺寸。"), Category("ISControl")]
		public virtual FeatheredSize FeatheredSize
		{
			get { return _feaSize; }
			set { _feaSize = value; Invalidate(); }
		}

		/// <summary>背景羽化主色。</summary>
		[Description("背景羽化主色。"), Category("ISControl")]
		public virtual Color FeatheredColor
		{
			get { return _feaColor; }
			set { _feaColor = value; Invalidate(); }
		}

		/// <summary>玻璃渐变高度。</summary>
		[DefaultValue(0), Description("玻璃渐变高度。"), Category("ISControl")]
		public virtual float GlassHeight
		{
			get { return _glassH; }
			// No range check is applied here. Any float, including a negative one, is stored and
			// handed to the renderer.
			set { _glassH = value; Invalidate(); }
		}

		/// <summary>玻璃效果开始颜色。</summary>
		[DefaultValue(typeof(Color), "175, 255, 255, 255"), Description("玻璃效果开始颜色。"), Category("ISControl")]
		public virtual Color GlassStart
		{
			get { return _glassStart; }
			set { _glassStart = value; Invalidate(); }
		}

		/// <summary>玻璃效果终止颜色。</summary>
		[DefaultValue(typeof(Color), "25, 255, 255, 255"), Description("玻璃效果终止颜色。"), Category("ISControl")]
		public virtual Color GlassEnd
		{
			get { return _glassEnd; }
			set { _glassEnd = value; Invalidate(); }
		}

		/// <summary>玻璃效果方向。</summary>
		[DefaultValue(GlassFlow.Top), Description("玻璃效果方向。"), Category("ISControl")]
		public virtual GlassFlow GlassFlow
		{
			get { return _glassFlow; }
			set { _glassFlow = value; Invalidate(); }
		}

		/// <summary>内发光颜色。</summary>
		[DefaultValue(typeof(Color), "SkyBlue"), Description("内发光颜色。"), Category("ISControl")]
		public virtual Color InnerLight
		{
			get { return _innerLight; }
			set { _innerLight = value; Invalidate(); }
		}

		/// <summary>内发光尺寸。</summary>
		[DefaultValue(3), Description("内发光尺寸。"), Category("ISControl")]
		public virtual int LightWidth
		{
			get { return _lightWidth; }
			// The width is stored unchecked. The renderer reads it at paint time, along with
			// InnerLight.
			set { _lightWidth = value; Invalidate(); }
		}

		/// <summary>初始化客件的新实例。</summary>
		public SControl()
		{
			// UserPaint makes OnPaint draw the whole control. AllPaintingInWmPaint with
			// OptimizedDoubleBuffer keeps background and foreground in a single buffered pass to
			// avoid flicker. SupportsTransparentBackColor allows a BackColor with alpha.
			SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
		}

		/// <summary>重绘工件区。</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The anti-alias scope covers only the render call. It ends when the using block
			// disposes it, right after drawing.
			using (new AntiAliasGraphics(e.Graphics))
			SControlRender.DrawISControl(this, e.Graphics, ClientRectangle);
			// Calling the base after the custom drawing raises the Paint event last, so handlers
			// attached to the control draw on top of the rendered background.
			base.OnPaint(e);
		}

		/// <summary>当客件的大小该表时发生。</summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			// The base call runs SizeChanged handlers first. The full Invalidate follows because
			// the renderer draws against ClientRectangle, so rounded corners, gradients and
			// feathering all depend on the current size.
			base.OnSizeChanged(e);
			Invalidate();
		}

		/// <summary>复制 Simple.Forms.ISControl 的属性值到另一实例。</summary>
		public static void CopyProperty(ISControl from, ISControl to)
		{
			// The source comes first here, the reverse of ISControlStatus.CopyISCProperty(dest,
			// from). A null on either side returns without copying anything.
			if (from == null || to == null) return;
			// Comparing before assigning avoids an Invalidate call on an SControl destination for
			// every member that already matches.
			if (to.RoundStyle != from.RoundStyle) to.RoundStyle = from.RoundStyle;
			if (to.Radius != from.Radius) to.Radius = from.Radius;
			if (to.GradientAngle != from.GradientAngle) to.GradientAngle = from.GradientAngle;
			if (to.GradientStart != from.GradientStart) to.GradientStart = from.GradientStart;
			if (to.GradientEnd != from.GradientEnd) to.GradientEnd = from.GradientEnd;
			if (to.BorderColor != from.BorderColor) to.BorderColor = from.BorderColor;
			if (to.BackgroundAnchor != from.BackgroundAnchor) to.BackgroundAnchor = from.BackgroundAnchor;
			// Images are compared and assigned by reference, so both instances end up holding the
			// same Image object.
			if (to.SBackImage != from.SBackImage) to.SBackImage = from.SBackImage;
			if (to.BackgroundFeatheredStyle != from.BackgroundFeatheredStyle) to.BackgroundFeatheredStyle = from.BackgroundFeatheredStyle;
			// FeatheredSize is assigned unconditionally, so an SControl destination is invalidated
			// at least once per call.
			to.FeatheredSize = from.FeatheredSize;
			if (to.FeatheredColor != from.FeatheredColor) to.FeatheredColor = from.FeatheredColor;
			// An exact float comparison. A value that differs only by rounding still counts as a
			// change and is copied.
			if (to.GlassHeight != from.GlassHeight) to.GlassHeight = from.GlassHeight;
			if (to.GlassStart != from.GlassStart) to.GlassStart = from.GlassStart;
			if (to.GlassEnd != from.GlassEnd) to.GlassEnd = from.GlassEnd;
			// Unlike ISControlStatus.CopyMember, this method also copies InnerBorder, GlassFlow,
			// InnerLight and LightWidth, so the destination matches the source on every interface
			// member.
			if (to.InnerBorder != from.InnerBorder) to.InnerBorder = from.InnerBorder;
			if (to.GlassFlow != from.GlassFlow) to.GlassFlow = from.GlassFlow;
			if (to.InnerLight != from.InnerLight) to.InnerLight = from.InnerLight;
			// For example, copying from a fresh ISControlStatus (LightWidth 0) to a fresh SControl
			// (LightWidth 3) sets the control's width to 0 and invalidates it.
			if (to.LightWidth != from.LightWidth) to.LightWidth = from.LightWidth;
		}
	}
}
