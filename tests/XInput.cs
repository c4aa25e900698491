/*
 * Drives Windows Forms under an X server by opening one display connection on first use and
 * keeping it for the process. Pointer, button and key events go through the XTEST extension, and
 * the message loop is pumped after each one so the forms handle the input before the next step.
 * Show, Snap and Inked display forms and sample their pixels. WhileShown runs checks inside a
 * modal MsgBox from a timer, Click spaces clicks apart so they are not taken as double-clicks, and
 * Activate sets the root window's active-window property.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Simple.Forms;

namespace Tests
{
    /// <summary>
    /// 在 Xvfb 中显示窗体、截取控件图像，并经 XTEST 扩展送出真实的鼠标与键盘输入（控件读的是 X 的指针位置与按键状态）。
    /// </summary>
    static class XInput
    {
        [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport("libX11.so.6")] static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XStringToKeysym(string name);
        [DllImport("libX11.so.6")] static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
        [DllImport("libX11.so.6")] static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] static extern int XChangeProperty(IntPtr display, IntPtr w, IntPtr property, IntPtr type, int format, int mode, ref IntPtr data, int n);
        [DllImport("libX11.so.6")] static extern int XDeleteProperty(IntPtr display, IntPtr w, IntPtr property);
        [DllImport("libXtst.so.6")] static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, UIntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool press, UIntPtr delay);
        [DllImport("libXtst.so.6")] static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool press, UIntPtr delay);

        /// <summary>
        /// The display connection is opened on first use through Display, never closed, and shared
        /// by every call.
        /// </summary>
        static IntPtr s_display;

        static IntPtr Display
        {
            get
            {
                // A null display name makes XOpenDisplay use the DISPLAY environment variable.
                if (s_display == IntPtr.Zero) s_display = XOpenDisplay(IntPtr.Zero);
                return s_display;
            }
        }

        /// <summary>在屏幕左上角显示一个装有这些控件的窗体，指针停在其右下角。</summary>
        public static Form Show(Size clientSize, params Control[] controls)
        {
            var form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0), ClientSize = clientSize };
            form.Controls.AddRange(controls);
            form.Show();
            form.Activate();
            Pump(300);
            // 没有窗口管理器时键盘输入跟着指针走，故指针先停在窗体右下角（不压在被测控件上）。
            MoveTo(form, clientSize.Width - 2, clientSize.Height - 2);
            return form;
        }

        /// <summary>处理消息约 ms 毫秒。</summary>
        public static void Pump(int ms = 150)
        {
            // DoEvents runs at least once, even for 0 or a negative ms, with a 10 ms sleep between
            // rounds, so the total time is at least ms and may run over.
            var sw = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            } while (sw.ElapsedMilliseconds < ms);
        }

        /// <summary>调用 show 弹出 MsgBox；对话框显示后在界面线程上执行 act（在其中点按钮关闭它），返回 show 的结果。</summary>
        public static T WhileShown<T>(Func<T> show, Action<MsgBox> act)
        {
            Exception failure = null;
            // A Windows Forms timer ticks on the UI thread inside the modal loop that show starts,
            // which is how act can run while show has not yet returned.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                // The timer ticks every 200 ms until a visible MsgBox exists, then stops so that
                // act runs only once.
                MsgBox box = Application.OpenForms.OfType<MsgBox>().FirstOrDefault(f => f.Visible);
                if (box == null)
                    return;
                timer.Stop();
                Pump(200);
                // A failed check hides the box so the modal call returns, and the failure is
                // rethrown after show ends.
                try { act(box); }
                catch (Exception ex) { failure = ex; box.Hide(); }
            };
            timer.Start();
            T result;
            try { result = show(); }
            finally { timer.Dispose(); }
            if (failure != null)
                throw new Exception("对话框中的检查失败：" + failure.Message, failure);
            return result;
        }

        /// <summary>控件当前外观的图像。</summary>
        public static Bitmap Snap(Control c)
        {
            // Image coordinates are the control's own, with (0,0) at its top-left corner.
            var bmp = new Bitmap(c.Width, c.Height);
            c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
            return bmp;
        }

        /// <summary>控件从 (left, top) 到右下角的部分画有暗色（文字）像素。</summary>
        public static bool Inked(Control c, int left, int top)
        {
            var bmp = Snap(c);
            // Scans every pixel from (left, top) to the bottom-right corner and returns true at
            // the first one with brightness under 0.3; an empty area returns false.
            for (int x = left; x < c.Width; x++)
                for (int y = top; y < c.Height; y++)
                    if (bmp.GetPixel(x, y).GetBrightness() < 0.3f) return true;
            return false;
        }

        /// <summary>把指针移到控件内的点（控件坐标）。</summary>
        public static void MoveTo(Control c, int x, int y)
        {
            var p = c.PointToScreen(new Point(x, y));
            // Screen -1 means the current screen, and the position is in screen coordinates from
            // PointToScreen.
            XTestFakeMotionEvent(Display, -1, p.X, p.Y, UIntPtr.Zero);
            // The flush sends the request at once, and Pump lets the form handle the resulting
            // events before MoveTo returns.
            XFlush(Display);
            Pump();
        }

        /// <summary>按下或松开左键。</summary>
        public static void Button(bool press)
        {
            // Button 1 is the left button.
            XTestFakeButtonEvent(Display, 1, press, UIntPtr.Zero);
            XFlush(Display);
            Pump();
        }

        static readonly Stopwatch s_sinceClick = new Stopwatch();

        /// <summary>在控件内的点单击左键，不给点时点中央；modifier 为按住的键（X keysym 名，如 "Control_L"）。
        /// 离上一次单击太近时先稍等，使这次单击不被当作双击。</summary>
        public static void Click(Control c, int x = -1, int y = -1, string modifier = null)
        {
            // Waits DoubleClickTime plus 100 ms, minus the time since the last click; for example,
            // with 500 ms and 200 ms elapsed it pumps 400 ms, and past 600 ms Pump still runs a
            // single round.
            if (s_sinceClick.IsRunning) Pump(SystemInformation.DoubleClickTime + 100 - (int)Math.Min(s_sinceClick.ElapsedMilliseconds, int.MaxValue));
            // The modifier key stays down across the move and both button events, and is released
            // afterwards.
            if (modifier != null) Key(modifier, true);
            MoveTo(c, x < 0 ? c.Width / 2 : x, y < 0 ? c.Height / 2 : y);
            Button(true);
            Button(false);
            if (modifier != null) Key(modifier, false);
            // The stopwatch restarts after each click, so the next Click measures from here.
            s_sinceClick.Restart();
        }

        /// <summary>按下或松开一个键（X keysym 名，如 "a"、"5"、"Tab"）。</summary>
        public static void Key(string keysym, bool press)
        {
            // Turns the keysym name into a keycode for the current keyboard mapping.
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

        /// <summary>
        /// 代替窗口管理器（Xvfb 中没有）在根窗口上记下活动窗口（_NET_ACTIVE_WINDOW），Form.ActiveForm 由此读出；
        /// 给 null 时删去该记录。
        /// </summary>
        public static void Activate(Form f)
        {
            // The window handle is taken only when f is not null.
            IntPtr root = XDefaultRootWindow(Display), atom = XInternAtom(Display, "_NET_ACTIVE_WINDOW", false), w = f == null ? IntPtr.Zero : f.Handle;
            if (f == null) XDeleteProperty(Display, root, atom);
            else XChangeProperty(Display, root, atom, (IntPtr)33 /* XA_WINDOW */, 32, 0, ref w, 1);
            XFlush(Display);
            Pump();
        }

        /// <summary>两色各通道相差不超过 tol。</summary>
        public static bool Near(Color a, Color b, int tol = 24)
        {
            // Compares R, G and B only and ignores alpha; for example, (100,100,100) and
            // (120,90,124) are near with tol 24.
            return Math.Abs(a.R - b.R) <= tol && Math.Abs(a.G - b.G) <= tol && Math.Abs(a.B - b.B) <= tol;
        }
    }
}
