/*
 * A panel inside an ILList that lays out item controls through ILListLayoutEngine and passes
 * keyboard, focus and click events on to the parent list. After each layout it gives the engine's
 * LastControl to the parent's Items.SetHeight, and it lays out again when it becomes visible while
 * ReLayout is set. It keeps the parent's ColumnPanel as wide as itself. When MultiSelect and
 * AllowDragSelect are both on, a left-button drag draws a dashed frame in screen coordinates and
 * clips the cursor to the list; on release, the visible items whose screen rectangles meet the
 * frame become the selection.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.Layout;
using System;

namespace Simple.Forms
{
    internal class ListInnerPanel : ILRect
    {
        /// <summary>
        /// Owning list, which supplies the items, the selection, the layout settings and the column
        /// panel used throughout.
        /// </summary>
        private ILList _parent;
        /// <summary>
        /// Cleared after every layout pass; while it is true, becoming visible forces a layout.
        /// </summary>
        private bool _reLayout = false;
        internal ListInnerPanel(ILList parent)
        {
            _parent = parent;
        }
        /// <summary>
        /// One engine instance, returned by LayoutEngine so WinForms lays out through it, and read
        /// afterwards for LastControl.
        /// </summary>
        private ILListLayoutEngine _layoutEngine = new ILListLayoutEngine();
        public override LayoutEngine LayoutEngine
        {
            get
            {
                return _layoutEngine;
            }
        }
        protected override void OnLayout(LayoutEventArgs levent)
        {
            // The base call runs the engine first, so LastControl already reflects this pass when
            // it is passed to SetHeight below.
            base.OnLayout(levent);
            lock (this)
            {
                _reLayout = false;
            }
            _parent.Items.SetHeight(_layoutEngine.LastControl);
        }
        [DefaultValue(false)]
        internal bool ReLayout
        {
            get
            {
                return _reLayout;
            }
            set
            {
                _reLayout = value;
            }
        }
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Monitor locks are reentrant, so the lock that OnLayout takes during PerformLayout on
            // the same thread does not block here.
            lock (this)
            {
                if (this.Visible && this.ReLayout)
                {
                    this.PerformLayout(null, null);
                    foreach (Control c in this.Controls)
                    {
                        c.PerformLayout();
                    }
                }
            }
        }
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Takes focus so later key presses reach OnKeyDown.
            this.Focus();
            if (this._parent.ClickClear)
                this._parent.SelectedItems.Clear();
        }
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            // Every selected item is invalidated so it redraws now that the panel has lost focus.
            ILListSelectionCollection sc = this._parent.SelectedItems;
            foreach (ILListItem item in sc)
            {
                item.Invalidate();
            }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // The parent handles navigation first, so Enter activates whatever item is focused
            // after that handling.
            _parent.KeyBoradDown(e);
            if (e.KeyCode == Keys.Enter)
            {
                this._parent.OnItemActive(this._parent.FocusedItem);
            }
        }
        protected override void OnSizeChanged(EventArgs e)
        {
            //在这里 控件大小改变后改动ColumnPanel的大小
            if (!this.Width.Equals(this._parent.ColumnPanel.Width))
            {
                this._parent.ColumnPanel.Width = this.Width;
                this._parent.ColumnPanel.PerformLayout();
            }
            base.OnSizeChanged(e);
        }
        #region 拖拽框选项 AllowDragSelect
        /// <summary>
        /// Both values are in screen coordinates taken from Control.MousePosition; MouseRect is the
        /// frame currently drawn, and Empty means no frame.
        /// </summary>
        private Rectangle MouseRect = Rectangle.Empty;
        private Point StartPoint = Point.Empty;
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (_parent.MultiSelect && _parent.AllowDragSelect && e.Button == MouseButtons.Left)
            {
                StartPoint = Control.MousePosition;
                DrawStart();
            }
        }
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_parent.MultiSelect && _parent.AllowDragSelect && e.Button == MouseButtons.Left)
            {
                ResizeToRectangle(Control.MousePosition);
            }
        }
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_parent.MultiSelect && _parent.AllowDragSelect)
            {
                // Releases capture and the cursor clip, erases the last frame by drawing it again,
                // then resets the state for the next drag.
                Capture = false;
                Cursor.Clip = Rectangle.Empty;
                DrawRectangle(MouseRect);
                SelectByRect(MouseRect);
                StartPoint = Point.Empty;
                MouseRect = Rectangle.Empty;
            }
        }
        /// <summary>
        /// Erases the old frame, normalizes the corners so width and height are never negative,
        /// then draws the new frame. For example, a start of (100,50) and p of (40,80) give x=40,
        /// width=60, y=50 and height=30.
        /// </summary>
        private void ResizeToRectangle(Point p)
        {
            DrawRectangle(MouseRect);

            int x, y, width, height;
            if (StartPoint.X < p.X)
            {
                x = StartPoint.X;
                width = p.X - x;
            }
            else
            {
                x = p.X;
                width = StartPoint.X - x;
            }

            if (StartPoint.Y < p.Y)
            {
                y = StartPoint.Y;
                height = p.Y - y;
            }
            else
            {
                y = p.Y;
                height = StartPoint.Y - y;
            }
            MouseRect.X = x;
            MouseRect.Y = y;
            MouseRect.Width = width;
            MouseRect.Height = height;
            DrawRectangle(MouseRect);
        }
        /// <summary>
        /// A reversible frame inverts the screen pixels, so drawing the same rectangle twice
        /// restores them; every erase depends on this.
        /// </summary>
        private void DrawRectangle(Rectangle rect)
        {
            ControlPaint.DrawReversibleFrame(rect, Color.Black, FrameStyle.Dashed);
        }
        private void DrawStart()
        {
            Capture = true;
            Focus();
            // When a column header is shown, the clip starts below ColumnHeight, so the drag
            // cannot cover the header strip.
            if (_parent.ListStyle == ListStyle.List && _parent.ShowColumns && _parent.Columns.Count > 0)
            {
                Cursor.Clip = _parent.RectangleToScreen(new Rectangle(0, _parent.ColumnHeight, _parent.Width, _parent.Height - _parent.ColumnHeight));
            }
            else
            {
                Cursor.Clip = _parent.RectangleToScreen(new Rectangle(0, 0, _parent.Width, _parent.Height));
            }
            MouseRect = new Rectangle(StartPoint.X, StartPoint.Y, 0, 0);
        }

        /// <summary>
        /// Rebuilds the grid's column count and margins, turns the frame into a range of item
        /// indices, and then tests each item in that range against the frame. For example, with
        /// Width 400, item width 80 and margin.Horizontal 10, col=floor(400/90)=4 and
        /// extPadding=floor(80/4)=20; because 20 is greater than 10, Left and Right each become 10.
        /// List style uses one column with Left=2 and Right=0.
        /// </summary>
        private void SelectByRect(Rectangle screenRect)
        {
            ListStyle style = _parent.ListStyle;
            Padding margin = _parent.ItemMargin;
            int col = 1;
            if (style != ListStyle.List)
            {
                col = (int)Math.Floor(this.Width / ((double)_parent.ItemSize.Width + (double)margin.Horizontal));
            }
            int extPadding = 0;
            if (style != ListStyle.List)
            {
                extPadding = (int)Math.Floor((double)(this.Width - (col * _parent.ItemSize.Width)) / (double)col);
            }
            if (style != ListStyle.List && extPadding > margin.Horizontal && extPadding > 0)
            {
                margin.Left = margin.Right = (int)(Math.Floor((double)extPadding / 2));
            }
            else
            {
                margin.Left = 2;
                margin.Right = 0;
            }
            Rectangle clientRect = RectangleToClient(screenRect);
            Size itemSize = style == ListStyle.List ? new Size(this.Width - margin.Horizontal, _parent.ItemSize.Height) : _parent.ItemSize;

            // The index is row times col plus column, using integer division. For example, with
            // item height 60, vertical margin 10, Y=150 and col 4, the row is 2 and the start is
            // 8; X=100 over a cell width of 90 then adds 1, giving 9.
            int startIndex = clientRect.Y / (itemSize.Height + margin.Vertical) * col;
            startIndex += clientRect.X / (itemSize.Width + margin.Horizontal);

            int lastIndex = clientRect.Bottom / (itemSize.Height + margin.Vertical) * col;
            lastIndex += clientRect.Right / (itemSize.Width + margin.Horizontal);

            // A frame that starts outside the item range leaves the selection untouched; lastIndex
            // is clamped to the last item. The range can include items outside the frame, so the
            // intersection test below filters them out.
            if (startIndex >= 0 && startIndex < _parent.Items.Count)
            {
                ILListItemCollection items = _parent.Items;
                if (lastIndex >= items.Count) lastIndex = items.Count - 1;
                //取得从startIndex到lastIndex范围内矩形相交的项                
                List<ILListItem> itemList = new List<ILListItem>(lastIndex - startIndex + 1);
                for (; startIndex <= lastIndex; startIndex++)
                {
                    ILListItem item = items[startIndex];
                    //控件未布局之前不会与任何矩形相交
                    if (screenRect.IntersectsWith(item.RectangleToScreen(item.ClientRectangle)) && item.Visible)
                    {
                        itemList.Add(items[startIndex]);
                    }
                }
                // The matched list is converted to ILListSelectionCollection and assigned to the
                // parent's SelectedItems.
                _parent.SelectedItems = (ILListSelectionCollection)itemList;
            }
        }
        #endregion
    }
}
