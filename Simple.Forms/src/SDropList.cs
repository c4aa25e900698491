/*
 * Provides a drop-down selector: a painted control that, when clicked, shows a borderless topmost
 * popup form holding an ILList, and draws the chosen item's icon and text on its face. The Items
 * collection keeps a list of values in step with the ILList's items, so index i means the same
 * entry in both, and each ILList item carries its value in Tag. Setting SelectedIndex or
 * SelectedValue selects an ILList item. The list's SelectedChanged handler then updates _selected,
 * _selectIndex and Text, hides the popup, repaints and raises SelectedIndexChanged. The popup
 * places itself below or above the control each time it becomes visible, and hides when it loses
 * activation.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Collections;
using Simple.Forms.Drawing;

namespace Simple.Forms
{
    /// <summary>
    /// 下拉菜单控件
    /// </summary>
    [ToolboxItem(true)]
    [DefaultEvent("SelectedIndexChanged")]
    public class SDropList : SControl
    {

        #region variable declare

        /// <summary>
        /// Popup window that hosts _list. It is shown on click and hidden after a selection change,
        /// an item click or deactivation.
        /// </summary>
        private SDropListFrom _frm = new SDropListFrom();

        /// <summary>
        /// 下拉菜单列表
        /// </summary>
        private ILList _list = new ILList()
            {
                AutoSize = true,
                Location = Point.Empty,
                ListStyle = ListStyle.List,
                GradientAngle = 90,
                ItemMargin = new Padding(2, 1, 2, 0),
            };

        /// <summary>
        /// Chosen item, or null. Its Tag is SelectedValue, and its Text and ItemImage are what
        /// OnPaint draws.
        /// </summary>
        private ILListItem _selected = null;

        /// <summary>
        /// Values kept at the same indexes as _list.Items.
        /// </summary>
        private SDropListObjectCollection _items;

        /// <summary>
        /// -1 means no selection; otherwise this matches _selected.Index and is recomputed after
        /// inserts and removals.
        /// </summary>
        private int _selectIndex = -1;

        /// <summary>
        /// 鼠标事件状态
        /// </summary>
        private MouseOperate _mouseStus = MouseOperate.Leave;

        private Color _arrowColor = Color.Black;

        /// <summary>
        /// 下拉列表最大高度，关闭下拉时还原到列表上
        /// </summary>
        private int _maxDropHeight;

        #endregion

        #region property

        /// <summary>
        /// Reads the chosen item's Tag. Setting looks the value up in Items by Equals, so a value
        /// not in the collection gives -1 and clears the selection.
        /// </summary>
        [Browsable(false)]
        public object SelectedValue
        {
            get
            {
                if (_selected != null)
                    return _selected.Tag;
                else
                    return null;
            }
            set
            {
                SelectedIndex = _items.IndexOf(value);
            }
        }

        [Browsable(false)]
        public int SelectedIndex
        {
            get
            {
                return _selectIndex;
            }
            set
            {
                // Setting the current index again returns here, so no list selection change and no
                // SelectedIndexChanged event follow.
                if (_selectIndex.Equals(value))
                    return;

                // The field is written first; the SelectedChanged handler then writes it again
                // from the selected item's Index.
                _selectIndex = value;
                if (value > -1)
                {
                    // Selecting the ILList item drives the rest: _list_SelectedChanged sets
                    // _selected and Text, hides the popup and raises SelectedIndexChanged.
                    _list.Items[value].Selected = true;
                }
                else
                {
                    // For -1 or any other negative value the list's selection is cleared; the
                    // SelectedChanged handler then clears the selection and text and raises the
                    // event.
                    _list.SelectedItems.Clear();
                }
            }
        }

        /// <summary>
        /// Serialized as Content, so the designer writes the collection's entries into the
        /// collection this control creates and owns.
        /// </summary>
        [Category("数据")]
        [Localizable(true)]
        [MergableProperty(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SDropListObjectCollection Items
        {
            get { return _items; }
        }

        #region List propertys

        /// <summary>
        /// 列表中每项的高度
        /// </summary>
        public int ItemHeight
        {
            get
            {
                return _list.ItemSize.Height;
            }
            set
            {
                // Item width follows the control's width at the moment of setting, less 3: a
                // 120-pixel-wide control gives 117-pixel items. Resizing the control later does
                // not change it here.
                _list.ItemSize = new Size(Width - 3, value);
            }
        }

        /// <summary>
        /// 列表面板渐变结束颜色
        /// </summary>
        public Color ListPanelBackColor
        {
            get
            {
                return _list.GradientEnd;
            }
            set
            {
                // The list gradient runs from a lightened copy of the color to the color itself.
                _list.GradientEnd = value;
                _list.GradientStart = ControlPaint.Light(value);
            }
        }

        /// <summary>
        /// 样式颜色
        /// </summary>
        public Color StyleColor
        {
            get { return base.GradientEnd; }
            set
            {
                // Same derivation as ListPanelBackColor, applied to the control's own face
                // gradient.
                GradientEnd = value;
                GradientStart = ControlPaint.Light(value);
            }
        }

        /// <summary>
        /// 下拉列表中每一项的样式以及面板颜色设置
        /// </summary>
        public Color ItemStyleColor
        {
            get
            {
                return _list.StyleColor;
            }
            set
            {
                // One color drives the list's border, item style and panel background.
                _list.BorderColor = _list.StyleColor = value;
                _list.PanelBackColor = value;
            }
        }

        #endregion

        /// <summary>
        /// Reports true whatever the real input focus is.
        /// </summary>
        public override bool Focused
        {
            get { return true; }
        }

        /// <summary>
        /// 下拉列表最大高度
        /// </summary>
        public int MaxDropHeight
        {
            get { return _list.MaximumSize.Height; }
            // The height is also kept in _maxDropHeight, so closing the popup can restore it after
            // a temporary cap. The current maximum width is kept.
            set { _list.MaximumSize = new Size(_list.MaximumSize.Width, _maxDropHeight = value); }
        }

        private MouseOperate MouseStatus
        {
            get { return _mouseStus; }
            // Each change repaints, because OnPaint picks the face colors from this state.
            set
            {
                _mouseStus = value;
                Invalidate();
            }
        }

        #endregion

        #region override mouse events

        /// <summary>
        /// Enter and Up set Hover, Down sets Down, and Leave resets the state; each change repaints
        /// through MouseStatus.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            this.MouseStatus = MouseOperate.Hover;
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.MouseStatus = MouseOperate.Leave;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            this.MouseStatus = MouseOperate.Down;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            this.MouseStatus = MouseOperate.Hover;
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Showing the popup fires its VisibleChanged handler, which positions it against this
            // control.
            _frm.Show();
        }

        public Color ArrowColor
        {
            get
            {
                return _arrowColor;
            }
            set
            {
                _arrowColor = value;
            }
        }

        #endregion

        public SDropList()
        {
            // The list goes into the popup first. Because the form auto-sizes with GrowAndShrink,
            // the popup takes the list's size.
            _frm.Controls.Add(_list);

            _frm.VisibleChanged += this._frm_VisibleChanged;
            
            // The collection needs this control to reach _list and _frm.
            _items = new SDropListObjectCollection(this);
            _list.SelectedChanged += this._list_SelectedChanged;
            // A single auto-sized column holds each item's text.
            _list.Columns.Add("DropListColumn").AutoColumn = true;
            _list.BorderColor = _list.StyleColor = base.GradientEnd;
            // The drop height is capped at half the primary screen's height by default.
            MaxDropHeight = Screen.PrimaryScreen.Bounds.Bottom / 2;
        }

        /// <summary>
        /// Runs on both show and hide. On show, it places the popup under the control in screen
        /// coordinates. If the list would pass the primary screen's bottom, it flips above, and if
        /// that still does not fit, it caps the list height to the room above and pins it to y 0.
        /// Example: screen bottom 1080, control spanning y 200–224, list 1000 high: 224+1000 &gt;
        /// 1080, so y = 200-1000 = -800 &lt; 0, the height cap becomes 200 and y becomes 0.
        /// </summary>
        void _frm_VisibleChanged(object sender, EventArgs e)
        {
            if (_frm.Visible)
            {
                var screenRect = RectangleToScreen(ClientRectangle);
                int x = screenRect.X, y = screenRect.Bottom;
                if (y + _list.Height > Screen.PrimaryScreen.Bounds.Bottom)
                {
                    y = screenRect.Y - _list.Height;
                    if (y < 0)
                    {
                        _list.MaximumSize = new Size(Width, screenRect.Y);
                        y = 0;
                    }
                }
                _frm.Location = new Point(x, y);
                // Makes the list at least as wide and as tall as the control.
                _list.MinimumSize = new Size(Width, Height);
            }
            else
            {
                // Restoring the maximum size on close undoes any cap set while opening, so the next
                // open measures the list up to MaxDropHeight again.
                _list.MaximumSize = new Size(0, _maxDropHeight);
            }
        }

        /// <summary>
        /// Takes the first of the newly selected items; an empty selection clears the choice and
        /// the face text. SelectedIndexChanged is raised in both cases, after the popup is hidden
        /// and a repaint is queued.
        /// </summary>
        void _list_SelectedChanged(object sender, ILSelectChangedEventArgs e)
        {
            if (e.NewSelectedItems.Length > 0)
            {
                _selected = e.NewSelectedItems[0];
                _selectIndex = _selected.Index;
                base.Text = _selected.Text;
            }
            else
            {
                _selected = null;
                _selectIndex = -1;
                base.Text = string.Empty;
            }
            
            _frm.Hide();
            Invalidate();
            OnSelectIndexChanged();
        }

        #region Paint
        
        /// <summary>
        /// 绘制控件
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle rect = ClientRectangle;

            using (new AntiAliasGraphics(g))
            {
                SControlRender.DrawBackgroundImage(this, g, ClientRectangle);
                
                // The face follows the mouse state: Light colors on hover, the paler LightLight
                // colors while pressed, and the control's own gradient and glass settings
                // otherwise.
                if (_mouseStus == MouseOperate.Hover)
                {
                    SControlRender.DrawGradient(g, rect, ControlPaint.Light (GradientStart), 
                        ControlPaint.Light(GradientEnd), GradientAngle, Radius, RoundStyle);
                    SControlRender.DrawGlass(g, rect, 0.5f, GlassFlow, GlassStart, GlassEnd, Radius, RoundStyle, true);
                }
                else if (_mouseStus == MouseOperate.Down)
                {
                    SControlRender.DrawGradient(g, rect, ControlPaint.LightLight(GradientStart ), 
                        ControlPaint.LightLight(GradientEnd), GradientAngle, Radius, RoundStyle);
                    SControlRender.DrawGlass(g, rect, 0.5f, GlassFlow, GlassStart, GlassEnd, Radius, RoundStyle, true);
                }
                else
                {
                    SControlRender.DrawGradient(this, g, rect);
                    SControlRender.DrawGlass(this, g, rect);
                }

                // Icon and text are drawn only while an item is chosen, so no selection shows just
                // the face and arrow.
                if (_selected != null)
                {
                    Rectangle iconRect = Rectangle.Empty, txtRect = Rectangle.Empty;
                    // The icon is a square whose side is the smaller of width and height minus
                    // Radius: 120x24 with Radius 4 gives 20.
                    int n = Math.Min(Width, Height) - Radius;
                    CalcRect(n, n, out iconRect, out txtRect);

                    Size sizeIcon = iconRect.Size;
                    // An item without an image yields an empty icon rectangle, which skips
                    // DrawImage.
                    if (!sizeIcon.IsEmpty)
                    {
                        g.DrawImage(_selected.ItemImage, iconRect.GetZoom(_selected.ItemImage.Size));
                    }
                    if (! txtRect.Size.IsEmpty)
                    {
                        TextRenderer.DrawText(g, base.Text, base.Font, txtRect, ForeColor, TextFormatFlags.VerticalCenter);
                    }
                }

                // Drawing order layers arrow over text, then the pressed-state inner light, then
                // the border last.
                DrawArrow(g, rect);

                if (_mouseStus == MouseOperate.Down)
                    SControlRender.DrawInnerLight(g, rect, InnerLight, LightWidth, Radius, RoundStyle);

                SControlRender.DrawBorder(this, g, ClientRectangle);
            }
        }

        /// <summary>
        /// Fills a downward triangle 10 wide and 8 tall near the right edge, then draws a vertical
        /// separator 5 pixels left of it. Example: Right 120, Height 24, Radius 4 gives start x =
        /// 120-10-8 = 102 and y = 8. The points are (102,8), (112,8), (107,16), back to (102,8),
        /// and the separator runs at x 97 from y 5 to 19.
        /// </summary>
        private void DrawArrow(Graphics g, System.Drawing.Rectangle clientRect)
        {
            Point startLoc = new Point(clientRect.Right - 10 - Math.Max(Radius, 8), (clientRect.Height - 8) / 2);

            Point[] ptNew = new Point[4];
            // The first point is repeated as the last to close the outline.
            ptNew[0] = ptNew[3] = startLoc;

            startLoc.Offset(10, 0);
            ptNew[1] = startLoc;

            startLoc.Offset(-5, 8);
            ptNew[2] = startLoc;

            if (this.Enabled)
            {
                using (SolidBrush sb = new SolidBrush(_arrowColor))
                {
                    g.FillPolygon(sb, ptNew);
                }
            }
            else
            {
                // A disabled control uses the system dark brush instead of ArrowColor.
                g.FillPolygon(SystemBrushes.ControlDark, ptNew);
            }

            ptNew[0].Offset(-5, 0);
            g.DrawLine(SystemPens.GrayText, new Point(ptNew[0].X, Math.Max(Radius, 5)),
                new Point(ptNew[0].X, clientRect.Bottom - Math.Max(Radius, 5)));
        }

        /// <summary>
        /// Requires a chosen item, since _selected is read without a null check. With no image, the
        /// icon box is empty and, after the 3-pixel shift, sits at x 3 with width 0, so text starts
        /// at 6. With an image and side 20 on a 120x24 control with Radius 4, the icon is (6, 2,
        /// 20, 20). The text then starts at x = 6+20+3 = 29, is 120-29-5-10-4 = 72 wide, and takes
        /// the measured text height centered vertically.
        /// </summary>
        private void CalcRect(int icoW, int icoH, out Rectangle icoRect, out Rectangle txtRect)
        {
            if (_selected.ItemImage == null)
            {
                icoRect = Rectangle.Empty;
            }
            else
            {
                icoRect = new Rectangle(3, (Height - icoH) / 2, icoW, icoH);
            }

            icoRect.Offset(3, 0);
            Size txtSize = TextRenderer.MeasureText(base.Text, base.Font);

            int x = icoRect.X + icoRect.Width + 3;
            // The 5 + 10 + Radius reserve keeps the text clear of the arrow area on the right.
            int w = Width - x - 5 - 10 - Radius;
            txtRect = new Rectangle(x, (Height - txtSize.Height) / 2, w, txtSize.Height);
        }

        #endregion
        /// <summary>
        /// Raised after every selection change the list reports, including a change to no
        /// selection.
        /// </summary>
        public event EventHandler SelectedIndexChanged;

        /// 引发 <see cref="SDropList.SelectedIndexChanged"/> 事件。
        protected virtual void OnSelectIndexChanged()
        {
            if (SelectedIndexChanged != null)
            {
                SelectedIndexChanged(this, EventArgs.Empty);
            }
        }

        #region class SDropListFrom

        /// <summary>
        /// Borderless, topmost popup without a taskbar entry that sizes to its content. Fuchsia is
        /// both background and transparency key, so uncovered background shows through.
        /// </summary>
        private class SDropListFrom : Form
        {
            public override bool Focused
            {
                get { return true; }
            }

            public SDropListFrom()
            {
                this.AutoSize = true;
                AutoSizeMode = AutoSizeMode.GrowAndShrink;

                TransparencyKey = this.BackColor = Color.Fuchsia;
                ShowInTaskbar = false;
                FormBorderStyle = FormBorderStyle.None;

                TopMost = true;
            }

            protected override void OnVisibleChanged(EventArgs e)
            {
                base.OnVisibleChanged(e);
                // Activating on show makes OnDeactivate fire once another window is activated,
                // which closes the popup.
                if (this.Visible)
                    Activate();
            }

            protected override void OnDeactivate(EventArgs e)
            {
                base.OnDeactivate(e);
                this.Hide();
            }
        }

        #endregion

        /// <summary>
        /// Keeps the values in _items and the matching ILList items at the same indexes, changing
        /// both under a lock on this collection. The indexer, Count and enumeration read the value
        /// list only.
        /// </summary>
        [ListBindable(false)]
        public class SDropListObjectCollection : IList, IEnumerable<object>
        {
            private SDropList _list;
            private List<Object> _items = new List<object>(20);

            public SDropListObjectCollection(SDropList list)
            {
                _list = list;
            }

            /// <summary>
            /// Returns the count before adding, which is where the value lands: adding to three
            /// items returns 3. The new ILList item gets the text, the optional icon and the value
            /// in Tag.
            /// </summary>
            public int Add(string text, object value, Image icon = null)
            {
                int index = -1;
                lock (this)
                {
                    index = _items.Count;
                    _items.Add(value);
                    var item = _list._list.Items.Add(text);
                    item.ItemImage = icon;
                    item.Tag = value;
                    // A click on the item already chosen changes no selection, so the popup is
                    // closed here.
                    item.Click += (s, e) => _list._frm.Hide();
                }
                return index;
            }

            public void Clear()
            {
                lock (this)
                {
                    // Both lists are cleared together, so the indexes stay aligned.
                    _list._list.Items.Clear();
                    _items.Clear();
                }
            }

            public bool Contains(object value)
            {
                return (IndexOf(value) >= 0);
            }

            /// <summary>
            /// Matches with the values' Equals and returns the first match, or -1.
            /// </summary>
            public int IndexOf(object item)
            {
                int index = -1;
                lock (this)
                {
                    index = _items.IndexOf(item);
                }
                return index;
            }

            /// <summary>
            /// Example: with item 2 chosen, inserting at 0 moves it to index 3, so _selectIndex
            /// becomes 3.
            /// </summary>
            public void Insert(int index, string text, object value, Image icon = null)
            {
                lock (this)
                {
                    _items.Insert(index, value);
                    var item = _list._list.Items.Insert(index, text);
                    item.ItemImage = icon;
                    item.Tag = value;
                    // A click on the item already chosen changes no selection, so the popup is
                    // closed here.
                    item.Click += (s, e) => _list._frm.Hide();
                    // The chosen item keeps its selection; its index follows its new position.
                    _list._selectIndex = _list._selected == null ? -1 : _list._selected.Index;
                }
            }

            public bool IsFixedSize
            {
                get { return false; }
            }

            public bool IsReadOnly
            {
                get { return false; }
            }

            /// <summary>
            /// Removes only the first value equal to item. An unknown value leaves both lists
            /// unchanged.
            /// </summary>
            public void Remove(object item)
            {
                lock (this)
                {
                    int index = _items.IndexOf(item);
                    if (index < 0) return;
                    _items.RemoveAt(index);
                    _list._list.Items.RemoveAt(index);
                    // The chosen item keeps its selection; its index follows its new position.
                    _list._selectIndex = _list._selected == null ? -1 : _list._selected.Index;
                }
            }

            /// <summary>
            /// An out-of-range index throws from List.RemoveAt before the ILList is touched.
            /// </summary>
            public void RemoveAt(int index)
            {
                lock (this)
                {
                    _items.RemoveAt(index);
                    _list._list.Items.RemoveAt(index);
                    // The chosen item keeps its selection; its index follows its new position.
                    _list._selectIndex = _list._selected == null ? -1 : _list._selected.Index;
                }
            }

            /// <summary>
            /// Read-only here; the IList indexer setter throws NotSupportedException.
            /// </summary>
            public object this[int index]
            {
                get
                {
                    return _items[index];
                }
            }

            public void CopyTo(Array array, int index)
            {
            }

            public int Count
            {
                get
                {
                    return _items.Count;
                }
            }

            public bool IsSynchronized
            {
                get { return false; }
            }

            public object SyncRoot
            {
                get { return _list; }
            }

            #region IList<object> 成员

            /// <summary>
            /// The value's ToString becomes the display text, with no icon; a null value throws
            /// NullReferenceException.
            /// </summary>
            int IList.Add(object value)
            {
                return Add(value.ToString(), value, null);
            }

            void IList.Clear()
            {
                Clear();
            }

            bool IList.Contains(object value)
            {
                return Contains(value);
            }

            int IList.IndexOf(object value)
            {
                return IndexOf(value);
            }

            void IList.Insert(int index, object value)
            {
                Insert(index, value.ToString(), value, null);
            }

            bool IList.IsFixedSize
            {
                get { return IsFixedSize; }
            }

            bool IList.IsReadOnly
            {
                get { return IsReadOnly; }
            }

            void IList.Remove(object value)
            {
                Remove(value);
            }

            void IList.RemoveAt(int index)
            {
                RemoveAt(index);
            }

            object IList.this[int index]
            {
                get
                {
                    return this[index];
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            #endregion

            #region ICollection 成员

            void ICollection.CopyTo(Array array, int index)
            {
                CopyTo(array, index);
            }

            int ICollection.Count
            {
                get { return Count; }
            }

            bool ICollection.IsSynchronized
            {
                get { return IsSynchronized; }
            }

            object ICollection.SyncRoot
            {
                get { return SyncRoot; }
            }

            #endregion

            #region IEnumerable 成员

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion

            #region IEnumerable<object> 成员

            /// <summary>
            /// Enumerates the stored values, not the ILList items.
            /// </summary>
            public IEnumerator<object> GetEnumerator()
            {
                return _items.GetEnumerator();
            }

            #endregion
        }
    }
}
