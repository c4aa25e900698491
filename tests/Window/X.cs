using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Tests.Window
{
    /// <summary>
    /// 经 XTEST 扩展向 Xvfb 送出真实的指针事件（ILForm 拖动时读的是 X 的指针位置），并截取窗体图像。
    /// </summary>
    static class X
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XChangeProperty(IntPtr display, IntPtr w, IntPtr property, IntPtr type, int format, int mode, ref IntPtr data, int n);
        [DllImport("libX11.so.6")] static extern int XDeleteProperty(IntPtr display, IntPtr w, IntPtr property);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, UIntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, UIntPtr delay);

        static IntPtr s_display;

        static IntPtr Display
        {
            get
            {
                if (s_display == IntPtr.Zero) s_display = XOpenDisplay(IntPtr.Zero);
                return s_display;
            }
        }

        /// <summary>处理消息约 ms 毫秒。</summary>
        public static void Pump(int ms = 150)
        {
            var sw = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            } while (sw.ElapsedMilliseconds < ms);
        }

        /// <summary>把指针移到控件内的点（控件坐标）。</summary>
        public static void MoveTo(Control c, int x, int y)
        {
            var p = c.PointToScreen(new Point(x, y));
            XTestFakeMotionEvent(Display, -1, p.X, p.Y, UIntPtr.Zero);
            XFlush(Display);
            Pump();
        }

        /// <summary>按下或松开左键。</summary>
        public static void Button(bool press)
        {
            XTestFakeButtonEvent(Display, 1, press, UIntPtr.Zero);
            XFlush(Display);
            Pump();
        }

        /// <summary>在控件内的点单击左键，不给点时点中央。</summary>
        public static void Click(Control c, int x = -1, int y = -1)
        {
            MoveTo(c, x < 0 ? c.Width / 2 : x, y < 0 ? c.Height / 2 : y);
            Button(true);
            Button(false);
        }

        /// <summary>
        /// 代替窗口管理器（Xvfb 中没有）在根窗口上记下活动窗口（_NET_ACTIVE_WINDOW），Form.ActiveForm 由此读出；
        /// 给 null 时删去该记录。
        /// </summary>
        public static void Activate(Form f)
        {
            IntPtr root = XDefaultRootWindow(Display), atom = XInternAtom(Display, "_NET_ACTIVE_WINDOW", false), w = f == null ? IntPtr.Zero : f.Handle;
            if (f == null) XDeleteProperty(Display, root, atom);
            else XChangeProperty(Display, root, atom, (IntPtr)33 /* XA_WINDOW */, 32, 0, ref w, 1);
            XFlush(Display);
            Pump();
        }

        /// <summary>窗体当前外观的图像。</summary>
        public static Bitmap Snap(Control c)
        {
            var bmp = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
            return bmp;
        }
    }
}
