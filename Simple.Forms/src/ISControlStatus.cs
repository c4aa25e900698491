/*
 * Holds one set of appearance settings as a designer component that implements ISControl, so the
 * values can be kept in one place and applied to controls. The settings cover rounded corners, a
 * gradient, a border, a background image with feathering, a glass overlay and an inner glow. Each
 * property is a plain get/set over a private field, with no validation and no repaint. Assigning
 * CopyPropertyFrom pulls values from another ISControl into this instance through CopyMember. The
 * static CopyISCProperty copies every interface property from one instance to another through
 * their setters.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;
using Simple.Forms.Drawing;

namespace Simple.Forms
{
	/// <summary>实现了接口 Simple.Forms.ISControl 的状态参数组件，可直接应用和控件属性。</summary>
	public class ISControlStatus : Component, ISControl
	{
		/// <summary>
		/// Field initialisers set the starting values. Several properties (RoundStyle, BorderColor,
		/// InnerBorder, BackgroundAnchor, BackgroundFeatheredStyle, FeatheredColor) carry no
		/// DefaultValue attribute, so the designer has no declared default to compare them against.
		/// </summary>
		private RoundStyle _roundStyle = RoundStyle.All;
		private int _radius = 6;
		private int _gAngle = 90;
		private Color _gStart = Color.SkyBlue;
		private Color _gEnd = Color.SteelBlue;
		private Color _borderColor = Color.Gray;
		private bool _innerBorder = true;
		/// <summary>
		/// The default anchors the background image to the top-left corner.
		/// </summary>
		private AnchorStyles _backAnchor = AnchorStyles.Top | AnchorStyles.Left;
		private Image _backImage;
		/// <summary>
		/// This is a flags combination, so feathering starts on both the bottom and right edges;
		/// the property is edited with the anchor editor named in its attribute.
		/// </summary>
		private FeatheredStyle _backFeaStyle = FeatheredStyle.Bottom | FeatheredStyle.Right;
		private FeatheredSize _feaSize = FeatheredSize.Empty;
		private Color _feaColor = Color.Transparent;
		/// <summary>
		/// Left at 0f, which matches the DefaultValue(0) declared on GlassHeight.
		/// </summary>
		private float _glassH;
		/// <summary>
		/// Both glass colours are white and differ only in alpha, 175 at the start and 25 at the
		/// end, so the overlay goes from mostly opaque to nearly transparent.
		/// </summary>
		private Color _glassStart = Color.FromArgb(175, 255, 255, 255);
		private Color _glassEnd = Color.FromArgb(25, 255, 255, 255);
		private GlassFlow _glassFlow = GlassFlow.Top;
		private Color _innerLight = Color.SkyBlue;
		/// <summary>
		/// The default here is 0, while SControl defaults LightWidth to 3. CopyMember leaves
		/// LightWidth untouched; SControl.CopyProperty copies it.
		/// </summary>
		private int _lightWidth;

		/// <summary>圆角风格。</summary>
		[Description("圆角风格。"), Category("外观")]
		public RoundStyle RoundStyle
		{
			get { return _roundStyle; }
			set { _roundStyle = value; }
		}

		/// <summary>圆角弧度。</summary>
		[DefaultValue(6), Description("圆角弧度。"), Category("外观")]
		public int Radius
		{
			get { return _radius; }
			// The value is stored exactly as given, so zero or negative radii reach whatever draws
			// with them unchanged.
			set { _radius = value; }
		}

		/// <summary>背景渐变方向线的角度（从 X 轴以顺时针角度计算）。</summary>
		[DefaultValue(90), Description("背景渐变方向线的角度（从 X 轴以顺时针角度计算）。"), Category("外观")]
		public int GradientAngle
		{
			get { return _gAngle; }
			set { _gAngle = value; }
		}

		/// <summary>设置背景渐变的起点颜色。</summary>
		[DefaultValue(typeof(Color), "SkyBlue"), Description("设置背景渐变的起点颜色。"), Category("外观")]
		public Color GradientStart
		{
			get { return _gStart; }
			set { _gStart = value; }
		}

		/// <summary>设置背景渐变的终点颜色。</summary>
		[DefaultValue(typeof(Color), "SteelBlue"), Description("设置背景渐变的终点颜色。"), Category("外观")]
		public Color GradientEnd
		{
			get { return _gEnd; }
			set { _gEnd = value; }
		}

		/// <summary>控制边框颜色。</summary>
		[Description("控制边框颜色。"), Category("外观")]
		public Color BorderColor
		{
			get { return _borderColor; }
			set { _borderColor = value; }
		}

		/// <summary>是否绘制内边线。</summary>
		[Description("是否绘制内边线。"), Category("外观")]
		public bool InnerBorder
		{
			get { return _innerBorder; }
			set { _innerBorder = value; }
		}

		/// <summary>背景图片停靠方向。</summary>
		[Description("背景图片停靠方向。"), Category("外观"), Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public AnchorStyles BackgroundAnchor
		{
			get { return _backAnchor; }
			set { _backAnchor = value; }
		}

		/// <summary>背景图片。</summary>
		[DefaultValue(null), Category("外观"), Description("背景图片。")]
		public Image SBackImage
		{
			get { return _backImage; }
			// Only the reference is kept; this component neither clones nor disposes the image.
			set { _backImage = value; }
		}

		/// <summary>背景边缘羽化方向。</summary>
		[Description("背景边缘羽化方向。"), Category("外观"), Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
		public FeatheredStyle BackgroundFeatheredStyle
		{
			get { return _backFeaStyle; }
			set { _backFeaStyle = value; }
		}

		/// <summary>背景顶部羽化四周尺寸。</summary>
		[DefaultValue(typeof(FeatheredSize), "0, 0, 0, 0"), Description("背景顶部羽化四周尺寸。"), Category("外观")]
		public FeatheredSize FeatheredSize
		{
			get { return _feaSize; }
			set { _feaSize = value; }
		}

		/// <summary>背景羽化色。</summary>
		[Description("背景羽化色。"), Category("外观")]
		public Color FeatheredColor
		{
			get { return _feaColor; }
			set { _feaColor = value; }
		}

		/// <summary>玻璃渐变高度。</summary>
		[DefaultValue(0), Description("玻璃渐变高度。"), Category("外观")]
		public float GlassHeight
		{
			get { return _glassH; }
			set { _glassH = value; }
		}

		/// <summary>玻璃效果开始颜色。</summary>
		[DefaultValue(typeof(Color), "175, 255, 255, 255"), Description("玻璃效果开始颜色。"), Category("外观")]
		public Color GlassStart
		{
			get { return _glassStart; }
			set { _glassStart = value; }
		}

		/// <summary>玻璃效果终止颜色。</summary>
		[DefaultValue(typeof(Color), "25, 255, 255, 255"), Description("玻璃效果终止颜色。"), Category("外观")]
		public Color GlassEnd
		{
			get { return _glassEnd; }
			set { _glassEnd = value; }
		}

		/// <summary>玻璃效果方向。</summary>
		[DefaultValue(GlassFlow.Top), Description("玻璃效果方向。"), Category("ISControl")]
		public GlassFlow GlassFlow
		{
			get { return _glassFlow; }
			set { _glassFlow = value; }
		}

		/// <summary>内发光颜色。</summary>
		[DefaultValue(typeof(Color), "SkyBlue"), Description("内发光颜色。"), Category("外观")]
		public Color InnerLight
		{
			get { return _innerLight; }
			set { _innerLight = value; }
		}

		/// <summary>内发光尺寸。</summary>
		[DefaultValue(0), Description("内发光尺寸。"), Category("外观")]
		public int LightWidth
		{
			get { return _lightWidth; }
			set { _lightWidth = value; }
		}

		/// <summary>是否自动根据按钮改变出见面色以外的其它属性</summary>
		[Category("数据"), Description("是否自动根据按钮改变出见面色以外的其它属性")]
		public ISControl CopyPropertyFrom { get { return null; } set { CopyMember(value); } }

		/// <summary>
		/// Writes fields directly, so no setter logic runs. A null source leaves everything
		/// unchanged. It copies fourteen values; InnerBorder, GlassFlow and InnerLight, like
		/// LightWidth, keep this instance's current values. CopyPropertyFrom's getter always
		/// returns null, so the property only acts when assigned.
		/// </summary>
		internal void CopyMember(ISControl from)
		{
			if (from == null) return;
			if (_roundStyle != from.RoundStyle) _roundStyle = from.RoundStyle;
			if (_radius != from.Radius) _radius = from.Radius;
			if (_gAngle != from.GradientAngle) _gAngle = from.GradientAngle;
			if (_gStart != from.GradientStart) _gStart = from.GradientStart;
			if (_gEnd != from.GradientEnd) _gEnd = from.GradientEnd;
			if (_borderColor != from.BorderColor) _borderColor = from.BorderColor;
			if (_backAnchor != from.BackgroundAnchor) _backAnchor = from.BackgroundAnchor;
			// After the copy, both instances refer to the same Image object.
			if (_backImage != from.SBackImage) _backImage = from.SBackImage;
			if (_backFeaStyle != from.BackgroundFeatheredStyle) _backFeaStyle = from.BackgroundFeatheredStyle;
			// Unlike its neighbours, FeatheredSize is assigned with no equality check, so it is
			// always overwritten.
			_feaSize = from.FeatheredSize;
			if (_feaColor != from.FeatheredColor) _feaColor = from.FeatheredColor;
			// The floats are compared exactly, so any difference at all, even a tiny one, triggers
			// the copy.
			if (_glassH != from.GlassHeight) _glassH = from.GlassHeight;
			if (_glassStart != from.GlassStart) _glassStart = from.GlassStart;
			if (_glassEnd != from.GlassEnd) _glassEnd = from.GlassEnd;
		}

		/// <summary>复制 Simple.Forms.ISControl 的属性值到另一实例。</summary>
		public static void CopyISCProperty(ISControl dest, ISControl from)
		{
			// Returns without change if either side is null. Copying goes through dest's setters,
			// and each setter is called only when the values differ, so any side effects of those
			// setters run only on a real change.
			if (dest == null || from == null) return;
			if (dest.RoundStyle != from.RoundStyle) dest.RoundStyle = from.RoundStyle;
			if (dest.Radius != from.Radius) dest.Radius = from.Radius;
			if (dest.GradientAngle != from.GradientAngle) dest.GradientAngle = from.GradientAngle;
			if (dest.GradientStart != from.GradientStart) dest.GradientStart = from.GradientStart;
			if (dest.GradientEnd != from.GradientEnd) dest.GradientEnd = from.GradientEnd;
			if (dest.BorderColor != from.BorderColor) dest.BorderColor = from.BorderColor;
			if (dest.BackgroundAnchor != from.BackgroundAnchor) dest.BackgroundAnchor = from.BackgroundAnchor;
			// This copies the reference, so dest and from end up sharing one Image.
			if (dest.SBackImage != from.SBackImage) dest.SBackImage = from.SBackImage;
			if (dest.BackgroundFeatheredStyle != from.BackgroundFeatheredStyle) dest.BackgroundFeatheredStyle = from.BackgroundFeatheredStyle;
			// This is assigned with no comparison, so dest's FeatheredSize setter runs on every
			// call even when the values are already equal.
			dest.FeatheredSize = from.FeatheredSize;
			if (dest.FeatheredColor != from.FeatheredColor) dest.FeatheredColor = from.FeatheredColor;
			if (dest.GlassHeight != from.GlassHeight) dest.GlassHeight = from.GlassHeight;
			if (dest.GlassStart!= from.GlassStart) dest.GlassStart = from.GlassStart;
			if (dest.GlassEnd != from.GlassEnd) dest.GlassEnd = from.GlassEnd;
			// These four properties are copied here but not by CopyMember, which is the only
			// difference in coverage between the two copy routines.
			if (dest.InnerBorder != from.InnerBorder) dest.InnerBorder = from.InnerBorder;
			if (dest.GlassFlow != from.GlassFlow) dest.GlassFlow = from.GlassFlow;
			if (dest.InnerLight != from.InnerLight) dest.InnerLight = from.InnerLight;
			if (dest.LightWidth != from.LightWidth) dest.LightWidth = from.LightWidth;
		}
	}
}
