/*
 * Represents one row of an ILList as its own control: it paints its highlight, check box, image,
 * text and sub-items, and turns mouse input into selection, check, drag and activate calls on the
 * owning list. The owner is found two parents up (item, inner panel, list), so every
 * list-dependent step does nothing while the item is detached. Selected and Checked keep the
 * item's own flags in step with the list's SelectedItems and CheckedItems, and the list links
 * items through SetIndex and SetNext. A press records the screen position; a move compares it with
 * the system drag size to start a drag, and the release either drops or finishes a deferred clear
 * of the other selections.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using Simple.Forms.Drawing;

namespace Simple.Forms
{
    /// <summary>
    /// 表示 <see cref="ILList"/> 中的一项（一行）。
    /// </summary>
    [ToolboxItem(false), DesignTimeVisible(false), DefaultProperty("Text")]
    public class ILListItem : Control
    {
        /// <summary>
        /// 复选框的边长。
        /// </summary>
        internal const int CheckSize = 13;

        /// <summary>
        /// One layout engine instance is shared by every item and returned from LayoutEngine, so
        /// sub-items are arranged by it instead of the default engine.
        /// </summary>
        static readonly ILSubItemLayoutEngine s_layoutEngine = new ILSubItemLayoutEngine();

        /// <summary>
        /// Stays -1 until the list assigns a position through SetIndex.
        /// </summary>
        private int _index = -1;
        /// <summary>
        /// Link to the following item, set by the list through SetNext; null on the last item.
        /// </summary>
        private ILListItem _next;
        private bool _selected;
        private bool _checked;
        /// <summary>
        /// True between MouseEnter and MouseLeave; it makes OnPaint draw a translucent highlight on
        /// an unselected item.
        /// </summary>
        private bool _hover;
        private Image _itemImage;
        private ILSubItemCollection _subItems;

        /// <summary>
        /// 按下鼠标的位置（屏幕坐标），用于判断是否开始拖动。
        /// </summary>
        private Point _downPos = Point.Empty;
        /// <summary>
        /// 在已选中项上单击时，放开鼠标且未拖动才清除其它选中项。
        /// </summary>
        private bool _clearOnUp;
        /// <summary>
        /// Set once the pointer has moved past the drag size during a left press; it tells
        /// OnMouseUp to drop rather than clear.
        /// </summary>
        private bool _dragging;

        /// <summary>
        /// 以指定文本初始化 <see cref="ILListItem"/> 类的新实例。
        /// </summary>
        /// <param name="text">项的文本。</param>
        public ILListItem(string text)
        {
            // The transparent-back-color style has to be on before BackColor is set to Transparent
            // below, because the WinForms setter rejects a transparent colour otherwise.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // 焦点留在列表面板上，键盘操作由面板处理。
            SetStyle(ControlStyles.Selectable, false);
            BackColor = Color.Transparent;
            // The sub-item collection is created with this item as its owner.
            _subItems = new ILSubItemCollection(this);
            Text = text;
        }

        #region 属性

        /// <summary>
        /// 获取项在 <see cref="ILList.Items"/> 中的索引；不在列表中时为 -1。
        /// </summary>
        [Browsable(false)]
        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// 获取列表中的下一项；最后一项为 null。
        /// </summary>
        [Browsable(false)]
        internal ILListItem Next
        {
            get { return _next; }
        }

        /// <summary>
        /// 获取或设置项是否选中。改变时同步到所属列表的 <see cref="ILList.SelectedItems"/>。
        /// </summary>
        [Browsable(false)]
        public bool Selected
        {
            get { return _selected; }
            set
            {
                // The early return means SelectedItems gets exactly one Add or Remove per real
                // change of the flag.
                if (_selected == value) return;
                _selected = value;
                Invalidate();
                ILList list = List;
                // A detached item only keeps its own flag; no list collection is touched.
                if (list == null) return;
                if (value) list.SelectedItems.Add(this);
                else list.SelectedItems.Remove(this);
            }
        }

        /// <summary>
        /// 获取或设置项是否勾选。改变时同步到所属列表的 <see cref="ILList.CheckedItems"/>。
        /// </summary>
        [DefaultValue(false)]
        public bool Checked
        {
            get { return _checked; }
            set
            {
                // As with Selected, the early return keeps CheckedItems to one Add or Remove per
                // real change.
                if (_checked == value) return;
                _checked = value;
                Invalidate();
                ILList list = List;
                if (list == null) return;
                if (value) list.CheckedItems.Add(this);
                else list.CheckedItems.Remove(this);
            }
        }

        /// <summary>
        /// 获取或设置项的图标。
        /// </summary>
        [DefaultValue(null)]
        public Image ItemImage
        {
            get { return _itemImage; }
            set { _itemImage = value; Invalidate(); }
        }

        /// <summary>
        /// 获取项的子项（第 2 列起各列的内容）。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ILSubItemCollection SubItems
        {
            get { return _subItems; }
        }

        /// <summary>
        /// 获取子项布局引擎。
        /// </summary>
        public override LayoutEngine LayoutEngine
        {
            get { return s_layoutEngine; }
        }

        /// <summary>
        /// 所属的列表：项位于 ListInnerPanel 中，面板位于 ILList 中。
        /// </summary>
        private ILList List
        {
            // Null when the item or its panel has no parent, or when the grandparent is not an
            // ILList.
            get { return Parent == null ? null : Parent.Parent as ILList; }
        }

        #endregion

        internal void SetIndex(int index)
        {
            _index = index;
        }

        internal void SetNext(ILListItem next)
        {
            _next = next;
        }

        /// <summary>
        /// 复选框所在区域；列表不显示复选框时为空。
        /// </summary>
        private Rectangle CheckRect
        {
            get
            {
                ILList list = List;
                if (list == null || !list.ShowCheckBox) return Rectangle.Empty;
                // A vertically centred 13-pixel square 3 pixels from the left; for example a
                // Height of 21 gives a top of (21 - 13) / 2 = 4.
                return new Rectangle(3, (Height - CheckSize) / 2, CheckSize, CheckSize);
            }
        }

        #region 鼠标

        /// <summary>
        /// 单击选中本项并清除其它项；Ctrl 单击切换本项；Shift 单击选中从上次单击项到本项的范围。
        /// 单击复选框切换勾选。
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            ILList list = List;
            if (list == null) return;
            // Items are not selectable, so focus goes to the list panel, which keeps keyboard
            // handling there and decides the focused highlight colour in OnPaint.
            list.ListPanel.Focus();
            list.SetFocusedItem(this);
            // A non-left press on an already selected item leaves the selection as it is; on an
            // unselected item it falls through so the press still selects it.
            if (e.Button != MouseButtons.Left && _selected) return;
            // A left press inside the check box only toggles Checked; it never changes selection
            // or starts a drag.
            if (e.Button == MouseButtons.Left && CheckRect.Contains(e.Location))
            {
                Checked = !_checked;
                return;
            }
            // Stored in screen coordinates, matching the Control.MousePosition values OnMouseMove
            // compares against.
            _downPos = Control.MousePosition;
            Keys keys = Control.ModifierKeys;
            ILListSelectionCollection sc = list.SelectedItems;
            // Modifiers must match exactly, so Ctrl+Shift matches neither branch and is handled
            // like a plain click.
            if (list.MultiSelect && keys == Keys.Control)
            {
                Selected = !_selected;
            }
            else if (list.MultiSelect && keys == Keys.Shift && _selected && sc._lastFocus != null)
            {
                // Reached only with Shift alone, this item already selected and an anchor in
                // _lastFocus; an unselected item under Shift reaches the last branch and is simply
                // selected.
                sc.ShiftClick(this);
            }
            else if (_selected)
            {
                // 保留多选以便拖动，放开时再清除其它项。
                _clearOnUp = sc.Count > 1;
                // The pressed item becomes the anchor for later Shift-clicks.
                sc._lastFocus = this;
            }
            else
            {
                // Going through the Selected setter also updates the list's SelectedItems.
                Selected = true;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Only a left drag that began with a press on a selected item is tracked; _downPos is
            // empty after a release and after a check-box press.
            if (e.Button != MouseButtons.Left || !_selected || _downPos.IsEmpty) return;
            ILList list = List;
            if (list == null || !list.AllowItemDrag) return;
            Point pos = Control.MousePosition;
            if (!_dragging)
            {
                Size ds = SystemInformation.DragSize;
                // Movement under the system drag size on both axes is ignored; with a 4x4 drag
                // size, moving 3 px right and 2 px down does not start a drag.
                if (Math.Abs(pos.X - _downPos.X) < ds.Width && Math.Abs(pos.Y - _downPos.Y) < ds.Height) return;
                _dragging = true;
                // Dragging cancels the deferred clear, so the whole multi-selection is dragged and
                // stays selected.
                _clearOnUp = false;
                list.OnItemDrag(pos);
            }
            // Runs on every move while dragging, including the one that started it.
            ILDragView.ShowView(pos);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            ILList list = List;
            if (_dragging)
            {
                // The flag is reset before the drop call; without a list the drop is skipped but
                // the state still resets.
                _dragging = false;
                if (list != null) list.OnItemDrop(Control.MousePosition);
            }
            else if (_clearOnUp && list != null)
            {
                // Finishes a click on one of several selected items that did not turn into a drag,
                // passing this item to ClearWithout.
                list.SelectedItems.ClearWithout(this);
            }
            // Both fields are reset on every release so the next press starts from a clean state.
            _clearOnUp = false;
            _downPos = Point.Empty;
        }

        /// <summary>
        /// 双击激活本项（复选框上的双击除外）。
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ILList list = List;
            // Only a left double-click outside the check box activates; inside it, the presses
            // have already toggled Checked.
            if (list != null && e.Button == MouseButtons.Left && !CheckRect.Contains(e.Location))
                list.OnItemActive(this);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            _hover = true;
            Invalidate();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _hover = false;
            Invalidate();
        }

        #endregion

        #region 绘制

        /// <summary>
        /// 绘制选中或悬停的底色、复选框、图标、文本与各子项。
        /// 选中项在列表失去焦点时用浅色绘制。
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ILList list = List;
            if (list == null) return;
            Graphics g = e.Graphics;
            Rectangle rect = ClientRectangle;
            // Skips sizes so small that the inset rectangles below would have no area.
            if (rect.Width < 2 || rect.Height < 2) return;

            if (_selected || _hover)
            {
                Color c = list.StyleColor;
                // Hover alone uses the style colour at alpha 96; a selected item uses the full
                // colour, lightened when the panel does not have focus.
                if (!_selected) c = Color.FromArgb(96, c);
                else if (!Parent.Focused) c = ControlPaint.Light(c);
                // One pixel smaller so the right and bottom edges of the outline fall inside the
                // client area.
                Rectangle r = new Rectangle(0, 0, rect.Width - 1, rect.Height - 1);
                // Vertical gradient from a very light tint of c, keeping c's alpha, down to c
                // itself, rounded on all corners.
                SControlRender.DrawGradient(g, r, Color.FromArgb(c.A, ControlPaint.LightLight(c)), c, 90, 4, RoundStyle.All);
                // Only selected items get the dark outline; hover is fill only.
                if (_selected) PaintHelper.DrawBorder(g, ControlPaint.Dark(c), r, 1, 4);
            }

            Rectangle check = CheckRect;
            if (!check.IsEmpty)
                ControlPaint.DrawCheckBox(g, check, (_checked ? ButtonState.Checked : ButtonState.Normal) | ButtonState.Flat);

            if (list.ListStyle == ListStyle.List)
            {
                // Content starts 3 px in, or 3 px past the check box; with the box shown that is 3
                // + 13 + 3 = 19.
                int x = check.IsEmpty ? 3 : check.Right + 3;
                // With visible columns the text stops at the first column's width minus the
                // panel's left margin, leaving the other columns to the sub-items; otherwise it
                // may use the full row.
                int w = list.ShowColumns && list.Columns.Count > 0 ? list.Columns[0].Width - Parent.Margin.Left : rect.Width;
                if (_itemImage != null)
                {
                    // The icon area is a square of the row height minus 4, for example 20 in a
                    // 24-pixel row, zoomed to fit by GetZoom; the text then moves right by that
                    // size plus 3.
                    int n = rect.Height - 4;
                    g.DrawImage(_itemImage, new Rectangle(x, 2, n, n).GetZoom(_itemImage.Size));
                    x += n + 3;
                }
                // The first column's ItemTextAlign is cast straight to TextFormatFlags, so its
                // values are used as those flags.
                TextFormatFlags align = list.Columns.Count > 0 ? (TextFormatFlags)list.Columns[0].ItemTextAlign : TextFormatFlags.Left;
                Rectangle txt = new Rectangle(x, 2, w - x - 4, rect.Height - 4);
                // A narrow first column or a large icon can make the width zero or negative; no
                // text is drawn then.
                if (txt.Width > 0)
                    TextRenderer.DrawText(g, Text, Font, txt, ForeColor, align | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                // Each sub-item paints itself on the same Graphics.
                foreach (ILSubItem si in _subItems)
                    si.Paint(g);
            }
            else
            {
                // 平铺样式：图标在上，文本在下居中。
                int th = Font.Height + 2;
                if (_itemImage != null)
                {
                    // The image fills the area above the text strip with 3-pixel insets; small
                    // tiles can leave no area, so size is checked first.
                    Rectangle img = new Rectangle(3, 3, rect.Width - 6, rect.Height - th - 6);
                    if (img.Width > 0 && img.Height > 0)
                        g.DrawImage(_itemImage, img.GetZoom(_itemImage.Size));
                }
                // The text strip is one font height plus 2 tall and sits 2 px above the bottom
                // edge.
                TextRenderer.DrawText(g, Text, Font, new Rectangle(2, rect.Height - th - 2, rect.Width - 4, th), ForeColor,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // Text is owner-drawn, so any change has to repaint.
            Invalidate();
        }

        #endregion

        public override string ToString()
        {
            return Text;
        }
    }
}
