/*
 * Draws text with a line-height factor inside the padding, optionally centered, and can size
 * itself to the text. Every member that affects layout calls SetSizeByText and then invalidates,
 * so _textAreaSize and _drawClip are current before OnPaint uses them: Text, MaximumSize,
 * MinimumSize, AutoSize, the centering flags, LineHeight, padding and size changes. Measuring goes
 * through SControlRender.TestTextAreaSize and drawing through SControlRender.RenderText, both with
 * the same LineHeight.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Simple.Forms.Drawing;
using System.Drawing.Drawing2D;

namespace Simple.Forms
{
    /// <summary>
    /// 标签控件
    /// </summary>
    public class SLabel : SControl
    {
        private int factTextHeight;
        private string[] _lines;

        private int _fontHeight = 12;
        private Size _textAreaSize = Size.Empty;
        private Rectangle _drawClip = Rectangle.Empty;

        private bool _verMid = false, _horMid = false;

        private float _lineHeight = 1.2f;

        public override Color GlassStart
        {
            get
            {
                return base.GlassStart;
            }
            set
            {
                base.GlassStart = value;
            }
        }

        public override Color GradientEnd
        {
            get
            {
                return base.GradientEnd;
            }
            set
            {
                base.GradientEnd = value;
            }
        }

        public override Color BorderColor
        {
            get
            {
                return base.BorderColor;
            }
            set
            {
                base.BorderColor = value;
            }
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                _fontHeight = base.Font.Height - 2;
            }
        }
        public override string Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;

                // Size and draw rectangle are recomputed before the repaint is queued.
                SetSizeByText(value);

                Invalidate();
            }
        }

        public override Size MaximumSize
        {
            get
            {
                return base.MaximumSize;
            }
            set
            {
                base.MaximumSize = value;
                SetSizeByText(base.Text);
                Invalidate();
            }
        }

        public override Size MinimumSize
        {
            get
            {
                return base.MinimumSize;
            }
            set
            {
                base.MinimumSize = value;
                SetSizeByText(base.Text);
                Invalidate();
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
                SetSizeByText(base.Text);
                Invalidate();
            }
        }

        /// <summary>
        /// With AutoSize on, the text is measured within MaximumSize less padding, and the control
        /// takes that size plus padding. Otherwise it is measured within the current client size
        /// less padding. Setting Size here can raise OnSizeChanged, which runs this method again.
        /// </summary>
        private void SetSizeByText(string text)
        {
            if (AutoSize)
            {
                _textAreaSize = SControlRender.TestTextAreaSize(MaximumSize - Padding.Size,
                    Font, text, LineHeight, true);
                Size = _textAreaSize + Padding.Size;
            }
            else
                _textAreaSize = SControlRender.TestTextAreaSize(ClientSize - Padding.Size,
                    Font, text, LineHeight, true);

            // The draw rectangle is the client area inset by the padding: a 100x40 client with
            // padding 5 on each side gives (5, 5, 90, 30).
            _drawClip = ClientRectangle;
            if (Padding.Horizontal > 0 || Padding.Vertical > 0)
            {
                _drawClip.Location = new Point(Padding.Left, Padding.Top);
                _drawClip.Size = new Size(_drawClip.Width - Padding.Horizontal, _drawClip.Height - Padding.Vertical);
            }

            int x = 0, y = 0;
            // Centering applies only when the text is smaller than the rectangle: width 90 and
            // text width 50 give x = 20. Wider text stays at the left edge.
            if (HorizontalCenter && _textAreaSize.Width < _drawClip.Width)
            {
                x = (_drawClip.Width - _textAreaSize.Width) / 2;
            }

            if (VerticalCenter && _textAreaSize.Height < _drawClip.Height)
            {
                y = (_drawClip.Height - _textAreaSize.Height) / 2;
            }

            // Only the position shifts; the rectangle keeps its padded size.
            _drawClip.Offset(x, y);
        }

        /// <summary>
        /// 是否垂直居中
        /// </summary>
        [DefaultValue(false)]
        public bool VerticalCenter
        {
            get { return _verMid; }
            set
            {
                _verMid = value;
                SetSizeByText(base.Text);
                Invalidate();
            }
        }

        /// <summary>
        /// 是否水平居中
        /// </summary>
        [DefaultValue(false)]
        public bool HorizontalCenter
        {
            get { return _horMid; }
            set
            {
                _horMid = value;
                SetSizeByText(base.Text);
                Invalidate();
            }
        }

        [DefaultValue(1.2f)]
        public float LineHeight
        {
            get { return _lineHeight; }
            // Like the other layout properties, this re-measures the size and drawing rectangle.
            set
            {
                _lineHeight = value;
                SetSizeByText(base.Text);
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // No text is drawn for null or empty Text; base.OnPaint has already run.
            if (!string.IsNullOrEmpty(base.Text))
            {
                SControlRender.RenderText(e.Graphics, _drawClip, Font, ForeColor, Text, LineHeight, true);
            }
        }

        private int FontWidth(Font font, string str)
        {
            return TextRenderer.MeasureText(str, font).Width;
        }

        /// <summary>
        /// Estimates how many characters fit in width by treating every character as equally wide.
        /// A 10-character string measuring 200 pixels, with width 100, keeps 100*10/200 = 5
        /// characters.
        /// </summary>
        private string GetViewString(int width, string str)
        {
            int stringLength = FontWidth(Font, str);//获取字符串的长度
            int tLength = width * str.Length / stringLength;

            if (tLength < str.Length)
            {
                return str.Substring(0, tLength);
            }
            else
            {
                return str;
            }
        }

        protected override void OnPaddingChanged(EventArgs e)
        {
            base.OnPaddingChanged(e);
            SetSizeByText(base.Text);
            Invalidate();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            SetSizeByText(base.Text);
            Invalidate();
        }
    }
}
