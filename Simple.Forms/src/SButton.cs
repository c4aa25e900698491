/*
 * Implements a self-painted WinForms button whose face is a stack of layers: background image,
 * gradient, inner glow, border, icon and text, a glass highlight, and an optional tab edge line.
 * Appearance values live in fields on the control, and three ISControlStatus objects hold
 * alternative styles for the hover, pressed and disabled states. The mouse overrides record the
 * current state in MouseStatus. OnPaint then picks the matching style object and passes it to the
 * SControlRender drawing calls. Tab, toggle and toggle-state flags are separate bit values handled
 * through Expansion; flipping the toggle state swaps MultiStatusSource with ToggleMultSource,
 * which reassigns the per-state background images. When EnableStyleColor is on, StyleColor derives
 * the gradient colors of all states from one base color.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Simple.Imaging;
using DrawHelper = Simple.Forms.Drawing.PaintHelper;

namespace Simple.Forms
{
    /// <summary>
    /// 支持美化样式与支持玻璃光泽等效果的Button控件。
    /// </summary>
    public class SButton : Button, Simple.Forms.Drawing.ISControl, IStatusble
    {
        /// <summary>
        /// 表示标识为Tab按钮。
        /// </summary>
        private const int TAB_BUTTON = 1;
        /// <summary>
        /// 表示支持Toggle点击。
        /// </summary>
        private const int BTN_TOGGLE = 2;
        /// <summary>
        /// Toggle状态。
        /// </summary>
        private const int STUS_TOGGLE = 4;
        /// <summary>
        /// 圆角风格。
        /// </summary>
        private RoundStyle _roundStyle = RoundStyle.All;
        /// <summary>
        /// 圆角。
        /// </summary>
        private int _radius = 6;

        /// <summary>
        /// 背景渐变线角度。
        /// </summary>
        private int _gAngle = 90;
        /// <summary>
        /// 背景渐变色起始色。
        /// </summary>
        private Color _gStart = Color.SkyBlue;
        /// <summary>
        /// 背景渐变色终止色。
        /// </summary>
        private Color _gEnd = Color.SteelBlue;
        /// <summary>
        /// 背景图像。
        /// </summary>
        private Image _backImage = null;
        /// <summary>
        /// 边框色。
        /// </summary>
        private Color _borderColor = Color.Gray;
        /// <summary>
        /// 是否绘边图线。
        /// </summary>
        private bool _innerBorder = true;
        /// <summary>
        /// 背景图片停靠方向。
        /// </summary>
        private AnchorStyles _backAnchor = AnchorStyles.Top | AnchorStyles.Left;
        /// <summary>
        /// 背景图片羽化方向。
        /// </summary>
        private FeatheredStyle _backFeaStyle = FeatheredStyle.Bottom | FeatheredStyle.Right;
        /// <summary>
        /// 羽化边框尺寸。
        /// </summary>
        private Drawing.FeatheredSize _feaSize = Simple.Forms.Drawing.FeatheredSize.Empty;
        /// <summary>
        /// 羽化边框色。
        /// </summary>
        private Color _feaColor = Color.Transparent;

        /// <summary>
        /// 玻璃渐变高。
        /// </summary>
        private float _glassH = 0f;
        /// <summary>
        /// 玻璃开始色。
        /// </summary>
        private Color _glassStart = Color.FromArgb(175, Color.White);
        /// <summary>
        /// 玻璃终止色。
        /// </summary>
        private Color _glassEnd = Color.FromArgb(25, Color.White);
        /// <summary>
        /// 玻璃渐变方向。
        /// </summary>
        private GlassFlow _glassFlow = GlassFlow.Top;
        /// <summary>
        /// 内发光颜色。
        /// </summary>
        private Color _innerLight = Color.SkyBlue;
        /// <summary>
        /// 内发光尺寸。
        /// </summary>
        private int _lightWidth = 0;
        /// <summary>
        /// Tab分割线色。
        /// </summary>
        private Color _clrTabOverLine = Color.White;

        /// <summary>
        /// 鼠标悬停时按钮的效果参数。
        /// </summary>
        private ISControlStatus _stusHover = new ISControlStatus();
        /// <summary>
        /// 按钮鼠标按下效果参数。
        /// </summary>
        private ISControlStatus _stusDown = new ISControlStatus();
        /// <summary>
        /// 按钮不可用状态参数。
        /// </summary>
        private ISControlStatus _stusDisEnable = new ISControlStatus();
        /// <summary>
        /// Offsets used by CalculateRect: Left and Top shift the icon in most layouts, while Right
        /// and Bottom act as gaps between icon and text or from the far edge, depending on
        /// TextImageRelation.
        /// </summary>
        private Padding _imageMargin = new Padding(3, 0, 0, 0);
        /// <summary>
        /// Side length of the icon box; CalculateRect always makes the image rectangle ImageWidth
        /// by ImageWidth, so a non-square image is stretched into a square.
        /// </summary>
        private int _imgWidth = 18;
        /// <summary>
        /// Holds the per-state image set last assigned to MultiStatusSource; its images are copied
        /// into SBackImage and the three status objects when it is assigned.
        /// </summary>
        private Simple.Imaging.MultiStatusImage _multiStusImgs;
        /// <summary>
        /// 按钮的状态参数，对应按位参数。
        /// </summary>
        private int _status = 0;

        /// <summary>
        /// 构造函数，启用自绘与透明背景。
        /// </summary>
        public SButton()
        {
            // UserPaint with AllPaintingInWmPaint and OptimizedDoubleBuffer lets OnPaint draw the
            // whole face into a buffer without flicker. SupportsTransparentBackColor must be on
            // before the next line, because WinForms rejects a transparent BackColor on a control
            // without that style.
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // With a transparent back color, the base background painting in OnPaint shows the
            // parent behind the rounded corners.
            BackColor = Color.Transparent;
        }

        #region ISControl成员
        /// <summary>
        /// 按钮圆角风格。
        /// </summary>
        [Description("圆角风格。"), Category("ISControl")]
        public virtual RoundStyle RoundStyle
        {
            get { return _roundStyle; }
            set
            {
                // Only a real change runs CopyStatus and repaints; Radius and most setters below
                // skip this check and repaint on every assignment.
                if (value != _roundStyle)
                {
                    _roundStyle = value;
                    // CopyStatus has an empty body in this class, so the call only has an effect
                    // in a derived class that overrides it, and it runs before the repaint is
                    // queued.
                    CopyStatus();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// 按钮圆角弧度。
        /// </summary>
        [Description("圆角弧度。"), Category("ISControl"), DefaultValue(6)]
        public virtual int Radius
        {
            get { return _radius; }
            set
            {
                _radius = value;
                CopyStatus();
                Invalidate();
            }
        }
        /// <summary>
        /// 按钮背景的渐线的角度。
        /// </summary>
        [Description("背景渐变方向线的角度（从 X 轴以顺时针角度计算）。"), Category("ISControl"), DefaultValue(90)]
        public virtual int GradientAngle
        {
            get { return _gAngle; }
            set
            {
                _gAngle = value;
                Invalidate();
            }
        }
        /// <summary>
        /// 按钮背景渐变的起始颜色。
        /// </summary>
        [Description("设置背景渐变的起点颜色。"), Category("ISControl"), DefaultValue(typeof(Color), "SkyBlue")]
        public virtual Color GradientStart
        {
            get { return _gStart; }
            set
            {
                _gStart = value;
                Invalidate();
            }
        }
        /// <summary>
        /// 按钮背景渐变的终止颜色。
        /// </summary>
        [Description("设置背景渐变的终点颜色。"), Category("ISControl"), DefaultValue(typeof(Color), "SteelBlue")]
        public virtual Color GradientEnd
        {
            get { return _gEnd; }
            set
            {
                _gEnd = value;
                Invalidate();
            }
        }
        /// <summary>
        /// 按钮边框的颜色。
        /// </summary>
        [Description("控制边框颜色。"), Category("ISControl")]
        public virtual Color BorderColor
        {
            get { return _borderColor; }
            set
            {
                _borderColor = value;
                CopyStatus();
                Invalidate();
            }
        }

        /// <summary>
        /// 是否绘制控件的内部边线。
        /// </summary>
        [Description("是否绘制内边线。"), Category("ISControl")]
        public bool InnerBorder
        {
            get { return _innerBorder; }
            set
            {
                _innerBorder = value;
            }
        }

        /// <summary>
        /// 背景图片停靠方向。
        /// </summary>
        [Description("背景图片停靠方向。"), Category("ISControl")]
        [Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public virtual AnchorStyles BackgroundAnchor
        {
            get { return _backAnchor; }
            set
            {
                _backAnchor = value;
                CopyStatus();
                Invalidate();
            }
        }
        /// <summary>
        /// 按钮背景图像。
        /// </summary>
        [Description("背景图片。"), Category("ISControl"), DefaultValue((string)null)]
        public virtual Image SBackImage
        {
            get { return _backImage; }
            set
            {
                _backImage = value;
                CopyStatus();
                Invalidate();
            }
        }

        /// <summary>
        /// 背景边缘羽化方向。
        /// </summary>
        [Description("背景边缘羽化方向。"), Category("ISControl")]
        [Editor("System.Windows.Forms.Design.AnchorEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor))]
        public virtual FeatheredStyle BackgroundFeatheredStyle
        {
            get { return _backFeaStyle; }
            set
            {
                _backFeaStyle = value;
                CopyStatus();
                Invalidate();
            }
        }
        /// <summary>
        /// 羽化背景及边框的偏移量。
        /// </summary>
        [Description("背景顶部羽化四周尺寸。"), Category("ISControl"), DefaultValue(typeof(Simple.Forms.Drawing.FeatheredSize), "0, 0, 0, 0")]
        public virtual Simple.Forms.Drawing.FeatheredSize FeatheredSize
        {
            get { return _feaSize; }
            set
            {
                _feaSize = value;
                CopyStatus();
                Invalidate();
            }
        }
        /// <summary>
        /// 背景羽化色。
        /// </summary>
        [Description("背景羽化色。"), Category("ISControl")]
        public virtual Color FeatheredColor
        {
            get { return _feaColor; }
            set
            {
                _feaColor = value;
                CopyStatus();
                Invalidate();
            }
        }

        /// <summary>
        /// 玻璃高度。
        /// </summary>
        [Description("玻璃渐变高度。"), Category("ISControl"), DefaultValue(0)]
        public virtual float GlassHeight
        {
            get { return _glassH; }
            set
            {
                _glassH = value;
                CopyStatus();
                Invalidate();
            }
        }
        /// <summary>
        /// 玻璃开始颜色。
        /// </summary>
        [Description("玻璃效果开始颜色。"), Category("ISControl"), DefaultValue(typeof(Color), "175, 255, 255, 255")]
        public virtual Color GlassStart
        {
            get { return _glassStart; }
            set
            {
                _glassStart = value;
                CopyStatus();
                Invalidate();
            }
        }
        /// <summary>
        /// 玻璃终止颜色。
        /// </summary>
        [Description("玻璃效果终止颜色。"), Category("ISControl"), DefaultValue(typeof(Color), "25, 255, 255, 255")]
        public virtual Color GlassEnd
        {
            get { return _glassEnd; }
            set
            {
                _glassEnd = value;
                CopyStatus();
                Invalidate();
            }
        }
        /// <summary>
        /// 玻璃效果渐变方向。
        /// </summary>
        [Description("玻璃效果方向。"), Category("ISControl"), DefaultValue(GlassFlow.Top)]
        public virtual GlassFlow GlassFlow
        {
            get { return _glassFlow; }
            set
            {
                _glassFlow = value;
                Invalidate();
            }
        }
        /// <summary>
        /// 内发光颜色。
        /// </summary>
        [Description("内发光颜色。"), Category("ISControl"), DefaultValue(typeof(Color), "SkyBlue")]
        public virtual Color InnerLight
        {
            get { return _innerLight; }
            set
            {
                _innerLight = value;
                Invalidate();
            }
        }
        /// <summary>
        /// 内发光尺寸。
        /// </summary>
        [Description("内发光尺寸。"), Category("ISControl"), DefaultValue(0)]
        public virtual int LightWidth
        {
            get { return _lightWidth; }
            set
            {
                _lightWidth = value;
                Invalidate();
            }
        }
        #endregion ISControl成员
        #region 扩展功能
        /// <summary>
        /// 是否Tab选项卡按钮。
        /// </summary>
        [Description("是否Tab选项卡按钮。"), DefaultValue(false)]
        public bool TabButton
        {
            // TabButton is bit value 1 of the status word, handed to Expansion together with this
            // control. The repaint is needed because DrawOverrideLine reads this flag during
            // OnPaint.
            get { return Expansion.GetStatus(this, TAB_BUTTON); }
            set
            {
                if (value != TabButton)
                {
                    Expansion.SetStatus(this, TAB_BUTTON, value);
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// 是否Toggle按钮。
        /// </summary>
        [Description("是否Toggle按钮。"), DefaultValue(false)]
        public bool ToggleButton
        {
            // Painting never reads the toggle flag, so changing it queues no repaint; OnClick
            // reads it to decide whether a click flips ToggleState.
            get { return Expansion.GetStatus(this, BTN_TOGGLE); }
            set
            {
                if (value != ToggleButton)
                    Expansion.SetStatus(this, BTN_TOGGLE, value);
            }
        }
        /// <summary>
        /// Toggle状态。
        /// </summary>
        [Description("Toggle状态。"), DefaultValue(false)]
        public bool ToggleState
        {
            get { return Expansion.GetStatus(this, STUS_TOGGLE); }
            set
            {
                // The change check keeps a repeated assignment of the same value from running the
                // swap below, which would exchange the two image sources without a state change.
                if (value != ToggleState)
                {
                    Expansion.SetStatus(this, STUS_TOGGLE, value);
                    // The two sources trade places, and assigning MultiStatusSource pushes its
                    // images into all four states, so toggling twice restores the starting pair.
                    // If ToggleMultSource is null, MultiStatusSource becomes null and its setter
                    // leaves the current images in place, while the old source waits in
                    // ToggleMultSource.
                    Simple.Imaging.MultiStatusImage tmp = MultiStatusSource;
                    MultiStatusSource = ToggleMultSource;
                    ToggleMultSource = tmp;

                }
            }
        }
        /// <summary>
        /// Tab分割线色。
        /// </summary>
        public Color TabOverrideLine
        {
            // Color of the 1-pixel line that DrawOverrideLine paints on a tab button; setting it
            // queues no repaint, so it appears on the next paint.
            get { return _clrTabOverLine; }
            set { _clrTabOverLine = value; }
        }
        /// <summary>
        /// 按位参数，对应选中状态，Toggle按钮状态，Tab状态。
        /// </summary>
        int IStatusble.StatusNumber
        {
            // The whole status word, with TAB_BUTTON as 1, BTN_TOGGLE as 2 and STUS_TOGGLE as 4; a
            // tab button that is also a toggle in its on state holds 7.
            get { return _status; }
            set { _status = value; }
        }
        #endregion 扩展功能
        #region 多态透明样式
        /// <summary>
        /// 鼠标悬停按钮上方时的按钮状态样式。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("按钮多态"),
Description("鼠标悬停按钮上方时的按钮状态样式。")]
        public ISControlStatus MouseHoverStatus
        {
            // Get-only with DesignerSerializationVisibility.Content, so the designer writes out
            // the inner properties of the existing hover style object instead of assigning a new
            // one; the pressed and disabled styles below work the same way.
            get { return _stusHover; }
        }
        /// <summary>
        /// 鼠标按下按钮时的按钮状态样式。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("按钮多态"),
Description("鼠标按下按钮时的按钮状态样式。")]
        public ISControlStatus MouseDownStstus
        {
            get { return _stusDown; }
        }
        /// <summary>
        /// 按钮不可用时的按钮状态样式。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("按钮多态"),
Description("鼠标按下按钮时的按钮状态样式。")]
        public ISControlStatus DisEnableDownStstus
        {
            get { return _stusDisEnable; }
        }
        #endregion 多态样式
        /// <summary>
        /// 是否启用通过StyleColor属性改变其它风格色。
        /// </summary>
        [Description("是否启用通过StyleColor属性改变其它风格色。"), Category("外观")]
        public bool EnableStyleColor { get; set; }
        /// <summary>
        /// 按钮样式基色调。
        /// </summary>
        [Description("按钮样式基色调。"), Category("外观")]
        public virtual Color StyleColor
        {
            // Reading StyleColor returns GradientEnd, so after an accepted set on a visible
            // gradient it gives back the assigned color.
            get { return GradientEnd; }
            set
            {
                // With EnableStyleColor off, assignments are ignored and every color stays as it
                // was.
                if (EnableStyleColor)
                {
                    // A gradient whose two colors are both fully transparent stays transparent.
                    // Otherwise the start becomes a much lighter tint of the base color and the
                    // end becomes the base color itself.
                    if (GradientStart.A > 0 || GradientEnd.A > 0)
                    {
                        GradientStart = ControlPaint.LightLight(value);
                        GradientEnd = value;
                    }
                    if (_stusHover.GradientStart.A > 0 || _stusHover.GradientEnd.A > 0)
                    {
                        // The hover end is derived from GradientStart, which the block above has
                        // just replaced if it ran, so these blocks must keep this order. The hover
                        // start is then lightened from that new end color.
                        _stusHover.GradientEnd = DrawHelper.GetColor(GradientStart, -32, -32, -5);
                        _stusHover.GradientStart = ControlPaint.LightLight(_stusHover.GradientEnd);
                    }
                    if (_stusDown.GradientStart.A > 0 || _stusDown.GradientEnd.A > 0)
                    {
                        // The pressed gradient is derived straight from the base color,
                        // independent of the normal gradient.
                        _stusDown.GradientEnd = DrawHelper.GetColor(value, -32, -32, -16);
                        _stusDown.GradientStart = ControlPaint.LightLight(value);
                    }

                    // The disabled gradient gets fixed colors on every accepted assignment,
                    // whatever its earlier alpha and whatever the base color.
                    _stusDisEnable.GradientStart = Color.WhiteSmoke;
                    _stusDisEnable.GradientEnd = SystemColors.ControlDark;

                    // The pressed inner glow is recolored only when that state draws a glow, that
                    // is when its LightWidth is positive.
                    if (_stusDown.LightWidth > 0)
                        _stusDown.InnerLight = ControlPaint.LightLight(value);

                }
            }
        }
        /// <summary>
        /// 多态背景图像源。
        /// </summary>
        public Simple.Imaging.MultiStatusImage MultiStatusSource
        {
            get { return _multiStusImgs; }
            set
            {
                _multiStusImgs = value;
                // A null source clears the field but leaves the four current background images
                // untouched.
                if (_multiStusImgs != null)
                {
                    // Index 0 feeds the normal state, 1 hover, 2 pressed and the last index the
                    // disabled state. With StatusCount 4 the disabled image is index 3; with
                    // StatusCount 3 it shares index 2 with the pressed state.
                    SBackImage = _multiStusImgs[0];
                    _stusHover.SBackImage = _multiStusImgs[1];
                    _stusDown.SBackImage = _multiStusImgs[2];
                    _stusDisEnable.SBackImage = _multiStusImgs[_multiStusImgs.StatusCount - 1];
                }
            }
        }
        /// <summary>
        /// Toggle状态切换时与MultiStatusSource交换的多态背景图像源。
        /// </summary>
        public Simple.Imaging.MultiStatusImage ToggleMultSource { get; set; }
        /// <summary>
        /// 拷贝显示参数。
        /// </summary>
        protected virtual void CopyStatus()
        {
        }

        /// <summary>
        /// 鼠标按下事件。
        /// </summary>
        /// <param name="mevent">鼠标参数。</param>
        protected override void OnMouseDown(MouseEventArgs mevent)
        {
            // The base handler runs first; MouseStatus then switches to Down, and its setter
            // queues a repaint that OnPaint draws with the pressed style.
            base.OnMouseDown(mevent);
            MouseStatus = MouseOperate.Down;
        }
        /// <summary>
        /// 鼠标悬停事件。
        /// </summary>
        /// <param name="e">参数。</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Entering switches painting to the hover style.
            MouseStatus = MouseOperate.Hover;
        }
        /// <summary>
        /// 鼠标离去事件。
        /// </summary>
        /// <param name="e">鼠标参数。</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leave matches none of the state branches in OnPaint, so the control's own properties
            // are painted.
            MouseStatus = MouseOperate.Leave;
        }
        /// <summary>
        /// 鼠标弹起事件。
        /// </summary>
        /// <param name="mevent">鼠标参数。</param>
        protected override void OnMouseUp(MouseEventArgs mevent)
        {
            base.OnMouseUp(mevent);
            // A release goes back to the hover style, not to the normal one.
            MouseStatus = MouseOperate.Hover;
        }
        /// <summary>
        /// 文字是否自动换行。
        /// </summary>
        [Category("外观"), DefaultValue(false)]
        public bool AllowTextWrap { get; set; }
        /// <summary>
        /// 点击事件。
        /// </summary>
        /// <param name="e">参数。</param>
        protected override void OnClick(EventArgs e)
        {
            // The toggle flips before base.OnClick raises Click, so Click handlers already see the
            // new ToggleState and the swapped image source.
            if (ToggleButton)
            {
                ToggleState = !ToggleState;
            }
            base.OnClick(e);
        }
        #region 外观
        /// <summary>
        /// 控件绘制过程。
        /// </summary>
        /// <param name="e">绘制参数。</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Only the background is painted by the base class, not the stock button face, so the
            // transparent back color shows through before the custom layers are drawn.
            base.OnPaintBackground(e);
            // The anti-aliasing wrapper is scoped by using, so it is disposed when this paint
            // finishes.
            using (Drawing.AntiAliasGraphics aag = new Drawing.AntiAliasGraphics(e.Graphics))
            {
                Simple.Forms.Drawing.ISControl sc = this;
                // Disabled wins over any mouse state; otherwise Hover and Down pick their status
                // objects, and Leave keeps this control's own properties.
                if (!this.Enabled)//禁用状态
                {
                    sc = _stusDisEnable;
                }
                else if (_mouseStus == MouseOperate.Hover)//悬停状态背景
                {
                    sc = _stusHover;
                }
                else if (_mouseStus == MouseOperate.Down)//按下状态背景
                {
                    sc = _stusDown;
                }
                Graphics g = e.Graphics;
                Rectangle rect = ClientRectangle;
                // Each render call paints over the previous one, so the border ends up on top of
                // the gradient and the inner glow.
                Drawing.SControlRender.DrawBackgroundImage(sc, g, rect);
                Drawing.SControlRender.DrawGradient(sc, g, rect);
                Drawing.SControlRender.DrawInnerLight(sc, g, rect);
                Drawing.SControlRender.DrawBorder(sc, g, rect);

                // Icon and text are drawn before the glass so the highlight lies over them, and
                // the tab line comes last so it covers the border along its edge.
                DrawIconAndText(e.Graphics);

                Drawing.SControlRender.DrawGlass(sc, g, rect);

                DrawOverrideLine(sc, g);
            }
        }

        /// <summary>
        /// 图标边距属性。
        /// </summary>
        [Description("图标边距属性。"), Category("外观"), DefaultValue(typeof(Padding), "3, 0, 0, 0")]
        public Padding ImageMargin
        {
            get { return _imageMargin; }
            set
            {
                // Both icon layout settings repaint because CalculateRect reads them on every
                // paint.
                _imageMargin = value;
                Invalidate();
            }
        }
        /// <summary>
        /// 图标宽度。
        /// </summary>
        [Description("图标宽度。"), Category("外观"), DefaultValue(18)]
        public int ImageWidth
        {
            get { return _imgWidth; }
            set
            {
                _imgWidth = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Starts as Leave, so a new control paints with its own properties until the mouse enters.
        /// </summary>
        private MouseOperate _mouseStus = MouseOperate.Leave;
        /// <summary>
        /// Every assignment repaints, even when the value is unchanged; OnPaint reads the backing
        /// field directly to choose the state style.
        /// </summary>
        internal virtual MouseOperate MouseStatus
        {
            get { return _mouseStus; }
            set
            {
                _mouseStus = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Lays out icon and text through CalculateRect. It then stretches the icon from its full
        /// pixel size into the ImageWidth square and draws the text with flags from
        /// GetTextFormatFlags.
        /// </summary>
        private void DrawIconAndText(Graphics g)
        {
            Rectangle imageRect = Rectangle.Empty;
            Rectangle textRect = Rectangle.Empty;
            CalculateRect(out imageRect, out textRect);
            if (Image != null)
            {
                // The interpolation mode stays set on this Graphics for the rest of the paint,
                // after the icon is drawn.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                g.DrawImage(Image, imageRect, 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel);
            }
            if (!Enabled)
            {
                // Disabled text uses the system gray text color instead of ForeColor. Wrapping is
                // off unless AllowTextWrap is set, since the singleLine argument is its negation.
                TextRenderer.DrawText(g, Text, Font, textRect, SystemColors.GrayText, GetTextFormatFlags(TextAlign, RightToLeft == RightToLeft.Yes, !AllowTextWrap));
            }
            else
            {
                TextRenderer.DrawText(g, Text, Font, textRect, ForeColor, GetTextFormatFlags(TextAlign, RightToLeft == RightToLeft.Yes, !AllowTextWrap));
            }
        }
        private void CalculateRect(out Rectangle imageRect, out Rectangle textRect)
        {
            imageRect = Rectangle.Empty;
            textRect = Rectangle.Empty;
            // Without an image, the text gets the full height and the width minus 2 pixels on each
            // side; for Width 100 that is x 2 and width 96.
            if (Image == null)
            {
                textRect = new Rectangle(2, 0, Width - 4, Height);
                return;
            }
            // Every TextImageRelation member has a case, so any defined value sets both
            // rectangles. With Width 100, Height 30, ImageWidth 18 and the default margin (3, 0,
            // 0, 0), ImageBeforeText puts the icon at (3, 6, 18, 18) and the text at x 21 with
            // width 100 - 21 - 4 = 75.
            switch (TextImageRelation)
            {
                case TextImageRelation.Overlay:
                    imageRect = new Rectangle(
                        _imageMargin.Left, (Height - ImageWidth) / 2 + _imageMargin.Top,
                        ImageWidth, ImageWidth);
                    textRect = new Rectangle(2, 0, Width - 4, Height);
                    break;
                case TextImageRelation.ImageAboveText:
                    // The icon is centered horizontally, then shifted by the left margin. With
                    // Width 100 and Height 60 the icon sits at (44, 0), and the text starts at y
                    // 18 with height 60 - 18 - 2 = 40.
                    imageRect = new Rectangle((Width - ImageWidth) / 2 + _imageMargin.Left, _imageMargin.Top, ImageWidth, ImageWidth);
                    textRect = new Rectangle(2, imageRect.Bottom + _imageMargin.Bottom, Width, Height - imageRect.Bottom - 2);
                    break;
                case TextImageRelation.TextAboveImage:
                    // The icon sits at the bottom, lifted by the bottom margin, and the text fills
                    // the space above it less the top margin and 2 pixels.
                    imageRect = new Rectangle((Width - ImageWidth) / 2 + _imageMargin.Left, Height - ImageWidth - _imageMargin.Bottom,
                     ImageWidth, ImageWidth);
                    textRect = new Rectangle(0, 2, Width, imageRect.Y - _imageMargin.Top - 2);
                    break;
                case TextImageRelation.ImageBeforeText:
                    imageRect = new Rectangle(_imageMargin.Left, (Height - ImageWidth) / 2 + _imageMargin.Top, ImageWidth, ImageWidth);
                    textRect = new Rectangle(imageRect.Right + _imageMargin.Right, 0, Width - imageRect.Right - 4, Height);
                    break;
                case TextImageRelation.TextBeforeImage:
                    // The icon is placed against the right edge, inset by the right margin. With
                    // Width 100 that gives x 82, and the text runs from x 2 with width 82 - 3 =
                    // 79.
                    imageRect = new Rectangle(Width - ImageWidth - _imageMargin.Right, (Height - ImageWidth) / 2 + _imageMargin.Top,
                    ImageWidth, ImageWidth);
                    textRect = new Rectangle(2, 0, imageRect.X - _imageMargin.Left, Height);
                    break;
            }
            // Right-to-left layout mirrors both rectangles horizontally; an icon spanning x 3 to
            // 21 in a 100-pixel-wide button moves to x 79.
            if (RightToLeft == RightToLeft.Yes)
            {
                imageRect.X = Width - imageRect.Right;
                textRect.X = Width - textRect.Right;
            }
        }
        /// <summary>
        /// Builds TextRenderer flags: WordBreak always, SingleLine when wrapping is off, Right and
        /// RightToLeft for right-to-left text, then the alignment bits. Left and top add nothing
        /// because they are the zero defaults, so TopLeft returns the base flags. MiddleCenter
        /// without wrapping gives WordBreak, SingleLine, HorizontalCenter and VerticalCenter.
        /// </summary>
        internal static TextFormatFlags GetTextFormatFlags(ContentAlignment alignment, bool rightToleft, bool singleLine)
        {
            TextFormatFlags textFormatFlags = TextFormatFlags.WordBreak;
            if (singleLine)
            {
                textFormatFlags |= TextFormatFlags.SingleLine;
            }
            if (rightToleft)
            {
                textFormatFlags |= TextFormatFlags.Right | TextFormatFlags.RightToLeft;
            }
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    return textFormatFlags;
                case ContentAlignment.TopCenter:
                    return textFormatFlags | TextFormatFlags.HorizontalCenter;
                case ContentAlignment.TopRight:
                    return textFormatFlags | TextFormatFlags.Right;
                case ContentAlignment.MiddleLeft:
                    return textFormatFlags | TextFormatFlags.VerticalCenter;
                case ContentAlignment.MiddleCenter:
                    return textFormatFlags | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                case ContentAlignment.MiddleRight:
                    return textFormatFlags | TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                case ContentAlignment.BottomLeft:
                    return textFormatFlags | TextFormatFlags.Bottom;
                case ContentAlignment.BottomRight:
                    return textFormatFlags | TextFormatFlags.Bottom | TextFormatFlags.Right;
                case ContentAlignment.BottomCenter:
                    return textFormatFlags | TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
            }
            // An alignment value outside the listed cases keeps only the wrap and direction flags.
            return textFormatFlags;
        }

        /// <summary>
        /// 绘制覆盖线。
        /// </summary>
        /// <param name="sc">按钮样式参数。</param>
        /// <param name="g">绘图图面。</param>
        private void DrawOverrideLine(Simple.Forms.Drawing.ISControl sc, Graphics g)
        {
            // Only tab buttons get the line. It goes along the first edge, checked in the order
            // bottom, left, top, right, whose flags share no bits with the current state's
            // RoundStyle.
            if (TabButton)
            {//绘制覆盖底部色线

                Point p1 = Point.Empty;
                Point p2 = Point.Empty;
                if ((sc.RoundStyle & RoundStyle.Bottom) == 0)
                {
                    // For a style with no bottom rounding, a 100 by 30 button gets a line from (1,
                    // 29) to (98, 29), one pixel in from each end.
                    p1.Offset(1, Height - 1);
                    p2.Offset(Width - 2, Height - 1);
                }
                else if ((sc.RoundStyle & RoundStyle.Left) == 0)
                {
                    p1.Offset(0, 1);
                    p2.Offset(0, Height - 2);
                }
                else if ((sc.RoundStyle & RoundStyle.Top) == 0)
                {
                    p1.Offset(1, 0);
                    p2.Offset(Width - 2, 0);
                }
                else if ((sc.RoundStyle & RoundStyle.Right) == 0)
                {
                    p1.Offset(Width - 1, 1);
                    p2.Offset(Width - 1, Height - 2);
                }

                // The pen is disposed after drawing the single line; if no edge check matched,
                // both points are still Point.Empty.
                using (Pen pen = new Pen(_clrTabOverLine, 1f))
                {
                    g.DrawLine(pen, p1, p2);
                }
            }
        }
        #endregion 外观
    }
}
