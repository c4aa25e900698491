/*
 * A segmented toggle button: Text is split on semicolons into labels, a bar rectangle slides
 * across a painted track to the selected segment, and each click advances the selection with
 * wraparound. Text, BarWidth and size changes recompute the bar width, while SelectedIndex changes
 * call LayoutFore to move the bar horizontally and request a repaint. OnPaint draws the track from
 * a separate status object, then the bar with the normal, hover, pressed or disabled status, then
 * the selected label and an optional per-index image inside the bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Simple.Forms.Drawing;
using System.ComponentModel;

namespace Simple.Forms
{
    /// <summary>
    /// 切换按钮。
    /// </summary>
    public class SwitchButton : SButton
    {
        #region Fields
        /// <summary>
        /// Labels produced by splitting Text on ';'; null while no text is set, which also stops
        /// click cycling and bar layout.
        /// </summary>
        private string[] _group = null;
        /// <summary>
        /// The movable bar: LayoutFore moves only X, width comes from BarWidth or an equal share,
        /// height is set only in OnSizeChanged, and the bar is drawn only when both sizes are
        /// positive.
        /// </summary>
        private Rectangle _foreRect = new Rectangle();
        /// <summary>
        /// Optional images indexed by SelectedIndex; used in place of Image when it holds an entry
        /// for the current index.
        /// </summary>
        private Simple.Imaging.MultiStatusImage _multiStusImage = null;
        /// <summary>
        /// Appearance used for the track behind the bar, starting with a LightGray gradient start
        /// and no inner light.
        /// </summary>
        private ISControlStatus _backISObject = new ISControlStatus
        {
            GradientStart = Color.LightGray,
            LightWidth = 0
        };
        /// <summary>
        /// -1 means nothing is selected.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// Fraction of the control width given to the bar; zero or less means each segment gets an
        /// equal share.
        /// </summary>
        private float _barWidth = 0.0F;
        #endregion

        #region Properties
        /// <summary>
        /// 按钮的每个状态的图像。
        /// </summary>
        public Imaging.MultiStatusImage MultiStatusImage
        {
            get { return _multiStusImage; }
            set { _multiStusImage = value; }
        }
        /// <summary>
        /// 选择的字符串，多个字符串中间用分号（;）分隔，如果使用切换时，指定要切换的字符，将使用此字符替换默认的。
        /// 如：Text="1;2;3"，在将SelectedIndex设置为1时，将使控件显示的内容为2。
        /// </summary>
        [DefaultValue("")]
        public override string Text
        {
            get { return base.Text; }
            set
            {
                // Null or empty input clears the labels and returns early, so base.Text, the
                // selected index and the bar rectangle keep their previous values.
                if (string.IsNullOrEmpty(value))
                {
                    _group = null;
                    return;
                }
                base.Text = value;
                // Split keeps empty entries, so "A;;B" gives three segments and "A;" gives two,
                // the second with an empty label.
                _group = value.Split(';');
                if (_group != null && _group.Length > 0)
                {
                    if (_barWidth <= 0)
                    {
                        // Equal share rounded up: Width 100 with three labels gives ceil(33.33) =
                        // 34 pixels.
                        _foreRect.Width = (int)Math.Ceiling((float)this.Width / _group.Length);
                    }
                    // New text always selects the first label, moving the bar to the left edge.
                    SelectedIndex = 0;
                }
                else
                {
                    _foreRect.Width = 0;
                    _index = -1;
                }
                LayoutFore();
            }
        }
        /// <summary>
        /// 背景色。
        /// </summary>
        [Browsable(false)]
        public override Color BackColor
        {
            // Hidden from the property grid; the track color is edited through BackgroundColor,
            // which is what this control paints with.
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
            }
        }
        /// <summary>
        /// 背景色。
        /// </summary>
        [Category("外观")]
        public Color BackgroundColor
        {
            get { return _backISObject.GradientStart; }
            set
            {
                _backISObject.GradientStart = value;
                // The gradient end is derived as a much lighter tint of the chosen color, so the
                // track shades from that color toward near-white.
                _backISObject.GradientEnd = ControlPaint.LightLight(_backISObject.GradientStart);
                this.Invalidate();
            }
        }
        /// <summary>
        /// 获取或设置当前选择的索引位置。
        /// 有效范围 = [-1 - Text选择的选择项个数-1]。
        /// </summary>
        [DefaultValue(-1)]
        public int SelectedIndex
        {
            get { return _index; }
            set
            {
                // && binds tighter than ||, so a value is silently rejected when there are no
                // labels and it is 0 or more, or when labels exist and it lies outside
                // 0..Length-1. With labels "A;B;C", both 3 and -1 are ignored; with no labels any
                // negative value is stored.
                if (_group == null && value >= 0 || (_group != null && (value < 0 || value >= _group.Length)))
                {
                    return;
                }
                _index = value;
                LayoutFore();
            }
        }
        /// <summary>
        /// 设置选择条的宽度比例，小于等于0的时是等分宽度。
        /// </summary>
        [Category("外观")]
        [Description("选择条的宽度比例。")]
        public float BarWidth
        {
            get { return _barWidth; }
            set
            {
                _barWidth = value;
                if (_barWidth > 0)
                {
                    // A positive fraction sizes the bar directly and truncates: 0.25 on a
                    // 200-pixel control gives 50 pixels.
                    _foreRect.Width = (int)(this.Width * _barWidth);
                }
                else if (_group != null)
                {
                    // Same equal share as in the Text setter; with no labels the width is left
                    // unchanged.
                    _foreRect.Width = (int)Math.Ceiling(this.Width / (float)_group.Length);
                }
                if (_group != null)
                    LayoutFore();
                this.Invalidate();
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// 初始化切换控件实例。
        /// </summary>
        public SwitchButton() : base()
        {
            // The same CopyMember call is repeated in CopyStatus after the base status copy.
            _backISObject.CopyMember(this);
        }
        #endregion
        #region Override

        #region Paint
        /// <summary>
        /// 控件绘制时执行。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Only the background step of the base paint runs; base.OnPaint is not called, so the
            // button's own drawing is replaced by the track, bar, image and text drawn below.
            base.OnPaintBackground(e);
            using (new AntiAliasGraphics(e.Graphics))
            {
                // The track always fills the whole client rectangle using the separate status
                // object, not this control's own colors.
                Drawing.SControlRender.DrawISControl(_backISObject, e.Graphics, this.ClientRectangle);
                if (_foreRect.Height > 0 && _foreRect.Width > 0)
                {
                    // The bar uses this control's appearance unless it is disabled, hovered or
                    // pressed; disabled takes priority over mouse state.
                    ISControl renderObject = this;
                    if (!this.Enabled)
                    {
                        renderObject = DisEnableDownStstus;
                    }
                    else if (this.MouseStatus == MouseOperate.Hover)
                    {
                        renderObject = MouseHoverStatus;
                    }
                    else if (this.MouseStatus == MouseOperate.Down)
                    {
                        renderObject = MouseDownStstus;
                    }
                    SControlRender.DrawISControl(renderObject, e.Graphics, _foreRect);
                    // Icon and label are drawn only together with the bar, so with no bar only the
                    // track appears.
                    DrawIconAndText(e.Graphics);
                }
            }
        }
        /// <summary>
        /// 执行文本、图片绘制。
        /// </summary>
        /// <param name="g"></param>
        private void DrawIconAndText(Graphics g)
        {
            this.GetTextAndImageRect(out Rectangle imageRect, out Rectangle textRect);
            // An image is drawn when Image is set or the multi-status image has an entry for
            // SelectedIndex; that entry wins over Image when both exist.
            if (this.Image != null || (_multiStusImage != null && this.SelectedIndex < _multiStusImage.StatusCount))
            {
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                if (_multiStusImage != null && this.SelectedIndex < _multiStusImage.StatusCount)
                {
                    Image statusImage = _multiStusImage[this.SelectedIndex];
                    g.DrawImage(statusImage, imageRect, 0, 0, statusImage.Width, statusImage.Height, GraphicsUnit.Pixel);
                }
                else
                {
                    g.DrawImage(this.Image, imageRect, 0, 0, this.Image.Width, this.Image.Height, GraphicsUnit.Pixel);
                }
            }
            // Only the selected label is shown, not the full Text; it stays empty when there is no
            // valid selection.
            string text = string.Empty;
            if (_group != null && _index >= 0 && _index < _group.Length)
            {
                text = _group[_index];
            }
            // Disabled text uses the system gray-text color instead of ForeColor; both branches
            // share the same alignment flags.
            if (!this.Enabled)
            {
                TextRenderer.DrawText(g, text, this.Font, textRect, SystemColors.GrayText, GetTextFormatFlags(this.TextAlign, this.RightToLeft == System.Windows.Forms.RightToLeft.Yes));
            }
            else
            {
                TextRenderer.DrawText(g, text, this.Font, textRect, this.ForeColor, GetTextFormatFlags(this.TextAlign, this.RightToLeft == System.Windows.Forms.RightToLeft.Yes));
            }
        }
        /// <summary>
        /// Places the image and label inside the bar according to TextImageRelation, with the image
        /// a square of ImageWidth. Without any image the label gets the whole bar less 2 pixels on
        /// the right. Any relation not listed leaves both rectangles empty.
        /// </summary>
        private void GetTextAndImageRect(out Rectangle imageRect, out Rectangle textRect)
        {
            imageRect = Rectangle.Empty;
            textRect = Rectangle.Empty;
            if (this.Image == null && _multiStusImage == null)
            {
                textRect = new Rectangle(_foreRect.X, _foreRect.Y, _foreRect.Width - 2, _foreRect.Height);
                return;
            }
            switch (this.TextImageRelation)
            {
                case TextImageRelation.Overlay:
                    {
                        // Example: a bar at X 50, height 30, ImageWidth 16 and zero margins puts
                        // the image at (50, 7), centred vertically, while the text spans the bar
                        // with 2 pixels of inset on each side.
                        imageRect = new Rectangle(_foreRect.X + this.ImageMargin.Left, _foreRect.Y + (_foreRect.Height - this.ImageWidth) / 2 + this.ImageMargin.Top,
                            this.ImageWidth, this.ImageWidth);

                        textRect = new Rectangle(_foreRect.X + 2, _foreRect.Y, _foreRect.Width - 4, _foreRect.Height);
                    }
                    break;
                case TextImageRelation.ImageAboveText:
                    {
                        imageRect = new Rectangle(_foreRect.X + (_foreRect.Width - this.ImageWidth) / 2 + this.ImageMargin.Left, _foreRect.Y + this.ImageMargin.Top,
                            this.ImageWidth, this.ImageWidth);

                        textRect = new Rectangle(_foreRect.X + 2, _foreRect.Y + imageRect.Bottom + this.ImageMargin.Bottom,
                            _foreRect.Width, _foreRect.Height - imageRect.Bottom - 2);
                    }
                    break;
                case TextImageRelation.TextAboveImage:
                    {
                        imageRect = new Rectangle(_foreRect.X + (_foreRect.Width - this.ImageWidth) / 2 + this.ImageMargin.Left, _foreRect.Y + (_foreRect.Height - this.ImageWidth) - this.ImageMargin.Bottom,
                            this.ImageWidth, this.ImageWidth);

                        textRect = new Rectangle(_foreRect.X + 2, _foreRect.Y,
                            _foreRect.Width - 4, imageRect.Y - _foreRect.Y - this.ImageMargin.Top - 2);

                    }
                    break;
                case TextImageRelation.ImageBeforeText:
                    {
                        imageRect = new Rectangle(_foreRect.X + this.ImageMargin.Left, _foreRect.Y + (_foreRect.Height - this.ImageWidth) / 2 + this.ImageMargin.Top,
                            this.ImageWidth, this.ImageWidth);

                        textRect = new Rectangle(imageRect.Right + this.ImageMargin.Right, _foreRect.Y,
                            _foreRect.Right - imageRect.Right - this.ImageMargin.Left, _foreRect.Height);
                    }
                    break;
                case TextImageRelation.TextBeforeImage:
                    {
                        imageRect = new Rectangle(_foreRect.X + (_foreRect.Width - this.ImageWidth) - this.ImageMargin.Right, _foreRect.Y + (_foreRect.Height - this.ImageWidth) / 2 + this.ImageMargin.Top,
                            this.ImageWidth, this.ImageWidth);

                        textRect = new Rectangle(_foreRect.X + 2, _foreRect.Y,
                            imageRect.X - _foreRect.X - this.ImageMargin.Left, _foreRect.Height);

                    }
                    break;
                default:
                    break;
            }
            // Example: a bar at X 0 with width 100 and an image at X 4 of width 16 (right edge 20)
            // moves the image to X 80, keeping it 4 pixels from the right edge.
            if (this.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
            {
                // For right-to-left layout the rectangles are mirrored within the bar.
                imageRect.X = _foreRect.X + _foreRect.Right - imageRect.Right;
                textRect.X = _foreRect.X + _foreRect.Right - textRect.Right;
            }
        }
        /// <summary>
        /// Builds TextRenderer flags: single-line with word breaking, right-to-left flags when
        /// requested, then alignment bits. Left and top add nothing, so TopLeft returns the base
        /// flags; MiddleRight, for instance, yields SingleLine | WordBreak | Right |
        /// VerticalCenter.
        /// </summary>
        internal static TextFormatFlags GetTextFormatFlags(ContentAlignment alignment, bool rightToleft)
        {
            TextFormatFlags format = TextFormatFlags.SingleLine | TextFormatFlags.WordBreak;
            //格式化根据内容排列方式。
            if (rightToleft)
            {
                // Right alignment is added before the switch, so in right-to-left mode even left
                // alignments end up right-aligned.
                format |= TextFormatFlags.Right | TextFormatFlags.RightToLeft;
            }
            switch (alignment)
            {
                case ContentAlignment.TopLeft:
                    {
                        return format;
                    }
                case ContentAlignment.TopCenter:
                    {
                        return format | TextFormatFlags.HorizontalCenter;
                    }
                case ContentAlignment.TopRight:
                    {
                        return format | TextFormatFlags.Right;
                    }
                case ContentAlignment.MiddleLeft:
                    {
                        return format | TextFormatFlags.VerticalCenter;
                    }
                case ContentAlignment.MiddleCenter:
                    {
                        return format | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
                    }
                case ContentAlignment.MiddleRight:
                    {
                        return format | TextFormatFlags.Right | TextFormatFlags.VerticalCenter;
                    }
                case ContentAlignment.BottomLeft:
                    {
                        return format | TextFormatFlags.Bottom;
                    }
                case ContentAlignment.BottomRight:
                    {
                        return format | TextFormatFlags.Bottom | TextFormatFlags.Right;
                    }
                case ContentAlignment.BottomCenter:
                    {
                        return format | TextFormatFlags.Bottom | TextFormatFlags.HorizontalCenter;
                    }
                default:
                    {
                        return format;
                    }
            }
        }
        #endregion
        /// <summary>
        /// 单击控件时切换到下一个选择项。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClick(EventArgs e)
        {
            // Example with three labels: index 2 becomes 3, and 3 % 3 = 0 wraps back to the first
            // label. The field is bumped before the setter, so the modulo always yields an
            // accepted index. Without labels a click changes nothing here.
            if (_group != null)
            {
                _index++;
                SelectedIndex = _index % _group.Length;
            }
            // Click is raised after the selection moves, so handlers see the new SelectedIndex.
            base.OnClick(e);
        }
        /// <summary>
        /// 改变控件大小时。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Height follows the control in all three branches; width is the BarWidth fraction,
            // else an equal share rounded up (Width 200 with three labels gives 67), else 0 so no
            // bar is painted.
            if (_barWidth > 0)
            {
                _foreRect.Width = (int)(this.Width * _barWidth);
                _foreRect.Height = this.Height;
            }
            else if (_group != null)
            {
                _foreRect.Size = new Size((int)Math.Ceiling(this.Width / (float)_group.Length), this.Height);
            }
            else
            {
                _foreRect.Width = 0;
                _foreRect.Height = this.Height;
            }
            if (_group != null)
                LayoutFore();
        }
        /// <summary>
        /// 当状态复制时调用。
        /// </summary>
        protected override void CopyStatus()
        {
            base.CopyStatus();
            // Refreshes the track object from this control after the base class copies its
            // statuses.
            _backISObject.CopyMember(this);
        }
        #endregion

        #region Public
        /// <summary>
        /// 布局可移动条。
        /// </summary>
        public void LayoutFore()
        {
            // Index 0 pins the bar to the top-left corner; higher indexes spread the spare width
            // evenly, so the last index ends flush with the right edge. Example: Width 200, bar 67
            // and three labels give steps of 66.5, placing index 1 at X 66 and index 2 at X 133.
            // Indexes above 0 need _group to be set, and the callers in this class check it first.
            // A negative index only repaints.
            if (_index == 0)
            {
                _foreRect.Location = new Point(0, 0);
            }
            else if (_index > 0)
            {
                double width = (this.Width - _foreRect.Width) / (double)(_group.Length - 1);
                _foreRect.X = (int)Math.Floor(_index * width);
            }
            this.Invalidate();
        }
        #endregion
    }
}
