using System;
using System.Drawing;
using System.Windows.Forms;

namespace Simple.Forms
{
    /// <summary>
    /// 自绘外观的窗体：无系统边框，标题栏、图标、边框与控制框由 ILFormRenderer 按 ColorTable 绘制，
    /// 可拖动标题栏移动、拖动边缘改变大小（CanResize）
    /// </summary>
    public class ILForm : Form
    {
        #region 常量

        /// <summary>
        /// 标题栏高度
        /// </summary>
        private const int CAPTION_HEIGHT = 30;
        /// <summary>
        /// 可拖动改变大小的边缘宽度
        /// </summary>
        private const int GRIP_WIDTH = 4;
        /// <summary>
        /// 角上可同时拖动两边的范围
        /// </summary>
        private const int CORNER_SIZE = 8;
        /// <summary>
        /// 关闭按钮的尺寸
        /// </summary>
        private static readonly Size CloseBoxSize = new Size(38, 22);
        /// <summary>
        /// 最大化、最小化按钮的尺寸
        /// </summary>
        private static readonly Size BoxSize = new Size(28, 22);

        #endregion

        #region 字段

        private readonly ILFormColorTable _colorTable = new ILFormColorTable();
        /// <summary>
        /// 绘制窗口元素的绘制类
        /// </summary>
        private readonly ILFormRenderer _renderer = new ILFormDefaultRenderer();
        private bool _canResize = true;
        private Bitmap _iconImage;
        private Padding _iconMargin = Padding.Empty;
        private FormAutoStyle _autoStyle = FormAutoStyle.None;
        /// <summary>
        /// 窗口是否处于激活状态
        /// </summary>
        private bool _active;
        /// <summary>
        /// 鼠标悬停、按下的控制框
        /// </summary>
        private ControlBoxStyle? _hoverBox, _pressedBox;
        /// <summary>
        /// 正在拖动的边缘，None 表示没有在改变大小
        /// </summary>
        private AnchorStyles _sizing = AnchorStyles.None;
        /// <summary>
        /// 是否正在拖动标题栏
        /// </summary>
        private bool _moving;
        /// <summary>
        /// 按下鼠标时的屏幕位置与窗口位置
        /// </summary>
        private Point _downScreen;
        private Rectangle _downBounds;

        #endregion

        /// <summary>
        /// 初始化自绘窗体
        /// </summary>
        public ILForm()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            // 停靠的控件排在标题栏之下、边缘之内。
            Padding = new Padding(GRIP_WIDTH, CAPTION_HEIGHT, GRIP_WIDTH, GRIP_WIDTH);
            BackColor = _colorTable.BaseBack;
            _renderer.InitDcForm(this);
            UpdateRegion();
        }

        #region 属性

        /// <summary>
        /// 获取或设置程序的主窗体，MsgBox 借它确定界面线程，FormAutoStyle.FromMainWindow 借它的配色；
        /// 主窗体释放后自动清空
        /// </summary>
        public static ILForm MainWindow { get; set; }

        /// <summary>
        /// 获取窗体的配色表，设置 BackColor 时其 BaseBack 随之改变并重算其余颜色
        /// </summary>
        public ILFormColorTable ColorTable
        {
            get { return _colorTable; }
        }

        /// <summary>
        /// 获取或设置是否可拖动窗口边缘改变大小
        /// </summary>
        public bool CanResize
        {
            get { return _canResize; }
            set
            {
                _canResize = value;
                if (!value && _sizing != AnchorStyles.None)
                    _sizing = AnchorStyles.None;
            }
        }

        /// <summary>
        /// 获取或设置标题栏上的图标图片，为空时画窗体的 Icon
        /// </summary>
        public Bitmap IconImage
        {
            get { return _iconImage; }
            set
            {
                _iconImage = value;
                Invalidate(CaptionRectangle);
            }
        }

        /// <summary>
        /// 获取或设置标题栏图标的外边距
        /// </summary>
        public Padding IconMargin
        {
            get { return _iconMargin; }
            set
            {
                _iconMargin = value;
                Invalidate(CaptionRectangle);
            }
        }

        /// <summary>
        /// 获取或设置窗体样式的来源；FromMainWindow 时取主窗体的背景色（从而取其配色表）
        /// </summary>
        public FormAutoStyle AutoStyle
        {
            get { return _autoStyle; }
            set
            {
                _autoStyle = value;
                ILForm main = MainWindow;
                if (value == FormAutoStyle.FromMainWindow && main != null && main != this && !main.IsDisposed)
                    BackColor = main.BackColor;
            }
        }

        /// <summary>
        /// 标题栏区域（客户区坐标）
        /// </summary>
        internal Rectangle CaptionRectangle
        {
            get { return new Rectangle(0, 0, ClientSize.Width, CAPTION_HEIGHT); }
        }

        /// <summary>
        /// 全部控制框所占的区域，标题文字不进入此区域
        /// </summary>
        internal Rectangle ControlBoxBounds
        {
            get
            {
                Rectangle all = Rectangle.Empty;
                foreach (ControlBoxStyle style in new[] { ControlBoxStyle.Close, ControlBoxStyle.Maximize, ControlBoxStyle.Minimize })
                {
                    Rectangle r = GetBoxRect(style);
                    if (!r.IsEmpty)
                        all = all.IsEmpty ? r : Rectangle.Union(all, r);
                }
                return all;
            }
        }

