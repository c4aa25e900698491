/*
 * Lays out two SplitInnerPanel children side by side (Horizontal) or stacked (Vertical), with a
 * PanelSpan-pixel gap that a SplitPanelSpliter button covers while visible. SetPanelLayout alone
 * sizes and places the three children; it runs when the container resizes, when Orientation,
 * PanelSpan or HidePanel change, and when an inner panel changes its own size, in which case that
 * panel keeps its size and the other takes the rest. Dragging the splitter moves only the
 * splitter; on release Panel1 is resized to the splitter position, which through the inner panel's
 * size event reruns the layout and stores the split in _ratio, so later container resizes keep the
 * proportion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Simple.Forms.Drawing;

namespace Simple.Forms
{
    /// <summary>
    /// Derives from SPanel, so the container keeps all the gradient, glass and border painting
    /// underneath its children.
    /// </summary>
    public class SplitPanel : SPanel
    {
        #region 核心属性

        private SplitInnerPanel _pnl1;
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        public SplitInnerPanel Panel1
        {
            get
            {
                return _pnl1;
            }
        }

        private int _pnl1MinWidth;
        /// <summary>
        /// Minimum size of Panel1 along the split axis: its width when Horizontal, its height when
        /// Vertical. The layout and drag checks apply it only when it is above zero. The setter
        /// caps it at the room left by Panel2 and the gap: with Width 200, Panel2 width 98 and span
        /// 4, setting 120 stores 98.
        /// </summary>
        public int Panel1MinWidth
        {
            get
            {
                return _pnl1MinWidth;
            }
            set
            {
                int maxWidth = Width - _pnl2.Width - _span;
                if (value > Width - _pnl2.Width - _span)
                {
                    _pnl1MinWidth = maxWidth;
                    return;
                }
                _pnl1MinWidth = value;
            }
        }

        private SplitInnerPanel _pnl2;
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        public SplitInnerPanel Panel2
        {
            get
            {
                return _pnl2;
            }
        }


        SplitPanelSpliter _spliter;
        [DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Content)]
        public SplitPanelSpliter Spliter
        {
            get
            {
                return _spliter;
            }
        }

        private int _pnl2MinWidth;
        /// <summary>
        /// Same rule for Panel2, capped at Width minus Panel1's current width minus the gap; in
        /// Vertical mode it is Panel2's minimum height.
        /// </summary>
        public int Panel2MinWidth
        {
            get
            {
                return _pnl2MinWidth;
            }
            set
            {
                int maxWidth = Width - _pnl1.Width - _span;
                if (value > Width - _pnl1.Width - _span)
                {
                    _pnl2MinWidth = maxWidth;
                    return;
                }
                _pnl2MinWidth = value;
            }
        }

        /// <summary>
        /// Chooses which panel keeps its size when the container resizes: None splits by _ratio,
        /// Panel1 or Panel2 keeps that panel's size and gives the rest to the other, subject to the
        /// other's minimum. Setting it triggers no layout by itself.
        /// </summary>
        public FixedPanel FixedPanel { get; set; }

        private FixedPanel _hidePnl = FixedPanel.None;
        /// <summary>
        /// Reuses FixedPanel to name a panel to hide: Panel1 or Panel2 hides that panel and gives
        /// the other the whole container size, None shows both again. Layout reruns only when the
        /// value actually changes.
        /// </summary>
        public FixedPanel HidePanel
        {
            get
            {
                return _hidePnl;
            }
            set
            {
                if (!_hidePnl.Equals(value))
                {
                    _hidePnl = value;
                    SetPanelLayout();
                }
            }
        }

        private System.Windows.Forms.Orientation _ori = Orientation.Horizontal;
        public System.Windows.Forms.Orientation Orientation
        {
            get
            {
                return _ori;
            }
            set
            {
                // The splitter switches its gradient angle and cursor first, then
                // OnOrientationChanged reruns the layout on the new axis and raises
                // OrientationChanged.
                _ori = value;
                _spliter.ChangeOrientation(value);
                OnOrientationChanged(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Mirrors the splitter's bounds in container client coordinates; the splitter refreshes it
        /// whenever it moves or resizes, and the end of a drag uses it to decide whether to hide
        /// the splitter.
        /// </summary>
        private Rectangle _spRect = Rectangle.Empty;
        private int _span = 4;
        public int PanelSpan
        {
            get
            {
                return _span;
            }
            set
            {
                if (_span.Equals(value))
                {
                    return;
                }
                // A span that does not fit between the two minimums is ignored: with Width 200 and
                // minimums 50 and 60, any span above 90 leaves the old value in place.
                if (value > Width - _pnl1MinWidth - _pnl2MinWidth)
                {
                    return;
                }
                _span = value;

                // The splitter's thickness follows the span: its width when the panels sit side by
                // side, its height when they are stacked.
                if (Orientation == System.Windows.Forms.Orientation.Horizontal)
                {
                    _spliter.Width = _span;
                }
                else
                {
                    _spliter.Height = _span;
                }
                SetPanelLayout();
            }
        }

        /// <summary>
        /// Panel1's share of the space left after the gap, used by the FixedPanel.None layout; it
        /// starts at an even split and is recomputed whenever an inner panel resizes itself, for
        /// example after a splitter drag.
        /// </summary>
        double _ratio = .5;

        /// <summary>
        /// Hides the inherited public Controls behind a private member, so code holding a
        /// SplitPanel reference cannot reach the collection through it; inside this class it is
        /// still the base collection.
        /// </summary>
        private new ControlCollection Controls
        {
            get
            {
                return base.Controls;
            }
        }
        #endregion

        #region 核心方法

        public SplitPanel()
            : base()
        {
            // Each inner panel and the splitter get a back reference to this container; the
            // splitter starts hidden and OnMouseMove shows it.
            _pnl1 = new SplitInnerPanel(this);
            _pnl2 = new SplitInnerPanel(this);
            _spliter = new SplitPanelSpliter(this) { Visible = false };
            int pnl1Width = (int)((Width - PanelSpan) / 2.0);
            _pnl1.ClientSize = _pnl2.ClientSize = new Size(pnl1Width, Height);
            _pnl1.Location = Point.Empty;
            _pnl2.Location = new Point(Width - _pnl2.Width, 0);
            // Added first, the splitter holds index 0 in the collection, the top of the z-order,
            // so when shown it lies above both panels.
            Controls.Add(_spliter);
            Controls.Add(_pnl1);
            Controls.Add(_pnl2);
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            SetPanelLayout();
        }

        public event EventHandler OrientationChanged;
        protected virtual void OnOrientationChanged(EventArgs e)
        {
            SetPanelLayout();
            if (OrientationChanged != null)
            {
                OrientationChanged(this, e);
            }
        }

        private bool _pnlLayouting = false;
        private void SetPanelLayout(SplitInnerPanel pnl = null)
        {
            // Monitor locks are re-entrant on the same thread, so the lock alone does not stop the
            // nested calls this method causes: each size it assigns raises an inner panel's
            // OnSizeChanged, which calls back here. The _pnlLayouting flag makes those nested
            // calls return at once.
            lock (this)
            {
                if (_pnlLayouting)
                {
                    return;
                }
                _pnlLayouting = true;
                if (_hidePnl != FixedPanel.None)
                {
                    if (_hidePnl == FixedPanel.Panel1)
                    {
                        if (_pnl1.Visible || !_pnl2.Size.Equals(Size))
                        {
                            _pnl1.Hide();
                            _pnl2.Size = Size;
                            _pnl2.Location = Point.Empty;
                        }
                    }
                    else if (_hidePnl == FixedPanel.Panel2)
                    {
                        if (_pnl2.Visible || !_pnl1.Size.Equals(Size))
                        {
                            _pnl2.Hide();
                            _pnl1.Size = Size;
                        }
                    }
                }
                else
                {
                    // Showing both panels first keeps a panel hidden earlier from staying hidden
                    // once HidePanel is back to None.
                    if (!_pnl1.Visible)
                    {
                        _pnl1.Show();
                    }
                    if (!_pnl2.Visible)
                    {
                        _pnl2.Show();
                    }
                    if (Orientation == System.Windows.Forms.Orientation.Horizontal)
                    {
                        int pnl1Width;
                        if (pnl == null)
                        {
                            switch (FixedPanel)
                            {
                                case FixedPanel.None:
                                    // Example: Width 204, span 4, _ratio 0.5 gives 100. A Panel1
                                    // minimum of 120 raises it to 120; a Panel2 minimum of 100
                                    // then lowers it to 200 - 100 = 100, so the Panel2 minimum
                                    // wins when both cannot be met.
                                    pnl1Width = (int)((Width - _span) * _ratio);
                                    if (_pnl1MinWidth > 0 && pnl1Width < _pnl1MinWidth)
                                    {
                                        pnl1Width = _pnl1MinWidth;
                                    }
                                    if (_pnl2MinWidth > 0 && (Width - _span) - pnl1Width < _pnl2MinWidth)
                                    {
                                        pnl1Width = Width - _span - _pnl2MinWidth;
                                    }
                                    _pnl1.ClientSize = new Size(pnl1Width, Height);
                                    _pnl2.ClientSize = new Size(Width - _span - pnl1Width, Height);
                                    _pnl1.Location = Point.Empty;
                                    _pnl2.Location = new Point(Width - _pnl2.Width, 0);
                                    break;
                                case FixedPanel.Panel1:
                                    // Panel1 keeps its width unless that would squeeze Panel2
                                    // below its minimum; then Panel1 shrinks instead. Example:
                                    // Width 204, span 4, Panel1 170, Panel2 minimum 50: 200 - 170
                                    // = 30 < 50, so Panel1 becomes 150 and Panel2 50.
                                    if (_pnl2MinWidth > 0 && (Width - _span) - _pnl1.Width < _pnl2MinWidth)
                                    {
                                        _pnl1.ClientSize = new Size(Width - _span - _pnl2MinWidth, Height);
                                        _pnl2.ClientSize = new Size(_pnl2MinWidth, Height);
                                    }
                                    else
                                    {
                                        if (!_pnl1.Height.Equals(Height))
                                        {
                                            _pnl1.Height = Height;
                                        }
                                        _pnl2.ClientSize = new Size(Width - _span - _pnl1.Width, Height);
                                    }
                                    _pnl2.Location = new Point(Width - _pnl2.Width, 0);
                                    break;
                                case FixedPanel.Panel2:
                                    // Mirror of the Panel1 case: Panel2 keeps its width unless
                                    // Panel1 would fall below its minimum.
                                    if (_pnl1MinWidth > 0 && (Width - _span) - _pnl2.Width < _pnl1MinWidth)
                                    {
                                        _pnl1.ClientSize = new Size(_pnl1MinWidth, Height);
                                        _pnl2.ClientSize = new Size(Width - _span - _pnl1MinWidth, Height);
                                    }
                                    else
                                    {
                                        if (!_pnl2.Height.Equals(Height))
                                        {
                                            _pnl2.Height = Height;
                                        }
                                        _pnl1.ClientSize = new Size(Width - _span - _pnl2.Width, Height);
                                    }
                                    _pnl2.Location = new Point(Width - _pnl2.Width, 0);
                                    break;
                            }
                        }
                        else
                        {
                            // Called from an inner panel's size change: the panel that resized
                            // keeps its width, the other takes the remaining width, and Panel2 is
                            // again right-aligned.
                            if (pnl == _pnl1)
                            {
                                _pnl1.Height = Height;
                                _pnl2.ClientSize = new Size(Width - _span - _pnl1.Width, Height);
                                _pnl2.Location = new Point(Width - _pnl2.Width, 0);
                            }
                            else
                            {
                                _pnl1.ClientSize = new Size(Width - _span - _pnl2.Width, Height);
                                _pnl2.Height = Height;
                                _pnl2.Location = new Point(Width - _pnl2.Width, 0);
                            }
                            // The ratio is remembered so later container resizes keep this split;
                            // e.g. Panel1 width 60 of 204 with span 4 stores 0.3.
                            if (_pnl1.Width < Width && _pnl1.Width >= 0)
                            {
                                _ratio = (double)_pnl1.Width / (Width - _span);
                            }
                        }


                        if (!_spliter.Width.Equals(_span) || !_spliter.Height.Equals(Height))
                        {
                            _spliter.Size = new Size(_span, Height);
                        }
                        // The splitter is placed right after Panel1, over the gap; when Panel1 has
                        // zero width it is left where it was.
                        if (_pnl1.Width > 0)
                        {
                            _spliter.Location = new Point(_pnl1.Width, 0);
                        }
                    }
                    else
                    {
                        // Vertical mode repeats the horizontal logic on heights: Panel1 on top,
                        // Panel2 flush with the bottom, and Panel1MinWidth and Panel2MinWidth
                        // serving as minimum heights.
                        int pnl1Height;
                        if (pnl == null)
                        {
                            switch (FixedPanel)
                            {
                                case FixedPanel.None:
                                    pnl1Height = (int)((Height - _span) * _ratio);
                                    if (_pnl1MinWidth > 0 && pnl1Height < _pnl1MinWidth)
                                    {
                                        pnl1Height = _pnl1MinWidth;
                                    }
                                    if (_pnl2MinWidth > 0 && (Height - _span) - pnl1Height < _pnl2MinWidth)
                                    {
                                        pnl1Height = Height - _span - _pnl2MinWidth;
                                    }
                                    _pnl1.ClientSize = new Size(Width, pnl1Height);
                                    _pnl2.ClientSize = new Size(Width, Height - _span - pnl1Height);
                                    _pnl1.Location = Point.Empty;
                                    _pnl2.Location = new Point(0, Height - _pnl2.Height);
                                    break;
                                case FixedPanel.Panel1:
                                    if (_pnl2MinWidth > 0 && (Height - _span) - _pnl1.Height < _pnl2MinWidth)
                                    {
                                        _pnl1.ClientSize = new Size(Width, Height - _span - _pnl2MinWidth);
                                        _pnl2.ClientSize = new Size(Width, _pnl2MinWidth);
                                    }
                                    else
                                    {
                                        if (!_pnl1.Width.Equals(Width))
                                        {
                                            _pnl1.Width = Width;
                                        }
                                        _pnl2.ClientSize = new Size(Width, Height - _span - _pnl1.Height);
                                    }
                                    _pnl2.Location = new Point(0, Height - _pnl2.Height);
                                    break;
                                case FixedPanel.Panel2:
                                    if (_pnl1MinWidth > 0 && (Height - _span) - _pnl2.Height < _pnl1MinWidth)
                                    {
                                        _pnl1.ClientSize = new Size(Width, _pnl1MinWidth);
                                        _pnl2.ClientSize = new Size(Width, Height - _span - _pnl1MinWidth);
                                    }
                                    else
                                    {
                                        if (!_pnl2.Width.Equals(Width))
                                        {
                                            _pnl2.Width = Width;
                                        }
                                        _pnl1.ClientSize = new Size(Width, Height - _span - _pnl2.Height);
                                    }
                                    _pnl2.Location = new Point(0, Height - _pnl2.Height);
                                    break;
                            }
                        }
                        else
                        {
                            if (pnl == _pnl1)
                            {
                                if (!_pnl1.Width.Equals(Width))
                                {
                                    _pnl1.Width = Width;
                                }
                                _pnl2.ClientSize = new Size(Width, Height - _span - _pnl1.Height);
                                _pnl2.Location = new Point(0, Height - _pnl2.Height);
                            }
                            else
                            {
                                _pnl1.ClientSize = new Size(Width, Height - _span - _pnl2.Height);
                                if (!_pnl2.Width.Equals(Width))
                                {
                                    _pnl2.Width = Width;
                                }
                                _pnl2.Location = new Point(0, Height - _pnl2.Height);
                            }
                            // Same ratio update as the horizontal branch, here Panel1's height
                            // over the height left after the gap.
                            _ratio = (double)_pnl1.Height / (Height - _span);
                        }


                        if (!_spliter.Width.Equals(Width) || !_spliter.Height.Equals(_span))
                        {
                            _spliter.Size = new Size(Width, _span);
                        }
                        if (_pnl1.Height > 0)
                        {
                            _spliter.Location = new Point(0, _pnl1.Height);
                        }
                    }
                }
                _pnlLayouting = false;
            }
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            // Only the two inner panels and the splitter may be direct children; any other control
            // is removed right after being added, so user controls belong in Panel1 or Panel2.
            if (!(e.Control is SplitInnerPanel || e.Control is SplitPanelSpliter))
            {
                MessageBox.Show(PointToClient(Control.MousePosition).ToString());
                Controls.Remove(e.Control);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The container only gets mouse moves where no visible child covers it, which in
            // normal layout is the gap while the splitter is hidden; hovering there with no button
            // pressed brings the splitter back.
            if (MouseButtons == MouseButtons.None)
            {
                _spliter.Show();
            }
        }

        #endregion


        /// <summary>
        /// Inner panel that reports each of its own size changes to the owning SplitPanel, which
        /// then refits the other panel; the constructor is internal, so outside this assembly
        /// instances come only from a SplitPanel.
        /// </summary>
        public class SplitInnerPanel : SPanel
        {
            internal SplitInnerPanel(SplitPanel panel) { _panel = panel; }
            SplitPanel _panel;
            protected override void OnSizeChanged(EventArgs e)
            {
                base.OnSizeChanged(e);
                _panel.SetPanelLayout(this);
            }
        }

        /// <summary>
        /// 分隔器
        /// </summary>
        public class SplitPanelSpliter : SButton
        {
            internal SplitPanelSpliter(SplitPanel panel)
                : base()
            {
                // A flat bar: no inner glow, square corners, an invisible border, and a VSplit
                // cursor for the default side-by-side layout.
                _panel = panel;
                LightWidth = 0;
                Radius = 0;
                BorderColor = Color.Transparent;
                Cursor = Cursors.VSplit;
            }
            SplitPanel _panel;
            Orientation _ori;

            internal void ChangeOrientation(Orientation ori)
            {
                if (_ori.Equals(ori))
                {
                    return;
                }
                // Side-by-side panels give an upright bar, so the gradient runs along X (angle 0)
                // with the left-right cursor; the stacked layout uses 90 degrees and the up-down
                // cursor.
                if (ori == Orientation.Horizontal)
                {
                    GradientAngle = 0;
                    Cursor = Cursors.VSplit;
                }
                else
                {
                    GradientAngle = 90;
                    Cursor = Cursors.HSplit;
                }
                _ori = ori;
            }

            /// <summary>
            /// Hidden from the property grid and, being private, from code using a
            /// SplitPanelSpliter reference; SplitPanel's own _spliter.Location uses bind to the
            /// inherited public Location.
            /// </summary>
            [Browsable(false)]
            new private Point Location
            {
                set
                {
                    base.Location = value;
                }
                get
                {
                    return base.Location;
                }
            }

            Point _startScreen = Point.Empty;
            Point _startPos = Point.Empty;
            protected override void OnMouseDown(MouseEventArgs mevent)
            {
                base.OnMouseDown(mevent);
                // A left press starts the drag: the screen point and splitter position become the
                // origin, the cursor is clipped to the container's screen bounds, and the
                // container captures the mouse so its MouseMove and MouseUp, subscribed here, keep
                // arriving wherever the pointer goes.
                if (MouseButtons == MouseButtons.Left)
                {
                    _startScreen = MousePosition;
                    _startPos = Location;
                    Cursor.Clip = _panel.RectangleToScreen(_panel.ClientRectangle);
                    _panel.Capture = true;
                    _panel.MouseMove += new MouseEventHandler(_panel_MouseMove);
                    _panel.MouseUp += new MouseEventHandler(_panel_MouseUp);
                }
            }
            void _panel_MouseMove(object sender, MouseEventArgs e)
            {
                if (MouseButtons == MouseButtons.Left)
                {
                    var mousePos = MousePosition;
                    var pos = _startPos;
                    // Only the offset along the split axis is applied, then clamped to the
                    // minimums. Example: start X 100, pointer moved 60 right gives 160; with
                    // container width 204, splitter width 4 and Panel2 minimum 50 the limit is
                    // 150, so X becomes 150.
                    if (_ori == Orientation.Horizontal)
                    {
                        pos.Offset(mousePos.X - _startScreen.X, 0);
                        if (_panel.Panel1MinWidth > 0 && pos.X < _panel.Panel1MinWidth)
                        {
                            pos.X = _panel.Panel1MinWidth;
                        }
                        else if (_panel.Panel2MinWidth > 0 && pos.X > _panel.Width - Width - _panel.Panel2MinWidth)
                        {
                            pos.X = _panel.Width - Width - _panel.Panel2MinWidth;
                        }
                    }
                    else
                    {
                        pos.Offset(0, mousePos.Y - _startScreen.Y);
                        if (_panel.Panel1MinWidth > 0 && pos.Y < _panel.Panel1MinWidth)
                        {
                            pos.Y = _panel.Panel1MinWidth;
                        }
                        else if (_panel.Panel2MinWidth > 0 && pos.Y > _panel.Height - Height - _panel.Panel2MinWidth)
                        {
                            pos.Y = _panel.Height - Height - _panel.Panel2MinWidth;
                        }
                    }
                    Location = pos;
                }
            }
            void _panel_MouseUp(object sender, MouseEventArgs e)
            {
                // _startScreen is set on a left press and cleared below, so this body runs once
                // per drag.
                if (!_startScreen.IsEmpty)
                {
                    _panel.MouseMove -= new MouseEventHandler(_panel_MouseMove);
                    _panel.MouseUp -= new MouseEventHandler(_panel_MouseUp);
                    _startScreen = _startPos = Point.Empty;
                    Cursor.Clip = Rectangle.Empty;
                    _panel.Capture = false;
                    if (_ori == Orientation.Horizontal)
                    {
                        // Setting Panel1's size raises its OnSizeChanged, which calls
                        // SetPanelLayout with Panel1: Panel2 gets the rest, _ratio is updated and
                        // the splitter is placed at Panel1's new edge.
                        _panel._pnl1.Width = Location.X;
                    }
                    else
                    {
                        _panel._pnl1.Height = Location.Y;
                    }
                    // The splitter stays visible only while the pointer is still over it; _spRect
                    // and PointToClient both use container client coordinates.
                    if (!_panel._spRect.Contains(_panel.PointToClient(Control.MousePosition)))
                    {
                        Hide();
                    }
                    _panel._pnl1.Invalidate();
                    _panel._pnl2.Invalidate();
                }
            }

            protected override void OnMouseLeave(EventArgs e)
            {
                base.OnMouseLeave(e);
                // Leaving during a drag keeps it visible; otherwise it hides until the gap is
                // hovered again.
                if (MouseButtons != MouseButtons.Left)
                {
                    Hide();
                }
            }

            protected override void OnLocationChanged(EventArgs e)
            {
                base.OnLocationChanged(e);
                // Location is relative to the container, so this rectangle is in container client
                // coordinates; it is refreshed on both moves and resizes.
                _panel._spRect = new Rectangle(Location, Size);
            }

            protected override void OnSizeChanged(EventArgs e)
            {
                base.OnSizeChanged(e);
                _panel._spRect = new Rectangle(Location, Size);
            }
        }
    }
}
