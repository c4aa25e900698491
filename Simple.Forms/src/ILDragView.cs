/*
 * Shows a snapshot of a set of list items in a single shared, borderless, semi-transparent window
 * while they are dragged. SetViewItems sizes the window to the items' bounding box and renders
 * each item into a bitmap, which OnPaint draws. ShowView centers the window on the cursor, and
 * HideView clears the state and hides it. SetViewItems should run before ShowView so the centering
 * uses the current size.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Simple.Forms {
    public class ILDragView : System.Windows.Forms.Form {
        /// <summary>
        /// The one instance, created by the static constructor; every static member acts on it.
        /// </summary>
        private static ILDragView _this;
        private static ILListItem[] _items;
        /// <summary>
        /// Bounding box of the items in their own coordinates: origin and size.
        /// </summary>
        private static int _minX, _minY, _sizeW, _sizeH;
        private static Bitmap _itemsBitmap;
        private System.ComponentModel.IContainer components;

        public static int ViewWidth { get { return _this.Width; } }
        public static int ViewHeight { get { return _this.Height; } }

        public ILDragView() {
            this.InitializeComponent();
        }

        static ILDragView() {
            _this = new ILDragView();
        }

        public static void SetViewItems(ILListItem[] items) {
            // A null or empty array leaves the previous items and bitmap in place.
            if(items != null && items.Length > 0) {
                _items = items;
                _minX = _items.Min(i => i.Location.X);
                _minY = _items.Min(i => i.Location.Y);
                // Example: items spanning X 10–50 and 40–90 give _minX 10 and _sizeW 80.
                _sizeW = _items.Max(i => i.Right) - _minX;
                _sizeH = _items.Max(i => i.Bottom) - _minY;
                _this.ClientSize = new Size(_sizeW, _sizeH);

                if(_itemsBitmap != null) {
                    _itemsBitmap.Dispose();
                    _itemsBitmap = null;
                }
                _itemsBitmap = new Bitmap(_this.Width, _this.Height);
                foreach(var item in _items) {
                    Rectangle r = item.ClientRectangle;
                    // Shifts each item so the box's top-left corner lands at 0,0 in the bitmap.
                    r.Offset(item.Left - _minX, item.Top - _minY);
                    item.DrawToBitmap(_itemsBitmap, r);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);

            if(_itemsBitmap != null)
                e.Graphics.DrawImage(_itemsBitmap, Point.Empty);
        }

        public static void ShowView(Point mousePos) {
            Point location = mousePos;
            // Before any SetViewItems the sizes are 0, so the window's corner sits at the cursor.
            location.Offset(-(_sizeW / 2), -(_sizeH / 2));
            _this.Location = location;
            if(!_this.Visible) {
                _this.Owner = Form.ActiveForm;
                _this.Show();
            }
        }

        public static void HideView() {
            // _sizeW and _sizeH are kept, so a later ShowView still centers with the last size.
            _items = null;
            _minX = _minY = 0;
            if(_itemsBitmap != null) {
                _itemsBitmap.Dispose();
                _itemsBitmap = null;
            }
            if(_this.Visible)
                _this.Hide();
        }

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The white back color equals TransparencyKey, so areas the item drawings leave white
        /// become see-through.
        /// </summary>
        private void InitializeComponent() {
            this.SuspendLayout();
            // 
            // ILDragView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(66, 66);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ILDragView";
            this.Opacity = 0.6;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "ILDragView";
            this.TransparencyKey = System.Drawing.Color.White;
            this.ResumeLayout(false);

        }
    }
}
