/*
 * A Panel that draws its own surface from a set of appearance properties: rounded corners, a
 * two-color gradient, a background image with feathered edges, a glass overlay, an inner glow and
 * a border. Most setters store the new value and call Invalidate, so Windows Forms later raises
 * OnPaint and the whole surface is redrawn from the current fields. OnPaint passes this control,
 * its Graphics and ClientRectangle to four SControlRender calls in a fixed order inside an
 * AntiAliasGraphics scope, then runs the base Panel painting.
 */
using Simple.Forms.Drawing;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Simple.Forms
{
    /// <summary>
    /// Implements ISControl; its appearance properties all sit in the ISControl category of the
    /// designer's property grid, and this same instance is passed to each SControlRender call in
    /// OnPaint.
    /// </summary>
    public class SPanel : Panel, ISControl
    {
        #region 核心属性

        private RoundStyle _roundStyle = RoundStyle.All;
        [Description("圆角风格。")]
        [Category("ISControl")]
        public RoundStyle RoundStyle
        {
            get
            {
                return _roundStyle;
            }
            set
            {
                // Setters in this region follow one pattern: keep the new value and call
                // Invalidate, which only marks the control for repainting; the drawing itself
                // happens later in OnPaint. No value is range-checked here.
                _roundStyle = value;
                Invalidate();
            }
        }

        private int _radius = 6;
        /// <summary>
        /// DefaultValue(6) equals the field initializer, so the designer treats 6 as the default
        /// and writes the property into generated code only when it differs.
        /// </summary>
        [Category("ISControl")]
        [Description("圆角弧度。")]
        [DefaultValue(6)]
        public int Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
                Invalidate();
            }
        }

        private int _gAngle = 90;
        [DefaultValue(90)]
        [Description("背景渐变方向线的角度（从 X 轴以顺时针角度计算）。")]
        [Category("ISControl")]
        public int GradientAngle
        {
            get
            {
                return _gAngle;
            }
            set
            {
                _gAngle = value;
                Invalidate();
            }
        }

        private Color _gStart = Color.SkyBlue;
        [Category("ISControl")]
        [DefaultValue(typeof(Color), "SkyBlue")]
        [Description("设置背景渐变的起点颜色。")]
        public Color GradientStart
        {
            get
            {
                return _gStart;
            }
            set
            {
                _gStart = value;
                Invalidate();
            }
        }


        private Color _gEnd = Color.SteelBlue;
        [Category("ISControl")]
        [Description("设置背景渐变的终点颜色。")]
        [DefaultValue(typeof(Color), "SteelBlue")]
        public Color GradientEnd
        {
            get
            {
                return _gEnd;
            }
            set
            {
                _gEnd = value;
                Invalidate();
            }
        }


        private Color _borderColor = Color.Gray;
        [Description("控制边框颜色。")]
        [Category("ISControl")]
        public Color BorderColor
        {
            get
            {
                return _borderColor;
            }
            set
            {
                _borderColor = value;
                Invalidate();
            }
        }

        private bool _innerBorder = true;
        [Category("ISControl")]
        [Description("是否绘制内边线。")]
        public bool InnerBorder
        {
            get
            {
                return _innerBorder;
            }
            set
            {
                // Unlike the other setters this one calls no Invalidate, so a change shows only
                // when something else triggers a repaint.
                _innerBorder = value;
            }
        }

        private AnchorStyles _backAnchor = AnchorStyles.Top | AnchorStyles.Left;
        /// <summary>
        /// The editor is named by an assembly-qualified string, so the property grid can load the
        /// Windows Forms anchor editor from System.Design without this project referencing that
        /// assembly at compile time.
        /// </summary>
        [Category("ISControl")]
        [Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [Description("背景图片停靠方向。")]
        public AnchorStyles BackgroundAnchor
        {
            get
            {
                return _backAnchor;
            }
            set
            {
                _backAnchor = value;
                Invalidate();
            }
        }

        private Image _backImage;
        [DefaultValue(null)]
        [Description("背景图片。")]
        [Category("ISControl")]
        public Image SBackImage
        {
            get
            {
                return _backImage;
            }
            set
            {
                _backImage = value;
                Invalidate();
            }
        }


        private FeatheredStyle _backFeaStyle = FeatheredStyle.Bottom | FeatheredStyle.Right;
        /// <summary>
        /// Edited in the property grid with the same anchor editor as BackgroundAnchor; the initial
        /// value selects the bottom and right edges.
        /// </summary>
        [Description("背景边缘羽化方向。")]
        [Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        [Category("ISControl")]
        public FeatheredStyle BackgroundFeatheredStyle
        {
            get
            {
                return _backFeaStyle;
            }
            set
            {
                _backFeaStyle = value;
                Invalidate();
            }
        }

        private FeatheredSize _feaSize = FeatheredSize.Empty;
        /// <summary>
        /// With a Type and a string, DefaultValue turns "0, 0, 0, 0" into a FeatheredSize through
        /// that type's converter when the designer compares it with the current value.
        /// </summary>
        [Description("背景顶部羽化四周尺寸。")]
        [DefaultValue(typeof(FeatheredSize), "0, 0, 0, 0")]
        [Category("ISControl")]
        public FeatheredSize FeatheredSize
        {
            get
            {
                return _feaSize;
            }
            set
            {
                _feaSize = value;
                Invalidate();
            }
        }


        private Color _feaColor = Color.Transparent;
        [Category("ISControl")]
        [Description("背景羽化主色。")]
        public Color FeatheredColor
        {
            get
            {
                return _feaColor;
            }
            set
            {
                _feaColor = value;
                Invalidate();
            }
        }


        private float _glassH = 0;
        [Category("ISControl")]
        [DefaultValue(0)]
        [Description("玻璃渐变高度。")]
        public float GlassHeight
        {
            get
            {
                return _glassH;
            }
            set
            {
                _glassH = value;
                Invalidate();
            }
        }


        /// <summary>
        /// Alpha 175 of 255 leaves this white about 69% opaque; GlassEnd uses alpha 25, about 10%.
        /// </summary>
        private Color _glassStart = Color.FromArgb(175, 255, 255, 255);
        [Description("玻璃效果开始颜色。")]
        [DefaultValue(typeof(Color), "175, 255, 255, 255")]
        [Category("ISControl")]
        public Color GlassStart
        {
            get
            {
                return _glassStart;
            }
            set
            {
                _glassStart = value;
                Invalidate();
            }
        }


        private Color _glassEnd = Color.FromArgb(25, 255, 255, 255);
        [Description("玻璃效果终止颜色。")]
        [Category("ISControl")]
        [DefaultValue(typeof(Color), "25, 255, 255, 255")]
        public Color GlassEnd
        {
            get
            {
                return _glassEnd;
            }
            set
            {
                _glassEnd = value;
                Invalidate();
            }
        }

        private GlassFlow _glassFlow = GlassFlow.Top;
        [Category("ISControl")]
        [Description("玻璃效果方向。")]
        [DefaultValue(GlassFlow.Top)]
        public GlassFlow GlassFlow
        {
            get
            {
                return _glassFlow;
            }
            set
            {
                _glassFlow = value;
                Invalidate();
            }
        }


        private Color _innerLight = Color.SkyBlue;
        [Category("ISControl")]
        [DefaultValue(typeof(Color), "SkyBlue")]
        [Description("内发光颜色。")]
        public Color InnerLight
        {
            get
            {
                return _innerLight;
            }
            set
            {
                _innerLight = value;
                Invalidate();
            }
        }


        private int _lightWidth = 3;
        [Description("内发光尺寸。")]
        [Category("ISControl")]
        [DefaultValue(3)]
        public int LightWidth
        {
            get
            {
                return _lightWidth;
            }
            set
            {
                _lightWidth = value;
                Invalidate();
            }
        }

        #endregion


        public SPanel()
        {
            // UserPaint makes the control draw itself, AllPaintingInWmPaint skips the separate
            // background-erase message, and OptimizedDoubleBuffer paints into an off-screen buffer
            // first; together they avoid erase-then-draw flicker. SupportsTransparentBackColor
            // lets BackColor take an alpha below 255.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The four calls run in this order, so whatever a later call draws lands on top of the
            // earlier ones: background image first, border last. The AntiAliasGraphics object is
            // disposed when this block ends, before base painting runs.
            using (new AntiAliasGraphics(e.Graphics))
            {
                SControlRender.DrawBackgroundImage(this, e.Graphics, ClientRectangle);
                SControlRender.DrawGradient(this, e.Graphics, ClientRectangle);
                SControlRender.DrawGlass(this, e.Graphics, ClientRectangle);
                SControlRender.DrawBorder(this, e.Graphics, ClientRectangle);
            }
            // Called after the custom drawing, so handlers of the Paint event raised by the base
            // class draw over the finished surface.
            base.OnPaint(e);
        }
    }
}
