/*
 * Builds a list control out of three child controls: a column header strip, an inner panel that
 * holds the items, and a vertical scrollbar. Property setters, panel size changes and layout
 * events all funnel into LayoutChildren, which places the header, sets the panel width, and
 * decides whether the scrollbar is needed. Scrolling never moves the items themselves; ApplyScroll
 * shifts the whole panel upward by the scroll position. Selection, check, activation and drag
 * notifications reach the public events through the internal On* methods, and KeyBoradDown turns
 * arrow, Home, End and Space keys into focus and selection changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Simple.Forms
{
    /// <summary>
    /// 列表视图：上方为列头面板（<see cref="ILColumnPanel"/>），下方为放置各项的面板（<see cref="ListInnerPanel"/>），
    /// 内容超出时右侧显示 <see cref="ILScrollbar"/>。
    /// </summary>
    [ToolboxItem(true)]
    [DefaultEvent("SelectedChanged")]
    public class ILList : ILRect
    {
        /// <summary>
        /// 滚动条宽度。
        /// </summary>
        const int ScrollWidth = 12;

        private ILColumnPanel _colPanel;
        private ListInnerPanel _panel;
        /// <summary>
        /// Created at field initialization and kept hidden until LayoutChildren finds the panel
        /// taller than the visible area.
        /// </summary>
        private ILScrollbar _scrollBar = new ILScrollbar();
        private ILListColumnCollection _columns;
        private ILListItemCollection _items;
        private ILListSelectionCollection _selections;
        private ILListCheckedCollection _checkeds;

        private ListStyle _listStyle = ListStyle.List;
        private Size _itemSize = new Size(68, 24);
        /// <summary>
        /// The negative right and bottom margins make Horizontal and Vertical both 1 (3 + -2);
        /// KeyBoradDown relies on that sum when it computes how many items fit in a row.
        /// </summary>
        private Padding _itemMargin = new Padding(3, 3, -2, -2);
        private bool _showColumns;
        private bool _showHeaderCheckBox;
        private bool _showCheckBoxes;
        private int _columnHeight = 24;
        private bool _multiSelect;
        private bool _allowDragSelect;
        private bool _allowItemDrag;
        private bool _clickClear;
        private Color _styleColor = Color.LightGreen;
        /// <summary>
        /// May still point at an item that has been removed from the panel; FocusedItem filters
        /// such an item out by checking its Parent.
        /// </summary>
        private ILListItem _focused;

        /// <summary>
        /// One instance is reused for every ItemActive call, so it only ever describes the latest
        /// activated item.
        /// </summary>
        private ILListItemEventArgs _itemArgs = new ILListItemEventArgs();
        /// <summary>
        /// Shared by OnItemDrag and OnItemDrop, so a drop reports the items captured when the drag
        /// started.
        /// </summary>
        private ILListItemDragEventArgs _dragArgs = new ILListItemDragEventArgs();

        /// <summary>
        /// 布局正在进行；期间面板尺寸再变化时置 _layoutAgain，由外层布局再走一遍。
        /// </summary>
        private bool _layingOut;
        /// <summary>
        /// Set by a LayoutChildren call that arrives while a pass is already running; the running
        /// loop reads it to decide on another pass.
        /// </summary>
        private bool _layoutAgain;

        /// <summary>
        /// 初始化 <see cref="ILList"/> 类的新实例。
        /// </summary>
        public ILList()
        {
            SuspendLayout();
            // 各集合在构造时即取面板的父控件，因此面板先加入列表。
            _colPanel = new ILColumnPanel(this) { Visible = false };
            _panel = new ListInnerPanel(this)
            {
                BackColor = Color.Transparent,
                GradientStart = Color.Transparent,
                GradientEnd = Color.Transparent,
                BorderColor = Color.Transparent,
                Radius = 0,
                TabStop = true,
            };
            // The scrollbar's colour is copied here and again in StyleColor, so the list and the
            // scrollbar always match.
            _scrollBar.Visible = false;
            _scrollBar.StyleColor = _styleColor;
            Controls.Add(_colPanel);
            Controls.Add(_panel);
            Controls.Add(_scrollBar);
            _columns = new ILListColumnCollection(_colPanel);
            _items = new ILListItemCollection(_panel);
            _selections = new ILListSelectionCollection(this);
            _checkeds = new ILListCheckedCollection(this);

            // The items collection sets the panel height, so any change in content height comes
            // back here to re-evaluate the scrollbar.
            _panel.SizeChanged += (s, e) => LayoutChildren();
            // A wheel notch up gives a positive Delta and so a smaller position. For example,
            // position 200 with Delta 120 scrolls to 80. ScrollTo ignores this when no scrollbar
            // is shown.
            _panel.MouseWheel += (s, e) => ScrollTo(_scrollBar.ScrollPostion - e.Delta);
            // 方向键默认用于切换焦点控件，这里交给面板的 KeyDown。
            _panel.PreviewKeyDown += (s, e) =>
            {
                switch (e.KeyCode)
                {
                    case Keys.Up: case Keys.Down: case Keys.Left: case Keys.Right: case Keys.Enter:
                        e.IsInputKey = true;
                        break;
                }
            };
            // Selected items are repainted when the panel receives focus, so their drawing is
            // refreshed.
            _panel.GotFocus += (s, e) => InvalidateSelected();
            // Dragging the scrollbar only changes its position; ApplyScroll then moves the panel
            // to match.
            _scrollBar.ScrollEvent += (s, e) => ApplyScroll();
            _colPanel.Layout += (s, e) =>
            {
                // 列宽变化后各项的子项重新布局。
                foreach (ILListItem item in _items)
                {
                    item.PerformLayout();
                    item.Invalidate();
                }
            };
            // Layout stays suppressed while the children were added, so the first real arrangement
            // is done explicitly on the next line.
            ResumeLayout(false);
            LayoutChildren();
        }

        #region 集合

        /// <summary>
        /// 获取列表中的所有项。
        /// </summary>
        [Browsable(false)]
        public ILListItemCollection Items
        {
            get { return _items; }
        }

        /// <summary>
        /// 获取或设置选中项；设置时以给定的项替换全部选中项，只引发一次 <see cref="SelectedChanged"/>。
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ILListSelectionCollection SelectedItems
        {
            get { return _selections; }
            set
            {
                // Assigning the list's own collection, or null, is ignored instead of rebuilding
                // the selection from itself.
                if (value == null || ReferenceEquals(value, _selections)) return;
                // The incoming items are copied to an array before the selection is replaced, so
                // SetSelectedItems works on a fixed snapshot.
                _selections.SetSelectedItems(((IEnumerable<ILListItem>)value).ToArray());
            }
        }

        /// <summary>
        /// 获取勾选的项。
        /// </summary>
        [Browsable(false)]
        public ILListCheckedCollection CheckedItems
        {
            get { return _checkeds; }
        }

        /// <summary>
        /// 获取列表样式下的列。
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ILListColumnCollection Columns
        {
            get { return _columns; }
        }

        internal ListInnerPanel ListPanel
        {
            get { return _panel; }
        }

        internal ILColumnPanel ColumnPanel
        {
            get { return _colPanel; }
        }

        /// <summary>
        /// 获取最后单击或用键盘移到的项；没有时为 null。
        /// </summary>
        [Browsable(false)]
        public ILListItem FocusedItem
        {
            // Returns null once the last focused item has left the panel, so callers never receive
            // a removed item.
            get { return _focused != null && _focused.Parent == _panel ? _focused : null; }
        }

        #endregion

        #region 外观与行为属性

        /// <summary>
        /// 获取或设置显示样式：列表样式每项占一行，其它样式按 <see cref="ItemSize"/> 平铺。
        /// </summary>
        [Category("外观")]
        [DefaultValue(ListStyle.List)]
        public ListStyle ListStyle
        {
            get { return _listStyle; }
            set
            {
                // Skips the resize when the style is unchanged. ItemSize below has no such check
                // and always resizes every item.
                if (_listStyle == value) return;
                _listStyle = value;
                ResizeItems();
            }
        }

        /// <summary>
        /// 获取或设置每项的尺寸；列表样式下只用其高度。
        /// </summary>
        [Category("外观")]
        public Size ItemSize
        {
            get { return _itemSize; }
            set
            {
                _itemSize = value;
                ResizeItems();
            }
        }

        /// <summary>
        /// 获取或设置各项之间的间距。
        /// </summary>
        [Category("外观")]
        public Padding ItemMargin
        {
            get { return _itemMargin; }
            set
            {
                _itemMargin = value;
                // The panel's layout engine uses this margin, so the panel is re-laid out rather
                // than the whole list.
                _panel.PerformLayout();
            }
        }

        /// <summary>
        /// 获取或设置列表样式下是否显示列头。
        /// </summary>
        [Category("外观")]
        [DefaultValue(false)]
        public bool ShowColumns
        {
            get { return _showColumns; }
            set
            {
                _showColumns = value;
                LayoutChildren();
                // The true argument repaints the panel's child items as well, since column
                // visibility changes how they are drawn.
                _panel.Invalidate(true);
            }
        }

        /// <summary>
        /// 获取或设置列头的高度。
        /// </summary>
        [Category("外观")]
        [DefaultValue(24)]
        public int ColumnHeight
        {
            get { return _columnHeight; }
            set
            {
                _columnHeight = value;
                LayoutChildren();
            }
        }

        /// <summary>
        /// 获取或设置是否在列头显示全选复选框。
        /// </summary>
        [Category("外观")]
        [DefaultValue(false)]
        public bool ShowHeaderCheckBox
        {
            get { return _showHeaderCheckBox; }
            set
            {
                _showHeaderCheckBox = value;
                _colPanel.ShowHeaderCheckBox(value);
            }
        }

        /// <summary>
        /// 获取或设置每项前是否显示复选框。
        /// </summary>
        [Category("外观")]
        [DefaultValue(false)]
        public bool ShowCheckBox
        {
            get { return _showCheckBoxes; }
            set
            {
                _showCheckBoxes = value;
                _panel.Invalidate(true);
            }
        }

        /// <summary>
        /// 获取或设置是否可用 Ctrl、Shift 和拖动框选中多项。
        /// </summary>
        [Category("行为")]
        [DefaultValue(false)]
        public bool MultiSelect
        {
            get { return _multiSelect; }
            set { _multiSelect = value; }
        }

        /// <summary>
        /// 获取或设置是否可在空白处拖出矩形框选中多项（需 <see cref="MultiSelect"/>）。
        /// </summary>
        [Category("行为")]
        [DefaultValue(false)]
        public bool AllowDragSelect
        {
            get { return _allowDragSelect; }
            set { _allowDragSelect = value; }
        }

        /// <summary>
        /// 获取或设置是否可拖动选中项；拖动时显示其图像并引发 <see cref="ItemDrag"/> 与 <see cref="ItemDrop"/>。
        /// </summary>
        [Category("行为")]
        [DefaultValue(false)]
        public bool AllowItemDrag
        {
            get { return _allowItemDrag; }
            set { _allowItemDrag = value; }
        }

        /// <summary>
        /// 获取或设置单击空白处时是否清除选中项。
        /// </summary>
        [Category("行为")]
        [DefaultValue(false)]
        public bool ClickClear
        {
            get { return _clickClear; }
            set { _clickClear = value; }
        }

        /// <summary>
        /// 获取或设置选中项与滚动条的颜色。
        /// </summary>
        [Category("外观")]
        public Color StyleColor
        {
            get { return _styleColor; }
            set
            {
                _styleColor = value;
                _scrollBar.StyleColor = value;
                _panel.Invalidate(true);
            }
        }

        /// <summary>
        /// 设置放置各项的面板的背景色（默认透明，显示列表本身的渐变）。
        /// </summary>
        [Category("外观")]
        public Color PanelBackColor
        {
            get { return _panel.BackColor; }
            set { _panel.BackColor = value; }
        }

        protected override Size DefaultSize
        {
            get { return new Size(200, 150); }
        }

        #endregion

        #region 事件

        /// <summary>
        /// 选中项改变后发生，参数带改变前后的选中项。
        /// </summary>
        public event EventHandler<ILSelectChangedEventArgs> SelectedChanged;

        /// <summary>
        /// 勾选项改变后发生，参数带改变前后的勾选项。
        /// </summary>
        public event EventHandler<ILCheckChangedEventArgs> CheckedChanged;

        /// <summary>
        /// 项被激活（双击或按 Enter）时发生。
        /// </summary>
        public event EventHandler<ILListItemEventArgs> ItemActive;

        /// <summary>
        /// 开始拖动选中项时发生。
        /// </summary>
        public event EventHandler<ILListItemDragEventArgs> ItemDrag;

        /// <summary>
        /// 放开拖动的项时发生，<see cref="ILListItemDragEventArgs.MousePosition"/> 为放开处的屏幕坐标。
        /// </summary>
        public event EventHandler<ILListItemDragEventArgs> ItemDrop;

        internal void OnSelectedChanged(ILSelectChangedEventArgs e)
        {
            if (SelectedChanged != null) SelectedChanged(this, e);
        }

        /// <summary>
        /// 同步列头全选复选框：全部勾选时选中，否则未选中（再单击即全选）。
        /// </summary>
        internal void OnCheckedChanged(ILCheckChangedEventArgs e)
        {
            int n = _checkeds.Count;
            // The n > 0 test keeps an empty list unchecked. For example, 5 items with 5 checked
            // gives Checked, 4 of 5 gives Unchecked, and 0 of 0 gives Unchecked.
            _colPanel.CheckStateChanged(n > 0 && n >= _items.Count ? CheckState.Checked : CheckState.Unchecked);
            if (CheckedChanged != null) CheckedChanged(this, e);
        }

        internal void OnItemActive(ILListItem item)
        {
            if (item == null) return;
            _itemArgs.SetItem(item);
            if (ItemActive != null) ItemActive(this, _itemArgs);
        }

        internal void OnItemDrag(Point mousePos)
        {
            // The selection is snapshotted once; the same array goes to the drag arguments and the
            // drag view, so later selection changes do not alter the dragged set.
            ILListItem[] items = ((IEnumerable<ILListItem>)_selections).ToArray();
            _dragArgs.SetDragItem(items);
            _dragArgs.SetMousePos(mousePos);
            ILDragView.SetViewItems(items);
            if (ItemDrag != null) ItemDrag(this, _dragArgs);
        }

        internal void OnItemDrop(Point mousePos)
        {
            // The drag image is hidden before handlers run, and only the mouse position is
            // updated; the item array is still the one set in OnItemDrag.
            ILDragView.HideView();
            _dragArgs.SetMousePos(mousePos);
            if (ItemDrop != null) ItemDrop(this, _dragArgs);
        }

        #endregion

        #region 键盘

        /// <summary>
        /// 方向键、Home、End 移到相邻、首、末项并选中（Shift 扩展范围，Ctrl 追加）；
        /// 显示复选框时空格切换焦点项的勾选。
        /// </summary>
        internal void KeyBoradDown(KeyEventArgs e)
        {
            int count = _items.Count;
            // An empty list ignores keys and leaves them unhandled.
            if (count < 1) return;
            ILListItem cur = FocusedItem;
            // With no focused item the index starts at -1. Each key below then lands on item 0:
            // Right gives Math.Min(0, …), and Left and Up clamp to 0.
            int index = cur == null ? -1 : cur.Index;
            // 平铺样式下一行的项数，与布局引擎的算法相同。
            int perRow = 1;
            if (_listStyle != ListStyle.List)
                perRow = Math.Max(1, (int)Math.Floor(_panel.Width / (_itemSize.Width + (double)_itemMargin.Horizontal)));
            switch (e.KeyCode)
            {
                case Keys.Down:
                    if (cur == null) index = 0;
                    else if (perRow == 1) index = cur.Next == null ? index : cur.Next.Index;
                    else index = Math.Min(index + perRow, count - 1);
                    break;
                case Keys.Up:
                    // With one item per row (list style), Up moves back by just one item.
                    index = cur == null ? 0 : Math.Max(index - perRow, 0);
                    break;
                case Keys.Right:
                    // Left and Right return unhandled when there is a single column, so the key
                    // can still be processed elsewhere.
                    if (perRow == 1) return;
                    index = Math.Min(index + 1, count - 1);
                    break;
                case Keys.Left:
                    if (perRow == 1) return;
                    index = Math.Max(index - 1, 0);
                    break;
                case Keys.Home:
                    index = 0;
                    break;
                case Keys.End:
                    index = count - 1;
                    break;
                case Keys.Space:
                    // Space only toggles the check; it never changes the selection, and it is
                    // marked handled only when a toggle actually happened.
                    if (_showCheckBoxes && cur != null)
                    {
                        cur.Checked = !cur.Checked;
                        e.Handled = true;
                    }
                    return;
                default:
                    return;
            }
            ILListItem item = _items[index];
            // An unselected target is simply selected. If it is already selected, Shift with
            // MultiSelect extends a range from the last anchor, and a plain key with several items
            // selected narrows the selection to this item.
            if (!item.Selected) item.Selected = true;
            else if (_multiSelect && e.Modifiers == Keys.Shift && _selections._lastFocus != null) _selections.ShiftClick(item);
            else if (e.Modifiers == Keys.None && _selections.Count > 1) _selections.ClearWithout(item);
            SetFocusedItem(item);
            // Bringing the item into view comes after the focus update, so repeated keys continue
            // from the new item.
            EnsureVisible(item);
            e.Handled = true;
        }

        internal void SetFocusedItem(ILListItem item)
        {
            _focused = item;
        }

        #endregion

        #region 布局与滚动

        /// <summary>
        /// 滚动使指定项完全可见。
        /// </summary>
        /// <param name="item">要显示的项。</param>
        public void EnsureVisible(ILListItem item)
        {
            // A hidden scrollbar means all content fits, so there is nothing to scroll.
            if (item == null || !_scrollBar.Visible) return;
            int view = _scrollBar.Height;
            float pos = _scrollBar.ScrollPostion;
            // The Top margin is kept visible above the item. For example, position 100 and Top 80
            // with margin 3 scrolls to 77; when Bottom 400 lies past a 300-pixel view, the
            // position becomes 400 - 300 = 100.
            if (item.Top < pos) ScrollTo(item.Top - _itemMargin.Top);
            else if (item.Bottom > pos + view) ScrollTo(item.Bottom - view);
        }

        private void ScrollTo(float pos)
        {
            if (!_scrollBar.Visible) return;
            _scrollBar.ScrollPostion = pos;
            ApplyScroll();
        }

        /// <summary>
        /// 面板上移滚动条所示的距离。
        /// </summary>
        private void ApplyScroll()
        {
            int top = ColumnsShown ? _columnHeight + 1 : 0;
            // For example, with the column header shown at height 24 and scroll position 40, the
            // panel's Top is 25 - 40 = -15, so its first 15 pixels are clipped. The extra pixel
            // below the header matches the one added in LayoutChildren and ContentHeight.
            _panel.Top = top - (_scrollBar.Visible ? (int)_scrollBar.ScrollPostion : 0);
        }

        private bool ColumnsShown
        {
            // Column headers exist only in list style, whatever ShowColumns says.
            get { return _showColumns && _listStyle == ListStyle.List; }
        }

        /// <summary>
        /// 各项的尺寸随样式与 <see cref="ItemSize"/> 改变，与项集合添加时的设置相同。
        /// </summary>
        private void ResizeItems()
        {
            _panel.SuspendLayout();
            foreach (ILListItem item in _items)
            {
                if (_listStyle == ListStyle.List)
                {
                    // In list style, items span the panel less 4 pixels and are right-anchored, so
                    // they stretch with the panel. Tiled items keep ItemSize's width.
                    item.Width = _panel.Width - 4;
                    item.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                }
                else
                {
                    item.Width = _itemSize.Width;
                    item.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                }
                item.Height = _itemSize.Height;
            }
            // ResumeLayout(true) makes the panel re-arrange the resized items immediately, before
            // LayoutChildren measures the panel.
            _panel.ResumeLayout(true);
            LayoutChildren();
        }

        /// <summary>
        /// 内容高度：最后一个已布局项的底边加 2，显示列头时再加列头高度与 1。
        /// </summary>
        private int ContentHeight
        {
            get
            {
                int h = 0;
                foreach (ILListItem item in _items)
                    if (item.Visible && item.Bottom + 2 > h) h = item.Bottom + 2;
                if (ColumnsShown) h += _columnHeight + 1;
                return h;
            }
        }

        /// <summary>
        /// AutoSize 时高度随内容，宽度取 MinimumSize 的宽度（为 0 时保持当前宽度），并受最小、最大尺寸限制。
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            // The proposed size is ignored. Maximum limits are applied before minimum limits, so
            // the minimum wins if the two conflict.
            Size s = new Size(MinimumSize.Width > 0 ? MinimumSize.Width : Width, ContentHeight);
            if (MaximumSize.Width > 0) s.Width = Math.Min(s.Width, MaximumSize.Width);
            if (MaximumSize.Height > 0) s.Height = Math.Min(s.Height, MaximumSize.Height);
            s.Width = Math.Max(s.Width, MinimumSize.Width);
            s.Height = Math.Max(s.Height, MinimumSize.Height);
            return s;
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            LayoutChildren();
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Becoming visible triggers a fresh arrangement, since sizes may have changed while
            // the list was hidden.
            if (Visible) LayoutChildren();
        }

        /// <summary>
        /// 列头在上，面板在其下，面板高于可视区时右侧显示滚动条。
        /// 面板高度由项集合设置，它的改变会回到这里。
        /// </summary>
        private void LayoutChildren()
        {
            // The collections are assigned only late in the constructor, so calls that arrive
            // before then do nothing.
            if (_items == null) return;
            if (_layingOut)
            {
                // Setting Size or the panel width inside a pass can re-enter here through OnLayout
                // or the panel's SizeChanged; the nested call only requests another pass.
                _layoutAgain = true;
                return;
            }
            _layingOut = true;
            try
            {
                // At most four passes run. A pass can change the layout it depends on: showing the
                // scrollbar narrows the panel by 12 pixels, which can change the item heights and
                // the panel height.
                for (int pass = 0; pass < 4; pass++)
                {
                    _layoutAgain = false;
                    if (AutoSize)
                    {
                        Size pref = GetPreferredSize(Size.Empty);
                        // Size is assigned only when it differs, to avoid raising a needless
                        // resize and layout.
                        if (pref != Size) Size = pref;
                    }
                    int top = ColumnsShown ? _columnHeight + 1 : 0;
                    int view = Math.Max(Height - top, 0);
                    // A zero-height list never shows a scrollbar. For example, Height 300 with no
                    // header and a panel 500 pixels tall gives view 300, so the scrollbar is
                    // shown.
                    bool bar = view > 0 && _panel.Height > view;
                    int w = Math.Max(Width - (bar ? ScrollWidth : 0), 0);
                    _colPanel.Bounds = new Rectangle(0, 0, w, _columnHeight);
                    _colPanel.Visible = ColumnsShown;
                    _panel.Left = 0;
                    _panel.Width = w;
                    // The scrollbar is placed even when it will be hidden; its height equals the
                    // visible area, which EnsureVisible uses as the view size.
                    _scrollBar.Bounds = new Rectangle(w, top, ScrollWidth, view);
                    if (bar)
                    {
                        ILScrollInfo info = new ILScrollInfo(view, _panel.Height);
                        // The scroll info is assigned only when it differs from the current value.
                        if (!info.Equals(_scrollBar.ScrollInfo)) _scrollBar.ScrollInfo = info;
                        // The position is clamped to the largest valid value; in the 300-in-500
                        // example it cannot exceed 200. Without this, shrinking content would
                        // leave blank space at the bottom.
                        if (_scrollBar.ScrollPostion > _panel.Height - view) _scrollBar.ScrollPostion = _panel.Height - view;
                    }
                    _scrollBar.Visible = bar;
                    ApplyScroll();
                    // This call can change the panel height and so set _layoutAgain through
                    // SizeChanged, which the next line checks.
                    _items.SetHeight();
                    if (!_layoutAgain) break;
                }
            }
            finally
            {
                // The flag is cleared even if a pass throws, otherwise every later layout would
                // only set _layoutAgain and never run.
                _layingOut = false;
            }
        }

        private void InvalidateSelected()
        {
            // Only selected items are invalidated; the rest of the panel is left untouched.
            foreach (ILListItem item in _selections)
                item.Invalidate();
        }

        #endregion
    }
}