        #endregion

        #region 控制框与边缘

        /// <summary>
        /// 控制框的位置：从右向左依次为关闭、最大化、最小化，未显示的返回空矩形
        /// </summary>
        private Rectangle GetBoxRect(ControlBoxStyle style)
        {
            if (!ControlBox)
                return Rectangle.Empty;
            int right = ClientSize.Width - 1;
            Rectangle r = new Rectangle(right - CloseBoxSize.Width, 1, CloseBoxSize.Width, CloseBoxSize.Height);
            if (style == ControlBoxStyle.Close)
                return r;
            if (MaximizeBox)
            {
                r = new Rectangle(r.X - BoxSize.Width, 1, BoxSize.Width, BoxSize.Height);
                if (style == ControlBoxStyle.Maximize)
                    return r;
            }
            else if (style == ControlBoxStyle.Maximize)
                return Rectangle.Empty;
            if (!MinimizeBox)
                return Rectangle.Empty;
            return new Rectangle(r.X - BoxSize.Width, 1, BoxSize.Width, BoxSize.Height);
        }

        /// <summary>
        /// 指定点下的控制框
        /// </summary>
        private ControlBoxStyle? BoxAt(Point p)
        {
            foreach (ControlBoxStyle style in new[] { ControlBoxStyle.Close, ControlBoxStyle.Maximize, ControlBoxStyle.Minimize })
            {
                if (GetBoxRect(style).Contains(p))
                    return style;
            }
            return null;
        }

        /// <summary>
        /// 指定点下可拖动的边缘（角上为两边），不可改变大小时为 None
        /// </summary>
        private AnchorStyles EdgeAt(Point p)
        {
            AnchorStyles edge = AnchorStyles.None;
            if (!_canResize || WindowState != FormWindowState.Normal)
                return edge;
            int w = ClientSize.Width, h = ClientSize.Height;
            bool nearLeft = p.X < CORNER_SIZE, nearRight = p.X >= w - CORNER_SIZE;
            bool nearTop = p.Y < CORNER_SIZE, nearBottom = p.Y >= h - CORNER_SIZE;
            if (p.X < GRIP_WIDTH || (nearLeft && (p.Y < GRIP_WIDTH || p.Y >= h - GRIP_WIDTH)))
                edge |= AnchorStyles.Left;
            if (p.X >= w - GRIP_WIDTH || (nearRight && (p.Y < GRIP_WIDTH || p.Y >= h - GRIP_WIDTH)))
                edge |= AnchorStyles.Right;
            if (p.Y < GRIP_WIDTH || (nearTop && (p.X < GRIP_WIDTH || p.X >= w - GRIP_WIDTH)))
                edge |= AnchorStyles.Top;
            if (p.Y >= h - GRIP_WIDTH || (nearBottom && (p.X < GRIP_WIDTH || p.X >= w - GRIP_WIDTH)))
                edge |= AnchorStyles.Bottom;
            return edge;
        }

        /// <summary>
        /// 边缘对应的光标
        /// </summary>
        private static Cursor EdgeCursor(AnchorStyles edge)
        {
            switch (edge)
            {
                case AnchorStyles.Left:
                case AnchorStyles.Right:
                    return Cursors.SizeWE;
                case AnchorStyles.Top:
                case AnchorStyles.Bottom:
                    return Cursors.SizeNS;
                case AnchorStyles.Top | AnchorStyles.Left:
                case AnchorStyles.Bottom | AnchorStyles.Right:
                    return Cursors.SizeNWSE;
                case AnchorStyles.Top | AnchorStyles.Right:
                case AnchorStyles.Bottom | AnchorStyles.Left:
                    return Cursors.SizeNESW;
            }
            return Cursors.Default;
        }

        /// <summary>
        /// 控制框的当前状态
        /// </summary>
        private ControlBoxState BoxState(ControlBoxStyle style)
        {
            if (_hoverBox != style)
                return ControlBoxState.Normal;
            return _pressedBox == style ? ControlBoxState.Pressed : ControlBoxState.Hover;
        }

        /// <summary>
        /// 执行控制框的操作
        /// </summary>
        private void DoBox(ControlBoxStyle style)
        {
            switch (style)
            {
                case ControlBoxStyle.Close:
                    Close();
                    break;
                case ControlBoxStyle.Maximize:
                    WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
                    break;
                case ControlBoxStyle.Minimize:
                    WindowState = FormWindowState.Minimized;
                    break;
            }
        }

        /// <summary>
        /// 按绘制类重建窗口区域
        /// </summary>
        private void UpdateRegion()
        {
            if (Width <= 0 || Height <= 0)
                return;
            Region old = Region;
            Region = _renderer.CreateRegion(this);
            if (old != null)
                old.Dispose();
        }

        #endregion

        #region 绘制

