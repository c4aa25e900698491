/*
 * Represents one cell of a list row beyond the first column, holding text, an image or icon, and
 * any controls placed in it. Setting FirstItem attaches the cell to its row item and moves the
 * cell's controls into that row's Controls. Assigning ClipRectangle then positions or hides those
 * controls, and Paint draws the image or icon and the text inside that rectangle. Setting Text,
 * Image, Icon or IconSize repaints only the cell's rectangle, and only after a row is attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Simple.Forms
{
    /// <summary>
    /// ILListItemに表示される子ITemを表します。
    /// </summary>
    [ToolboxItem(false)]
    public class ILSubItem
    {
        private Bitmap _image;
        private Icon _icon;
        private ILListItem _item;
        private ILList _list;
        /// <summary>
        /// Position in the owning collection, or -1 until the cell is added. Paint uses column
        /// Index + 1 for this cell.
        /// </summary>
        private int _index = -1;
        private Size _icoSize = Size.Empty;
        private string _text = string.Empty;
        private Rectangle _rect = Rectangle.Empty;
        /// <summary>
        /// These controls are also children of the row item while one is attached. Each is placed
        /// at the cell's top-left corner, offset by the control's own margin.
        /// </summary>
        private List<Control> _ctrls = new List<Control>(4);

        /// <summary>
        /// ILSubItemクラスの新しいインスタンスを初期化します。
        /// </summary>
        public ILSubItem()
        {
        }

        /// <summary>
        /// 表示テキストを指定して、ILSubItemクラスの新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="text"></param>
        public ILSubItem(string text)
            : this()
        {
            this.Text = text;
        }

        /// <summary>
        /// ILListItemにおけるこのアイテムのインデックスを取得します。
        /// </summary>
        [Browsable(false)]
        public int Index { get { return _index; } }

        /// <summary>
        /// 表示するテキストを取得または設定します。
        /// </summary>
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (_item != null)
                    _item.Invalidate(_rect);
            }
        }

        internal ILListItem FirstItem
        {
            get { return _item; }
            set
            {
                _item = value;
                OnParentChanged();
            }
        }

        /// <summary>
        /// このアイテムに関連付けられたコントロールを取得します。
        /// </summary>
        public System.Collections.Generic.IEnumerable<Control> Controls { get { return _ctrls; } }
        
        /// <summary>
        /// The collection calls this on Add, and again when an earlier cell is removed, so Index
        /// stays equal to the cell's list position.
        /// </summary>
        internal void SetIndex(int index)
        {
            _index = index;
        }

        /// <summary>
        /// 表示する画像を取得または設定します。
        /// </summary>
        public Bitmap Image
        {
            get { return _image; }
            set
            {
                _image = value;
                if (_item != null)
                    _item.Invalidate(_rect);
            }
        }

        /// <summary>
        /// 表示するアイコンを取得または設定します。
        /// </summary>
        public Icon Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                if (_item != null)
                    _item.Invalidate(_rect);
            }
        }

        /// <summary>
        /// 表示する画像またはアイコンのサイズを取得, 設定します。
        /// </summary>
        public Size IconSize
        {
            get { return _icoSize; }
            set
            {
                _icoSize = value;
                if (_item != null)
                    _item.Invalidate(_rect);
            }
        }

        internal Rectangle ClipRectangle
        {
            get { return _rect; }
            set
            {
                _rect = value;
                // Each new area moves or hides the hosted controls at once.
                Layout();
            }
        }

        /// <summary>
        /// Walks from the row item to the inner panel to the list, and returns null when the row is
        /// not hosted in that chain.
        /// </summary>
        private ILList GetList()
        {
            ILList list = null;
            if (_item != null)
            {
                var panel = _item.Parent as ListInnerPanel;
                if (panel != null)
                    list = panel.Parent as ILList;
            }
            return list;
        }

        /// <summary>
        /// An empty area hides the controls; the next real area shows them again.
        /// </summary>
        private bool _hidden;

        /// <summary>
        /// With an empty area, every control is hidden. With a real area, a control is moved and
        /// shown only if it is visible or the previous area was empty. So a control the caller hid
        /// stays hidden, while one hidden by an empty area comes back. _hidden is set after the
        /// loop, so it records the area from the call before.
        /// </summary>
        private void Layout()
        {
            lock (this)
            {
                foreach (var c in _ctrls)
                    if (_rect.IsEmpty)
                        c.Visible = false;
                    else if (c.Visible || _hidden)
                    {
                        c.Visible = true;
                        var pt = _rect.Location;
                        pt.Offset(c.Margin.Left, c.Margin.Top);
                        c.Location = pt;
                    }
                _hidden = _rect.IsEmpty;
            }
        }

        internal void Paint(Graphics g)
        {
            var list = GetList();
            var columns = list.Columns;
            // Cell 0 sits in column 1, because column 0 belongs to the row item. A cell with index
            // n therefore needs at least n + 2 columns; for example, index 2 needs 4.
            if (list.ListStyle != ListStyle.List || columns.Count < this._index + 2) return;

            // この子アイテムに対応するカラム
            var col = columns[this._index + 1];

            Rectangle icoRect, txtRect;
            this.CalculateRect(_icoSize.Width, _icoSize.Height, out icoRect, out txtRect);

            // An image takes priority over an icon when both are set.
            if (!icoRect.IsEmpty && _image != null)
                g.DrawImage(_image, icoRect);
            else if (!icoRect.IsEmpty && _icon != null)
                g.DrawIcon(_icon, icoRect);

            if (!txtRect.IsEmpty)
                TextRenderer.DrawText(g, Text, _item.Font, txtRect, _item.ForeColor
                    , col.ItemTextAlign | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        /// <summary>
        /// The icon box starts 3 pixels in from the left and is centred vertically. The text starts
        /// 3 pixels after the icon width and keeps 4 pixels free on the right and 2 on the top and
        /// bottom. For X=100, Width=80 and a 16-pixel icon, text X is 119 and text width is 100 +
        /// (80 - 119 - 4) = 57, which is 80 - 16 - 7. With no image or icon, the icon width counts
        /// as 0.
        /// </summary>
        private void CalculateRect(int icoW, int icoH, out Rectangle icoRect, out Rectangle txtRect)
        {
            if (_image != null || _icon != null)
                icoRect = new Rectangle(_rect.X + 3, _rect.Y + (_rect.Height - icoH) / 2, icoW, icoH);
            else
            {
                icoRect = Rectangle.Empty;
                icoW = 0;
            }
            if (!string.IsNullOrEmpty(Text))
            {
                int txtX = _rect.X + icoW + 3;
                int txtW = _rect.X + (_rect.Width - txtX - 4);
                txtRect = new Rectangle(txtX, _rect.Y + 2, txtW, _rect.Height - 4);
            }
            else
                txtRect = Rectangle.Empty;
        }

        private void OnParentChanged()
        {
            lock (this)
                if (_item != null)
                {
                    foreach (var c in _ctrls)
                    {
                        if (c.Parent != null)
                            c.Parent.Controls.Remove(c);
                        _item.Controls.Add(c);
                    }
                    _item.Invalidate();
                }
        }

        /// <summary>
        /// このアイテムに関連付けられたコントロールを追加します。
        /// </summary>
        /// <param name="c">このアイテムに関連付けするコントロール。</param>
        public void AddControl(Control c)
        {
            lock (this)
            {
                if (_item != null)
                    _item.Controls.Add(c);
                _ctrls.Add(c);
                // With no area yet, the control is placed later, when ClipRectangle is assigned
                // and the control is visible.
                if (!_rect.IsEmpty)
                {
                    var pt = _rect.Location;
                    pt.Offset(c.Margin.Left, c.Margin.Top);
                    c.Location = pt;
                }
            }
        }

        /// <summary>
        /// このアイテムに関連付けられたコントロールを削除します。
        /// </summary>
        /// <param name="c">削除するコントロール。</param>
        public void RemoveControl(Control c)
        {
            lock (this)
            {
                if (_item != null)
                    _item.Controls.Remove(c);
                _ctrls.Remove(c);
            }
        }
    }
}
