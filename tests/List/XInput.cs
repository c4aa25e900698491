using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Tests.List
{
    /// <summary>
    /// 经 XTEST 扩展向 Xvfb 送出真实的指针与按键事件（控件读的是 X 的指针位置和修饰键状态）。
    /// </summary>
    static class XInput
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XStringToKeysym(string name);
        [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, UIntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, UIntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, UIntPtr delay);

        static IntPtr s_display;

        static IntPtr Display
        {
            get
            {
                if (s_display == IntPtr.Zero) s_display = XOpenDisplay(IntPtr.Zero);
                return s_display;
            }
        }

        /// <summary>在屏幕左上角显示装有这些控件的窗体。</summary>
        public static Form Show(Size clientSize, params Control[] controls)
        {
            var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = clientSize };
            form.Controls.AddRange(controls);
            form.Show();
            form.Activate();
            Pump(300);
            return form;
        }

        /// <summary>处理消息约 ms 毫秒。</summary>
        public static void Pump(int ms = 120)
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

        /// <summary>在控件内的点单击左键；modifier 为按住的键（X keysym 名，如 "Control_L"）。
        /// 之后稍等，使下一次单击不被当作双击。</summary>
        public static void Click(Control c, int x, int y, string modifier = null)
        {
            if (modifier != null) Key(modifier, true);
            MoveTo(c, x, y);
            Button(true);
            Button(false);
            if (modifier != null) Key(modifier, false);
            Pump(SystemInformation.DoubleClickTime + 100);
        }

        /// <summary>按下或松开一个键（X keysym 名）。</summary>
        public static void Key(string keysym, bool press)
        {
            var code = XKeysymToKeycode(Display, XStringToKeysym(keysym));
            XTestFakeKeyEvent(Display, code, press, UIntPtr.Zero);
            XFlush(Display);
            Pump();
        }

        /// <summary>按一下一个键。</summary>
        public static void Key(string keysym)
        {
            Key(keysym, true);
            Key(keysym, false);
        }
    }
}
