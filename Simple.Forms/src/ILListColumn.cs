/*
 * A header cell control for one ILList column. It paints a vertical gradient with rounded bottom
 * corners, then an optional image or icon followed by the header text. It also carries settings
 * used when the list draws its items (ItemTextAlign, ItemFont) and a flag saying whether it is the
 * column that fills the spare width. Its Index is assigned by the owning collection through
 * SetIndex. It reaches its panel through Parent and the ILList through Parent.Parent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using Simple.Forms.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;

namespace Simple.Forms
{
    /// <summary>
    /// 表示 <see cref="ILList"/> 的列
    /// </summary>
    [Serializable, DesignTimeVisible(false), ToolboxItem(false), DefaultProperty("Text")]
    public class ILListColumn : Control
    {
        Bitmap _image;
        Icon _icon;
        TextAlign _textAlign;
        TextAlign _itemTextAlign;
        Boolean _autoColumn;
        Color _styleColor = Color.LightGray;
        Color _styleUpColor = Color.WhiteSmoke;
        Int32 _index = -1;
        Size _icoSize = Size.Empty;
        Font _itemFont = new Font("宋体", 9F);
        public ILListColumn() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
        }

        public ILListColumn(String text)
            : this() {
            Text = text;
        }

        private new Boolean Visible {
            get { return base.Visible; }
            set { base.Visible = false; }
        }

        public Boolean AutoColumn {
            get { return _autoColumn; }
            // Setting true asks the parent ILColumnPanel to make this the stretching column,
            // unless it already is. Setting false only clears the flag, which is how the panel
            // switches off the previous auto column.
            set {
                if(_autoColumn != value) {
                    if(value) {
                        ILColumnPanel panel = Parent as ILColumnPanel;
                        if(panel != null) {
                            if(panel.AutoCloumn == null || !panel.AutoCloumn.Equals(this)) {
                                panel.ChangeAutoCloumn(this);
                            }
                        }
                    }
                    _autoColumn = value;
                }
            }
        }

        /// <summary>
        /// The value is -1 until a collection calls SetIndex. Collections sort and search on it.
        /// </summary>
        public Int32 Index {
            get { return _index; }
        }

        public Bitmap Image {
            get { return _image; }
            set {
                _image = value;
            }
        }

        public Icon Icon {
            get { return _icon; }
            set {
                _icon = value;
            }
        }

        public Size IconSize {
            get { return _icoSize; }
            set {
                _icoSize = value;
                Invalidate();
            }
        }
        public TextAlign HeaderTextAlign {
            get { return _textAlign; }
            set {
                _textAlign = value;
                Invalidate();
            }
        }

        public TextAlign ItemTextAlign {
            get { return _itemTextAlign; }
            set {
                _itemTextAlign = value;
                // Item text is drawn by the list's ListPanel, not by this header, so that panel
                // and its children are repainted. When no list can be reached through
                // Parent.Parent, only the value is stored.
                if(Parent != null && Parent.Parent != null) {
                    ILList list = Parent.Parent as ILList;
                    if(list != null && list.ListPanel != null) {
                        list.ListPanel.Invalidate(true);
                    }
                }
            }
        }

        public Font ItemFont {
            get { return _itemFont; }
            set { _itemFont = value; }
        }

        public Color StyleTopColor {
            get { return _styleUpColor; }
            set { _styleUpColor = value; }
        }

        public Color StyleColor {
            get { return _styleColor; }
            set { _styleColor = value; }
        }

        internal void SetIndex(Int32 index) { _index = index; }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            Rectangle rect = this.ClientRectangle;
            rect.Inflate(-4, 0);
            Graphics g = e.Graphics;
            Rectangle icoRect, textRect;
            // An image is drawn in preference to an icon when both are set.
            CalculateRect(_icoSize.Width, _icoSize.Height, out icoRect, out textRect);
            if(!icoRect.Size.IsEmpty && _image != null) {
                g.DrawImage(_image, icoRect);
            } else if(!icoRect.Size.IsEmpty && _icon != null) {
                g.DrawIcon(_icon, icoRect);
            }
            if(!textRect.Size.IsEmpty) {
                // The HeaderTextAlign value is cast directly to TextFormatFlags and combined with
                // vertical centring and an ellipsis for text that does not fit.
                TextRenderer.DrawText(g, Text, this.Font, textRect, ForeColor, (TextFormatFlags)_textAlign | TextFormatFlags.VerticalCenter |TextFormatFlags.EndEllipsis);
            }
        }

        protected override void OnPaintBackground(PaintEventArgs pevent) {
            base.OnPaintBackground(pevent);
            Graphics g = pevent.Graphics;
            // A brush angle of 90 runs the gradient from StyleTopColor at the top to StyleColor at
            // the bottom. The path is rounded with radius 5 on the bottom, filled, and then
            // outlined in gray.
            using(GraphicsPath path = PaintHelper.CreateRoundPath(this.ClientRectangle, 5, RoundStyle.Bottom, true)) {
                using(LinearGradientBrush brsh = new LinearGradientBrush(this.ClientRectangle, _styleUpColor, _styleColor, 90)) {
                    g.FillPath(brsh, path);
                }
                PaintHelper.DrawBorder(g, Color.Gray, path, 1);
            }
        }
        private void CalculateRect(Int32 icoW, Int32 icoH, out Rectangle icoRect, out Rectangle txtRect) {
            // For example, a Height of 24 and a 16×16 icon give y = 4 and an icon rectangle at (3,
            // 4).
            Int32 x = 3, y = (Height - icoH) / 2;
            if(_image != null || _icon != null) {
                icoRect = new Rectangle(x, y, icoW, icoH);
            } else {
                icoRect = Rectangle.Empty;
                icoW = 0;
            }
            ILList list = this.Parent == null ? null : this.Parent.Parent as ILList;
            // Column 0 moves right by 16 to clear the list's header check box, which sits at x = 3
            // and is 13 wide.
            if(this._index == 0 && list != null && list.ShowHeaderCheckBox) {
                icoRect.Offset(16, 0);
            }
            if(!String.IsNullOrEmpty(Text)) {
                // Text starts 2 pixels after the icon. Continuing the example for column 0 with
                // the box shown, the icon ends at 19 + 16 = 35, so text starts at 37 and is 61
                // wide and 20 tall in a 100-wide column. With no image or icon, the empty
                // rectangle gives x = 2, or 18 after the offset.
                x = icoRect.X + icoRect.Width + 2;
                Int32 w = Width - x - 2;
                txtRect = new Rectangle(x, 2, w, Height - 4);
            } else {
                txtRect = Rectangle.Empty;
            }
        }

        public override string ToString() {
            return Text;
        }
    }
}
