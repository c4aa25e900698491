/*
 * Shows a borderless, semi-transparent form holding a snapshot of a group of list items, placed
 * around a mouse position. SetViewItems sizes one shared static instance to the items' bounding
 * box and renders them into a cached bitmap, which OnPaint draws. ShowView centers the form on the
 * given point and HideView disposes the bitmap and hides the form. SetViewItems should run before
 * ShowView, because the centering uses the size it stores.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Simple.Forms
{
    public partial class SItemDragView : Form
    {
        private static SItemDragView _this;
        private static ILListItem[] _items;
        private static int _minX;
        private static int _minY;
        private static int _sizeW;
        private static int _sizeH;
        private static Bitmap _itemsBitmap;

        public static int ViewWidth { get { return _this.Width; } }
        public static int ViewHeight { get { return _this.Height; } }

        public SItemDragView()
        {
            InitializeComponent();
        }

        static SItemDragView()
        {
            _this = new SItemDragView();
        }

        public static void SetViewItems(ILListItem[] items)
        {
            // Null or empty input keeps the previous snapshot and size.
            if (items != null && items.Length > 0)
            {
                _items = items;
                // For example, items spanning x 10..60 and 40..90 give _minX 10 and _sizeW 80.
                _minX = _items.Min(i => i.Location.X);
                _minY = _items.Min(i => i.Location.Y);
                _sizeW = _items.Max(i => i.Right) - _minX;
                _sizeH = _items.Max(i => i.Bottom) - _minY;
                _this.ClientSize = new Size(_sizeW, _sizeH);
                if (_itemsBitmap != null)
                {
                    _itemsBitmap.Dispose();
                    _itemsBitmap = null;
                }
                _itemsBitmap = new Bitmap(_this.Width, _this.Height);
                foreach (var item in _items)
                {
                    var rect = item.ClientRectangle;
                    // Offsets each item by its position relative to the box's top-left corner, so
                    // the items keep their layout inside the bitmap.
                    rect.Offset(item.Left - _minX, item.Top - _minY);
                    item.DrawToBitmap(_itemsBitmap, rect);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            if (_itemsBitmap != null)
            {
                e.Graphics.DrawImage(_itemsBitmap, Point.Empty);
            }
        }

        public static void ShowView(Point mousePos)
        {
            var pos = mousePos;
            // With a stored size of 80x40, the form's corner lands 40 left of and 20 above the
            // point.
            pos.Offset(-(_sizeW / 2), -(_sizeH / 2));

            _this.Location = pos;
            if (!_this.Visible)
            {
                // Set only when the form is being shown, so the owner is whichever form is active
                // at that moment.
                _this.Owner = Form.ActiveForm;
                _this.Show();
            }
        }
        public static void HideView()
        {
            _items = null;
            _minX = _minY = 0;
            if (_itemsBitmap != null)
            {
                _itemsBitmap.Dispose();
                _itemsBitmap = null;
            }
            if (_this.Visible)
            {
                _this.Hide();
            }
        }
    }
}
