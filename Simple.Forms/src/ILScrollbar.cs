/*
 * Draws a vertical scrollbar as an up arrow, a down arrow and a track holding a slider, and maps a
 * scroll position between 0 and ContentHeight − ViewHeight to the slider's Y offset in the track
 * and back. Setting ScrollPostion clamps the value, moves the slider and raises the event.
 * Dragging the slider moves it first and then derives the position from its offset. Arrow clicks
 * and the wheel go through the setter. Both paths end in DoScrollEvent, called at once or, when
 * AsyncScroll is on, from a one-shot timer tick on the UI thread. A single shared
 * ILScrollEventArgs carries old and new values through every path. OnSizeChanged lays out the
 * arrows and track, but the slider height is recomputed only when ScrollInfo is assigned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading;
using System.Windows.Forms;
using System.Timers;
using Simple.Forms.Drawing;
using Timer = System.Timers.Timer;
using System.Runtime.InteropServices;

namespace Simple.Forms
{
    /// <summary>
    /// 滚动条.
    /// 不可继承.
    /// </summary>
    [ToolboxItem(false)]
    public class ILScrollbar : ILRect
    {
        #region Private Fields

        // The mouse is hovered up arrow.
        bool _hoverUp = false;

        // The mouse is hovered down arrow.
        bool _hoverDown = false;

        // The mouse is hovered the slider.
        bool _hoverMid = false;

        // The mouse is clicked up arrow.
        bool _clickUp = false;

        // The mouse is clicked down arrow.
        bool _clickDown = false;

        // The mouse is clicked the slider.
        bool _clickMid = false;

        // Maximum scroll position.
        float _maxScroll;

        // Current scroll position.
        float _curScroll;

        // The Scrollable Block.
        RectangleF _upArrow = RectangleF.Empty;
        /// <summary>
        /// Layout rectangles in client coordinates: arrows, track (_midBar) and slider (_moveBar).
        /// OnSizeChanged sets the arrows and track; CalcRect and the scroll methods set the slider.
        /// </summary>
        RectangleF _downArrow = RectangleF.Empty;
        RectangleF _midBar = RectangleF.Empty;
        RectangleF _moveBar = RectangleF.Empty;

        // Shown Area And The Control's ContentSize.
        RectangleF _viewRect = RectangleF.Empty;
        RectangleF _contRect = RectangleF.Empty;

        // Mouse State.
        MouseOperate _mouseState = MouseOperate.Leave;

        // The Points Of Arrow.
        PointF[] _upArrowPoints;
        /// <summary>
        /// Triangle vertices for the arrow glyphs, rebuilt from the arrow rectangles on every
        /// resize.
        /// </summary>
        PointF[] _downArrowPoints;

        /// <summary>
        /// Cursor position in screen coordinates when a slider drag starts. Together with _curPos
        /// it lets each move compute its total offset from the start of the drag.
        /// </summary>
        Point _mousePoint = new Point(0);

        // The Scroll Event
        ILScrollEventArgs _scrollEventArgs = new ILScrollEventArgs();

        //异步滚动.
        bool _asynchScroll = false;
        /// <summary>
        /// Distance the slider can travel: track height minus slider height. Example: a 171 px
        /// track and a 42 px slider give 129.
        /// </summary>
        float _scrollSpan;
        /// <summary>
        /// Slider Y at drag start, so each drag step is computed from this fixed origin instead of
        /// adding up rounded steps.
        /// </summary>
        float _curPos;
        AutoResetEvent _setScroll = new AutoResetEvent(false);
        Thread _tdScroll;
        /// <summary>
        /// The control is the SynchronizingObject, so Elapsed, and with it ScrollEvent in async
        /// mode, runs on the UI thread.
        /// </summary>
        Timer _timer = new Timer();

        // Scrollbar info.
        ILScrollInfo _scrInfo = new ILScrollInfo();
        HandleRef _hWndContainer = new HandleRef();

        // 渐变色
        Color _clrStyle = Color.Green;
        /// <summary>
        /// Hover and pressed fills, both obtained from the style colour through
        /// PaintHelper.GetColor with offsets of +24 and −24 per channel. They are recomputed
        /// whenever StyleColor changes.
        /// </summary>
        Color _clrMouseOver = Color.Transparent;
        Color _clrMouseDown = Color.Transparent;

        #endregion

        #region Constructor And Destructor

        /// <summary>
        /// 初始化滚动条的新实例.
        /// </summary>
        public ILScrollbar()
        {
            // Being selectable lets OnMouseClick give the bar focus, and the focused control is
            // the one that receives mouse-wheel messages.
            this.SetStyle(ControlStyles.Selectable, true);
            this.GradientAngle = 0;
            _clrMouseDown = PaintHelper.GetColor(_clrStyle, -24, -24, -24);
            _clrMouseOver = PaintHelper.GetColor(_clrStyle, 24, 24, 24);
            // A 50 ms default interval, which is also the initial AsyncResolution.
            _timer.BeginInit();
            _timer.Interval = 50;
            _timer.SynchronizingObject = this;
            // Stopping inside the handler turns the auto-resetting timer into a one-shot. Because
            // the args object is shared, the event reports the values current when the tick runs,
            // not those current when Start was called.
            _timer.Elapsed += (s, e) =>
                {
                    DoScrollEvent();
                    _timer.Stop();
                };
            _timer.EndInit();
        }

        #endregion

        #region Public Event

        /// <summary>
        /// Raised with the shared args. A handler may change NewValue, and DoScrollEvent then
        /// applies that value through ScrollPostion.
        /// </summary>
        public event ILScrollEventHandler ScrollEvent;

        #endregion

        #region Public Properties

        /// <summary>
        /// 获取或设置滚动所在的窗体句柄.
        /// </summary>
        /// <value>
        /// 句柄.
        /// </value>
        public HandleRef ScrollHandle
        {
            get { return _hWndContainer; }
            set { _hWndContainer = value; }
        }

        /// <summary>
        /// 获取或设置滚动条的颜色.
        /// </summary>
        /// <value>
        ///     <see cref="Color"/> 值之一.
        /// </value>
        public Color StyleColor
        {
            get { return _clrStyle; }
            set
            {
                // An unchanged colour returns early and skips recomputing the derived colours and
                // repainting.
                if (_clrStyle == value)
                {
                    return;
                }
                _clrStyle = value;
                OnStyleColorChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// 获取或设置控件的滚动信息.
        /// </summary>
        /// <value>
        ///     <see cref="ILScrollInfo"/> 值之一.
        /// </value>
        public ILScrollInfo ScrollInfo
        {
            get { return _scrInfo; }
            set
            {
                // Assigning the info recomputes the maximum and the slider geometry from the
                // current track. Size the control first so the track is already laid out.
                _scrInfo = value;
                CalcRect();
                Invalidate();
            }
        }

        /// <summary>
        /// 获取或设置滚动位置.
        /// </summary>
        /// <value>
        /// 滚动位置.
        /// </value>
        public float ScrollPostion
        {
            get { return _curScroll; }
            set
            {
                // Setting the current value again does nothing and raises no event.
                if (_curScroll.Equals(value))
                {
                    return;
                }
                float clamped = 0F;
                // Clamped to 0 … _maxScroll. A negative maximum (content shorter than the view)
                // counts as 0.
                if (value > _maxScroll)
                {
                    // Example: with a maximum of 200, a value of 250 becomes 200; with a maximum
                    // of −40, any positive value becomes 0.
                    clamped = Math.Max(_maxScroll, 0F);
                }
                else if (value < 0F)
                {
                    clamped = 0F;
                }
                else
                {
                    clamped = value;
                }
                // The old value is recorded before it is overwritten, so handlers get both.
                // Example: current 100, set to 130 with a maximum of 200, gives Old 100 and New
                // 130.
                _scrollEventArgs.SetOldValue(_curScroll);
                _curScroll = clamped;
                _scrollEventArgs.NewValue = _curScroll;
                // The event is raised only if the new position moves the slider by a pixel. A
                // smaller change updates _curScroll silently.
                OnScrollPositionChanged(_scrollEventArgs);
            }
        }

        /// <summary>
        /// 获取或设置是否是异步滚动事件.
        /// </summary>
        /// <value>
        /// 是否异步.
        /// </value>
        public bool AsyncScroll
        {
            // When true, OnScroll starts the timer instead of raising ScrollEvent directly.
            get { return _asynchScroll; }
            set { _asynchScroll = value; }
        }

        /// <summary>
        /// 获取或设置异步滚动间隔时间(毫秒).
        /// </summary>
        /// <value>
        /// 时间.
        /// </value>
        public double AsyncResolution
        {
            // Passes through to the timer's interval, in milliseconds.
            get { return _timer.Interval; }
            set { _timer.Interval = value; }
        }

        #endregion

        #region Scroll Event Methods

        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.Paint"/> 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="T:System.Windows.Forms.PaintEventArgs"/>.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // The arrows are drawn before the slider, so the slider paints over them wherever they
            // overlap.
            DrawUpArrow(g);
            DrawDownArrow(g);
            DrawMidBar(g);
        }

        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.SizeChanged"/> 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="T:System.EventArgs"/>.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            // The layout works inside the control, 2 px smaller than its width and its height.
            int dw = this.Width - 2;
            int dh = this.Height - 2;
            // At most 28 px of height leaves no room for two 14 px arrows and a track, so the
            // arrows share the height and the track is empty. Example: Height 20 gives dh 18, an
            // up arrow 0–9 and a down arrow starting at 10.
            if (dh <= 28)
            {
                int h = dh / 2;
                _upArrow = new Rectangle(0, 0, dw, h);
                _downArrow = new Rectangle(0, dh - h + 1, dw, h);
                _midBar = Rectangle.Empty;
            }
            else
            {
                // Example: Height 200 gives dh 198, an up arrow at 0, a down arrow at 185 and a
                // track starting at 14 with height 171.
                _upArrow = new Rectangle(0, 0, dw, 14);
                _downArrow = new Rectangle(0, dh - 14 + 1, dw, 14);
                _midBar = new Rectangle(0, 14, dw, dh - 28 + 1);
            }
            // The slider height itself isn't recomputed here, so the span uses the slider height
            // from the last CalcRect.
            _scrollSpan = _midBar.Height - _moveBar.Height;
            // Moving the arrows to x = 1 matches the slider's X of 1 and its width of Width − 2,
            // leaving a 1 px margin on each side.
            _upArrow.X = _downArrow.X = 1F;
            // Each glyph is inset 3 px inside its arrow rectangle. The up triangle's apex is at
            // the top centre; the down triangle's apex is at the bottom centre.
            _upArrowPoints = new PointF[]{
                            new PointF(_upArrow.Left+3, _upArrow.Bottom-3),
                            new PointF(_upArrow.Left+_upArrow.Width/2, _upArrow.Top+3),
                            new PointF(_upArrow.Right-3, _upArrow.Bottom-3)
                        };
            _downArrowPoints = new PointF[] { 
                            new PointF(_downArrow.Left+3, _downArrow.Top+3), 
                            new PointF(_downArrow.Right-3, _downArrow.Top+3), 
                            new PointF(_downArrow.Left+_downArrow.Width/2, _downArrow.Bottom-3) 
                        };
            _moveBar.Width = this.Width - 2;
            Invalidate();
        }

        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.MouseDown"/> 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="T:System.Windows.Forms.MouseEventArgs"/>.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _mouseState = MouseOperate.Down;
            PointF pt = PointToClient(MousePosition);
            // These flags record which part was pressed. They stay set until mouse-up, or until a
            // move without the left button held, and OnMouseClick and OnMouseMove read them.
            _clickUp = _upArrow.Contains(pt);
            _clickDown = _downArrow.Contains(pt);
            _clickMid = _moveBar.Contains(pt);
            RectangleF redraw = RectangleF.Empty;
            if (_clickUp)
            {
                redraw = _upArrow;
            }
            else if (_clickDown)
            {
                redraw = _downArrow;
            }
            else if (_clickMid)
            {
                redraw = _midBar;
                // Records where the drag starts, the cursor in screen coordinates and the slider's
                // Y, as the origin for OnMouseMove.
                _mousePoint = Cursor.Position;
                _curPos = _moveBar.Y;
            }
            if (!redraw.Equals(Rectangle.Empty))
            {
                // Only the pressed part is repainted, using its rectangle widened to whole pixels.
                Invalidate(ConvertRect(redraw));
            }
        }


        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.MouseClick"/> 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="T:System.Windows.Forms.MouseEventArgs"/>.</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            // Focus is taken first so that later wheel input reaches this bar.
            this.Select();
            base.OnMouseClick(e);
            if (_clickUp)
            {
                // Each arrow click steps the position by 30 units. The setter clamps the result to
                // the range.
                ScrollPostion -= 30;
            }
            else if (_clickDown)
            {
                ScrollPostion += 30;
            }
        }

        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.MouseWheel"/> 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="T:System.Windows.Forms.MouseEventArgs"/>.</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Delta is positive when the wheel rolls forward, so one forward notch (120) lowers
            // the position by 120 and a backward notch raises it.
            ScrollPostion -= e.Delta;
        }

        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.MouseLeave"/> 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="T:System.EventArgs"/>.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            _mouseState = MouseOperate.Leave;
            // Clears every hover flag and repaints the whole bar, so no part stays highlighted
            // after the cursor leaves.
            _hoverUp = _hoverDown = _hoverMid = false;
            Invalidate();
        }

        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.MouseUp"/> 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="T:System.Windows.Forms.MouseEventArgs"/>.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _mouseState = MouseOperate.Up;
            RectangleF redraw = RectangleF.Empty;
            if (_clickUp)
            {
                redraw = _upArrow;
            }
            else if (_clickDown)
            {
                redraw = _downArrow;
            }
            else if (_clickMid)
            {
                redraw = _midBar;
            }
            // The flags are cleared only after they were used to choose what to repaint; the
            // reverse order would leave nothing to redraw.
            _clickUp = _clickDown = _clickMid = false;
            if (!redraw.Equals(Rectangle.Empty))
            {
                Invalidate(ConvertRect(redraw));
            }
        }

        /// <summary>
        /// 引发 <see cref="E:System.Windows.Forms.Control.MouseMove"/> 事件.
        /// </summary>
        /// <param name="e">包含事件数据的 <see cref="T:System.Windows.Forms.MouseEventArgs"/>.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // The state comes from the buttons held during the move: none gives Move, left gives
            // Down, and any other gives Up. A drag therefore ends as soon as the left button is no
            // longer reported, even if mouse-up never arrived.
            _mouseState = e.Button == MouseButtons.None
                ? MouseOperate.Move 
                : e.Button == MouseButtons.Left
                    ? MouseOperate.Down
                    : MouseOperate.Up;
            if (_mouseState != MouseOperate.Down)
            {
                _clickUp = _clickDown = _clickMid = false;
            }
            PointF pt = PointToClient(MousePosition);
            bool up = _upArrow.Contains(pt);
            bool down = _downArrow.Contains(pt);
            bool mid = _moveBar.Contains(pt);
            RectangleF redraw = RectangleF.Empty;

            //防止闪烁.
            if (!_hoverUp.Equals(up))
            {
                _hoverUp = up;
                redraw = _upArrow;
            }
            if (!_hoverDown.Equals(down))
            {
                _hoverDown = down;
                if (redraw.Equals(Rectangle.Empty))
                {
                    redraw = _downArrow;
                }
                else
                {
                    // Changed parts are merged into one bounding rectangle so a single Invalidate
                    // covers them. Moving straight from the up arrow onto the slider repaints the
                    // span between them.
                    redraw = RectangleF.Union(ConvertRect(redraw), ConvertRect(_downArrow));
                }
            }
            if (!_hoverMid.Equals(mid))
            {
                _hoverMid = mid;
                if (redraw.Equals(Rectangle.Empty))
                {
                    redraw = _midBar;
                }
                else
                {
                    redraw = RectangleF.Union(ConvertRect(redraw), ConvertRect(_midBar));
                }
            }
            if (_clickMid)
            {
                // The offset is measured in screen pixels from the drag start. Example: a drag
                // starting with the slider at Y 50 and the cursor 30 px lower gives 80, kept
                // between 14 and 14 + span.
                float move = (Control.MousePosition.Y - _mousePoint.Y);
                if (move > _scrollSpan)
                {
                    move = _scrollSpan;
                }
                move = _curPos + move;
                if (move < _upArrow.Height)
                {
                    move = _upArrow.Height;
                }
                else if (move > _upArrow.Height + _scrollSpan)
                {
                    move = _upArrow.Height + _scrollSpan;
                }

                // Only an actual slider move calls OnScroll, which repaints the whole bar. Hover
                // changes during a drag don't invalidate separately.
                if (!_moveBar.Y.Equals(move))
                {
                    _moveBar.Y = move;
                    OnScroll(_scrollEventArgs);
                }
            }
            else if (!redraw.Equals(Rectangle.Empty))
            {
                Invalidate(ConvertRect(redraw));
            }
        }

        #endregion

        #region Other Methods

        // Calculate Rectangle Of The Middle Mbar.
        private void CalcRect()
        {
            // Example: view 200 and content 800 give a maximum of 600 and a ratio of 0.25. A 171
            // px track then gets a 42 px slider and a span of 129. A position of 300 gives
            // ceil(64.5) = 65, so the slider sits at Y 14 + 65 = 79.
            _maxScroll = _scrInfo.ContentHeight - _scrInfo.ViewHeight;
            double percent = (double)_scrInfo.ViewHeight / (double)_scrInfo.ContentHeight;
            _moveBar.Height = (int)Math.Floor(_midBar.Height * percent);
            _scrollSpan = _midBar.Height - _moveBar.Height;
            percent = (double)_curScroll / (double)_maxScroll;
            float step = (float)Math.Ceiling(_scrollSpan * percent);
            if (step > _scrollSpan)
            {
                step = _scrollSpan;
            }
            _moveBar.Y = _midBar.Y + step;
            _moveBar.X = 1;
            _moveBar.Width = this.Width - 2;
        }

        /// <summary>
        /// Set only around the OnScroll call in OnScrollPositionChanged. It tells OnScroll that the
        /// position was given by the setter, so it must not be recomputed from the rounded slider
        /// Y.
        /// </summary>
        bool fromPos = false;

        // Update The Scroll Position
        // Calc the slider's position
        protected virtual void OnScrollPositionChanged(ILScrollEventArgs e)
        {
            // Maps position to slider Y, using the up arrow's height as the track top, which
            // equals the track's Y when the track exists. Example: position 300 of 600 with span
            // 129 gives 65 + 14 = 79.
            double percent = (double)_curScroll / (double)_maxScroll;
            float step = (int)Math.Ceiling(_scrollSpan * percent) + _upArrow.Height;
            if (step > _scrollSpan + _upArrow.Height)
            {
                step = _scrollSpan + _upArrow.Height;
            }
            if (step < _upArrow.Height)
            {
                step = _upArrow.Height;
            }
            // An unchanged slider pixel returns before OnScroll, so there is no repaint and no
            // event.
            if (_moveBar.Y.Equals(step))
            {
                return;
            }
            _moveBar.Y = step;
            fromPos = true;
            OnScroll(e); //滚动条事件.
            fromPos = false;
        }

        // The Really Scroll Event
        // Calc the position that div value
        protected virtual void OnScroll(ILScrollEventArgs e)
        {
            if (!fromPos)
            {
                // Maps slider offset to position, rounding up. Example: Y 79, track top 14 and
                // span 129 give 65/129 ≈ 0.504, and 0.504 × 600 rounds up to 303. Only the top end
                // needs clamping because a drag never puts the slider above the track top.
                double percent = (_moveBar.Y - _midBar.Y) / (double)_scrollSpan;
                float scroll = (float)Math.Ceiling(_maxScroll * percent);
                if (scroll > _maxScroll)
                {
                    scroll = _maxScroll;
                }
                // An offset that maps to the current position returns without repainting or
                // raising the event.
                if (_curScroll == scroll)
                {
                    return;
                }
                e.NewValue = scroll;
                e.SetOldValue(_curScroll);
                _curScroll = scroll;
            }
            // The whole bar is repainted, because both the old and the new slider areas change.
            Invalidate();
            if (_asynchScroll)
            {
                _timer.Start();
            }
            else
            {
                DoScrollEvent();
            }
        }

        void DoScrollEvent()
        {
            // If a handler changed NewValue, that value goes through ScrollPostion. It is clamped
            // there and can raise ScrollEvent again, nested inside this call.
            if (ScrollEvent != null)
            {
                ScrollEvent(this, _scrollEventArgs);
                if (!_scrollEventArgs.NewValue.Equals(_curScroll))
                {
                    ScrollPostion = _scrollEventArgs.NewValue;
                }
            }
        }

        protected virtual void OnStyleColorChanged(EventArgs e)
        {
            // The same derivation as in the constructor, so the hover and pressed fills follow the
            // new style colour.
            _clrMouseDown = PaintHelper.GetColor(_clrStyle, -24, -24, -24);
            _clrMouseOver = PaintHelper.GetColor(_clrStyle, 24, 24, 24);
            Invalidate();
        }

        // Draw up arrow
        private void DrawUpArrow(Graphics g)
        {
            // The arrow outline uses half the inherited Radius.
            using (GraphicsPath gp = PaintHelper.CreateRoundPath(_upArrow,
                Radius / 2F, RoundStyle.All, true))
            {
                Color back = _clrStyle;
                // The pressed fill takes priority over hover, and hover over the plain style
                // colour.
                if (_clickUp)
                {
                    back = _clrMouseDown;
                }
                else if (_hoverUp)
                {
                    back = _clrMouseOver;
                }
                using (Brush back2 = new SolidBrush(back))
                {
                    g.FillPath(back2, gp);
                }
                // A white-to-transparent overlay at half alpha and 70° is laid over the solid
                // fill.
                using (LinearGradientBrush lgb1 = new LinearGradientBrush(
                    _upArrow, Color.FromArgb(128, Color.White), Color.Transparent, 70F))
                {
                    g.FillPath(lgb1, gp);
                }
                // The border colour comes from the hover colour, with a further +18 per channel.
                PaintHelper.DrawBorder(g, PaintHelper.GetColor(_clrMouseOver, 18, 18, 18),
                                gp, 1);
            }
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddLines(_upArrowPoints);
                Color front = Color.Black;
                // The glyph is drawn Silver only when the maximum is exactly 0, that is when
                // content height equals view height. Any other maximum, negative ones included,
                // keeps it Black.
                if (_maxScroll.Equals(0F))
                {
                    front = Color.Silver;
                }
                using (Brush fore = new SolidBrush(front))
                {
                    g.FillPath(fore, gp);
                }
            }
        }

        // Draw down arrow
        private void DrawDownArrow(Graphics g)
        {
            // Same layering as DrawUpArrow, driven by the down arrow's press and hover flags.
            using (GraphicsPath gp = PaintHelper.CreateRoundPath(_downArrow,
                Radius / 2F, RoundStyle.All, true))
            {
                Color back = _clrStyle;
                if (_clickDown)
                {
                    back = _clrMouseDown;
                }
                else if (_hoverDown)
                {
                    back = _clrMouseOver;
                }
                using (Brush back2 = new SolidBrush(back))
                {
                    g.FillPath(back2, gp);
                }
                using (LinearGradientBrush lgb1 = new LinearGradientBrush(
                    _downArrow, Color.FromArgb(128, Color.White), Color.Transparent, 70F))
                {
                    g.FillPath(lgb1, gp);
                }
                PaintHelper.DrawBorder(g, PaintHelper.GetColor(_clrMouseOver, 18, 18, 18),
                                gp, 1);
            }
            using (GraphicsPath gp = new GraphicsPath())
            {
                gp.AddLines(_downArrowPoints);
                Color front = Color.Black;
                // As for the up glyph: Silver only when the maximum is exactly 0.
                if (_maxScroll.Equals(0F))
                {
                    front = Color.Silver;
                }
                using (Brush fore = new SolidBrush(front))
                {
                    g.FillPath(fore, gp);
                }
            }
        }

        // Draw slider
        private void DrawMidBar(Graphics g)
        {
            // The slider isn't drawn when there is nothing to scroll or when it has no width or
            // height.
            if (_maxScroll <= 0 || _moveBar.Width <= 0 || _moveBar.Height <= 0)
            {
                return;
            }
            using (GraphicsPath gp = PaintHelper.CreateRoundPath(_moveBar,
                Radius / 2F, RoundStyle.All, true))
            {
                Color back = _clrStyle;
                if (_clickMid)
                {
                    back = _clrMouseDown;
                }
                else if (_hoverMid)
                {
                    back = _clrMouseOver;
                }
                using (Brush back2 = new SolidBrush(back))
                {
                    g.FillPath(back2, gp);
                }
                // The overlay angle is 0° here, so the sheen runs across the slider's width rather
                // than at 70° as on the arrows.
                using (LinearGradientBrush lgb1 = new LinearGradientBrush(
                    _moveBar, Color.FromArgb(128, Color.White), Color.Transparent, 0F))
                {
                    g.FillPath(lgb1, gp);
                }
                PaintHelper.DrawBorder(g, PaintHelper.GetColor(_clrMouseOver, 18, 18, 18),
                                gp, 1);
            }
        }

        static Rectangle ConvertRect(RectangleF rf)
        {
            // Positions are floored and sizes rounded up. Example: (1, 14.5, 18, 42.2) becomes (1,
            // 14, 18, 43).
            return new Rectangle((int)Math.Floor(rf.X), (int)Math.Floor(rf.Y),
                (int)Math.Ceiling(rf.Width), (int)Math.Ceiling(rf.Height));
        }

        #endregion
    }
}