        /// <summary>
        /// 绘制背景
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            _renderer.DrawDcFormBackground(new ILFormBackgroundRenderEventArgs(this, e.Graphics, ClientRectangle));
        }

        /// <summary>
        /// 绘制标题栏、控制框与边框
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            _renderer.DrawDcFormCaption(new ILFormCaptionRenderEventArgs(this, g, CaptionRectangle, _active));
            foreach (ControlBoxStyle style in new[] { ControlBoxStyle.Close, ControlBoxStyle.Maximize, ControlBoxStyle.Minimize })
            {
                Rectangle r = GetBoxRect(style);
                if (!r.IsEmpty)
                    _renderer.DrawDcFormControlBox(new ILFormControlBoxRenderEventArgs(this, g, r, _active, style, BoxState(style)));
            }
            _renderer.DrawDcFormBorder(new ILFormBorderRenderEventArgs(this, g, ClientRectangle, _active));
        }

        #endregion

        #region 重写

        /// <summary>
        /// 背景色改变时重算配色表
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            _colorTable.BaseBack = BackColor;
            base.OnBackColorChanged(e);
            Invalidate();
        }

        /// <summary>
        /// 标题改变时重绘标题栏
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate(CaptionRectangle);
        }

        /// <summary>
        /// 激活
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            _active = true;
            Invalidate();
            base.OnActivated(e);
        }

        /// <summary>
        /// 失去激活
        /// </summary>
        protected override void OnDeactivate(EventArgs e)
        {
            _active = false;
            Invalidate();
            base.OnDeactivate(e);
        }

        /// <summary>
        /// 尺寸改变时重建窗口区域
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            UpdateRegion();
            base.OnSizeChanged(e);
        }

        /// <summary>
        /// 按下：控制框、边缘（改变大小）或标题栏（移动）
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left)
                return;
            _downScreen = MousePosition;
            _downBounds = Bounds;
            ControlBoxStyle? box = BoxAt(e.Location);
            if (box != null)
            {
                _pressedBox = _hoverBox = box;
                Invalidate(ControlBoxBounds);
                return;
            }
            _sizing = EdgeAt(e.Location);
            _moving = _sizing == AnchorStyles.None && e.Y < CAPTION_HEIGHT && WindowState == FormWindowState.Normal;
        }

        /// <summary>
        /// 移动：拖动窗口、改变大小或更新控制框的悬停
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point p = MousePosition;
            if (_moving)
            {
                Location = new Point(_downBounds.X + p.X - _downScreen.X, _downBounds.Y + p.Y - _downScreen.Y);
                return;
            }
            if (_sizing != AnchorStyles.None)
            {
                ResizeBy(p.X - _downScreen.X, p.Y - _downScreen.Y);
                return;
            }
            ControlBoxStyle? box = BoxAt(e.Location);
            if (box != _hoverBox)
            {
                _hoverBox = box;
                Invalidate(ControlBoxBounds);
            }
            Cursor cursor = box == null ? EdgeCursor(EdgeAt(e.Location)) : Cursors.Default;
            if (Cursor != cursor)
                Cursor = cursor;
        }

        /// <summary>
        /// 弹起：在按下的控制框上弹起时执行它
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            ControlBoxStyle? pressed = _pressedBox;
            _pressedBox = null;
            _moving = false;
            _sizing = AnchorStyles.None;
            if (pressed != null)
            {
                Invalidate(ControlBoxBounds);
                if (BoxAt(e.Location) == pressed)
                    DoBox(pressed.Value);
            }
        }

        /// <summary>
        /// 离开：清除悬停
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_hoverBox != null && _pressedBox == null)
            {
                _hoverBox = null;
                Invalidate(ControlBoxBounds);
            }
            if (_sizing == AnchorStyles.None && Cursor != Cursors.Default)
                Cursor = Cursors.Default;
        }

        /// <summary>
        /// 拖动边缘改变大小，不小于 MinimumSize 与标题栏所需
        /// </summary>
        private void ResizeBy(int dx, int dy)
        {
            Rectangle r = _downBounds;
            if ((_sizing & AnchorStyles.Left) != 0) { r.X += dx; r.Width -= dx; }
            if ((_sizing & AnchorStyles.Right) != 0) r.Width += dx;
            if ((_sizing & AnchorStyles.Top) != 0) { r.Y += dy; r.Height -= dy; }
            if ((_sizing & AnchorStyles.Bottom) != 0) r.Height += dy;
            int minW = Math.Max(MinimumSize.Width, CloseBoxSize.Width + 2 * BoxSize.Width + 2 * GRIP_WIDTH);
            int minH = Math.Max(MinimumSize.Height, CAPTION_HEIGHT + GRIP_WIDTH);
            if (r.Width < minW)
            {
                if ((_sizing & AnchorStyles.Left) != 0) r.X -= minW - r.Width;
                r.Width = minW;
            }
            if (r.Height < minH)
            {
                if ((_sizing & AnchorStyles.Top) != 0) r.Y -= minH - r.Height;
                r.Height = minH;
            }
            Bounds = r;
        }

        /// <summary>
        /// 释放：主窗体释放后不再作为 MainWindow
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && MainWindow == this)
                MainWindow = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
