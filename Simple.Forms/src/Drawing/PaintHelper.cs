/*
 * Static drawing helpers: mouse-capture imports from User32, rounded-rectangle path builders in
 * integer and float forms, channel arithmetic and brightness tests on colors, a whole-bitmap
 * average color, and elliptical glass and border drawing, several of which RenderHelper calls. The
 * path builders return a new GraphicsPath that the caller owns and must dispose. The rectangle
 * overload of DrawBorder disposes the path it builds itself. No state is shared, and each method
 * works only on its arguments.
 */
#region Usings

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

#endregion

namespace Simple.Forms.Drawing {
    /// <summary>
    ///     绘图过程中的工具类, 该类并非Control.ControlPaint类
    /// </summary>
    public static class PaintHelper {
        /// <summary>
        ///     获取捕获鼠标的窗口句柄
        /// </summary>
        /// <returns>控件句柄, 失败则返回0值</returns>
        [DllImport("User32", EntryPoint = "GetCapture")]
        public static extern IntPtr GetCapture();

        /// <summary>
        ///     解除鼠标消息绑定
        /// </summary>
        /// <remarks>
        ///     调用函数会解除SetCapture或者SendMessage的鼠标消息绑定
        /// </remarks>
        /// <seealso cref="GetCapture" />
        [DllImport("User32", EntryPoint = "ReleaseCapture")]
        public static extern void ReleaseCapture();

        /// <summary>
        ///     创建一个圆角的路径
        /// </summary>
        /// <param name="rect">矩形大小</param>
        /// <param name="radius">圆角半径</param>
        /// <param name="style">哪几个边角做成圆角</param>
        /// <param name="correction">是否减去1个边单位</param>
        /// <returns>
        ///     圆角路径
        /// </returns>
        /// <remarks>
        ///     用于Region或者绘制的路径
        /// </remarks>
        public static GraphicsPath CreateRoundPath(Rectangle rect, int radius, RoundStyle style, bool correction = true) {
            // Arcs and lines go into one open figure. GraphicsPath joins each new segment to the
            // previous end point with a straight edge, and CloseFigure joins the last point back
            // to the start. Because of this, the cases trace the outline clockwise and add only
            // the corners and some sides, leaving the remaining sides to those joins.
            var path = new GraphicsPath();
            // With correction on, the far edges sit at Right - 1 and Bottom - 1, the last pixel
            // column and row inside rect, because Right and Bottom lie one past them.
            var correctionValue = correction ? 1 : 0;
            // A zero radius ignores style and gives a plain rectangle. Inflate(-1, -1) moves every
            // side in by one, so (0, 0, 100, 40) becomes (1, 1, 98, 38).
            if (radius == 0) {
                rect.Inflate(-correctionValue, -correctionValue);
                path.AddRectangle(rect);
            } else {
                switch (style) {
                // None ignores the radius, just as a zero radius does.
                case RoundStyle.None:
                    rect.Inflate(-correctionValue, -correctionValue);
                    path.AddRectangle(rect);
                    break;
                case RoundStyle.All:
                    // AddArc's width and height are both radius, so the drawn curve has a true
                    // radius of radius / 2. Example: rect (0, 0, 100, 40), radius 10, correction
                    // on: the corner squares start at x 0 and 89 and at y 0 and 29, so the outline
                    // reaches x 99 and y 39.
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90);
                    break;
                case RoundStyle.Left:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    // The join from the arc's end to the top of this line forms the square
                    // top-right corner, and the line then runs down the right side.
                    path.AddLine(rect.Right - correctionValue, rect.Y, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90);
                    break;
                case RoundStyle.Right:
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    // The left side runs from bottom to top. An automatic join from the
                    // bottom-right arc gives the bottom edge, and CloseFigure closes the top edge.
                    path.AddLine(rect.X, rect.Bottom - correctionValue, rect.X, rect.Y);
                    break;
                case RoundStyle.Top:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90); //左上
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90); //右上角

                    // Only the bottom edge is added here. The join down from the top-right arc
                    // forms the right side, and CloseFigure forms the left side.
                    path.AddLine(rect.Right - correctionValue, rect.Bottom - correctionValue, rect.X, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.TopLeft:
                    // One rounded corner only. The two lines give the right and bottom sides, and
                    // CloseFigure gives the left side.
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    path.AddLine(rect.Right - correctionValue, rect.Y, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    path.AddLine(rect.Right - correctionValue, rect.Bottom - correctionValue, rect.X, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.TopRight:
                    // Starts at the square bottom-left corner and climbs the left side, so this
                    // figure begins with a line rather than an arc.
                    path.AddLine(rect.X, rect.Bottom - correctionValue, rect.X, rect.Y);

                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90); //右上角
                    path.AddLine(rect.Right - correctionValue, rect.Bottom - correctionValue, rect.X, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.Bottom:
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90); //左下角

                    // The top edge runs left to right, and CloseFigure then closes down the right
                    // side to the first arc.
                    path.AddLine(rect.X, rect.Y, rect.Right - correctionValue, rect.Y);
                    break;
                case RoundStyle.BottomLeft:
                    // Starts at the rounded bottom-left corner. The join up to the top line forms
                    // the left side, and the two lines give the top and right sides.
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90); //左下角
                    path.AddLine(rect.X, rect.Y, rect.Right - correctionValue, rect.Y);
                    path.AddLine(rect.Right - correctionValue, rect.Y, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.BottomRight:
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);

                    path.AddLine(rect.X, rect.Bottom - correctionValue, rect.X, rect.Y);
                    path.AddLine(rect.X, rect.Y, rect.Right - correctionValue, rect.Y);
                    break;
                case RoundStyle.TopAndBottom:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90); //左上
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90); //右上角

                    path.AddLine(rect.Right - correctionValue, rect.Y + radius + correctionValue, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90); //左下角
                    break;
                }
            }
            // Closing the figure makes DrawPath stroke the last side too. FillPath treats an open
            // figure as closed anyway.
            path.CloseFigure();
            return path;
        }


        /// <summary>
        ///     创建一个圆角的路径
        /// </summary>
        /// <param name="rect">矩形大小</param>
        /// <param name="radius">圆角半径</param>
        /// <param name="style">哪几个边角做成圆角</param>
        /// <param name="correction">是否减去1个边单位</param>
        /// <returns>
        ///     圆角路径
        /// </returns>
        /// <remarks>
        ///     用于Region或者绘制的路径
        /// </remarks>
        public static GraphicsPath CreateRoundPath(RectangleF rect, float radius, RoundStyle style, bool correction = true) {
            // Float version of the method above, the same step for step. The correction stays one
            // whole unit, and radius == 0 is an exact float comparison.
            var path = new GraphicsPath();
            var correctionValue = correction ? 1 : 0;
            if (radius == 0) {
                rect.Inflate(-correctionValue, -correctionValue);
                path.AddRectangle(rect);
            } else {
                switch (style) {
                case RoundStyle.None:
                    rect.Inflate(-correctionValue, -correctionValue);
                    path.AddRectangle(rect);
                    break;
                case RoundStyle.All:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90);
                    break;
                case RoundStyle.Left:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    path.AddLine(rect.Right - correctionValue, rect.Y, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90);
                    break;
                case RoundStyle.Right:
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90);
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    path.AddLine(rect.X, rect.Bottom - correctionValue, rect.X, rect.Y);
                    break;
                case RoundStyle.Top:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90); //左上
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90); //右上角

                    path.AddLine(rect.Right - correctionValue, rect.Bottom - correctionValue, rect.X, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.TopLeft:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90);
                    path.AddLine(rect.Right - correctionValue, rect.Y, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    path.AddLine(rect.Right - correctionValue, rect.Bottom - correctionValue, rect.X, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.TopRight:
                    path.AddLine(rect.X, rect.Bottom - correctionValue, rect.X, rect.Y);

                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90); //右上角
                    path.AddLine(rect.Right - correctionValue, rect.Bottom - correctionValue, rect.X, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.Bottom:
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90); //左下角

                    path.AddLine(rect.X, rect.Y, rect.Right - correctionValue, rect.Y);
                    break;
                case RoundStyle.BottomLeft:
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90); //左下角
                    path.AddLine(rect.X, rect.Y, rect.Right - correctionValue, rect.Y);
                    path.AddLine(rect.Right - correctionValue, rect.Y, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    break;
                case RoundStyle.BottomRight:
                    path.AddArc(rect.Right - radius - correctionValue, rect.Bottom - radius - correctionValue, radius, radius, 0, 90);

                    path.AddLine(rect.X, rect.Bottom - correctionValue, rect.X, rect.Y);
                    path.AddLine(rect.X, rect.Y, rect.Right - correctionValue, rect.Y);
                    break;
                case RoundStyle.TopAndBottom:
                    path.AddArc(rect.X, rect.Y, radius, radius, 180, 90); //左上
                    path.AddArc(rect.Right - radius - correctionValue, rect.Y, radius, radius, 270, 90); //右上角

                    path.AddLine(rect.Right - correctionValue, rect.Y + radius + correctionValue, rect.Right - correctionValue, rect.Bottom - correctionValue);
                    path.AddArc(rect.X, rect.Bottom - radius - correctionValue, radius, radius, 90, 90); //左下角
                    break;
                }
            }
            path.CloseFigure();
            return path;
        }


        /// <summary>
        ///     获取一个Color
        /// </summary>
        /// <param name="colorBase">基准色</param>
        /// <param name="r">加或减R值</param>
        /// <param name="g">加或减G值</param>
        /// <param name="b">加或减B值</param>
        /// <returns></returns>
        public static Color GetColor(this Color colorBase, int r, int g, int b) {
            // Passes 255 as the alpha delta, and alpha is clamped to 255, so for any base color
            // the result is fully opaque.
            return GetColor(colorBase, 255, r, g, b);
        }

        /// <summary>
        ///     获取一个Color
        /// </summary>
        /// <param name="colorBase">基准色</param>
        /// <param name="a">加或减A值</param>
        /// <param name="r">加或减R值</param>
        /// <param name="g">加或减G值</param>
        /// <param name="b">加或减B值</param>
        /// <returns></returns>
        public static Color GetColor(Color colorBase, int a, int r, int g, int b) {
            var aBase = colorBase.A;
            var rBase = colorBase.R;
            var gBase = colorBase.G;
            var bBase = colorBase.B;

            // Each channel is the base value plus its delta, clamped to 0..255. Example: base
            // (255, 200, 100, 10) with r = 35 and b = -20 gives R 235 and B 0, because 10 - 20 =
            // -10 is raised to 0.
            if (a + aBase > 255) {
                a = 255;
            } else {
                a = Math.Max(a + aBase, 0);
            }

            if (r + rBase > 255) {
                r = 255;
            } else {
                r = Math.Max(r + rBase, 0);
            }

            if (g + gBase > 255) {
                g = 255;
            } else {
                g = Math.Max(g + gBase, 0);
            }
            if (b + bBase > 255) {
                b = 255;
            } else {
                b = Math.Max(b + bBase, 0);
            }
            return Color.FromArgb(a, r, g, b);
        }

        /// <summary>
        ///     判断某个颜色是否为暗色
        /// </summary>
        /// <param name="c">颜色</param>
        /// <returns>判断是否为暗色</returns>
        /// <remarks>
        ///     暗色分为真暗和假暗
        ///     如<code>Color.DarkRed, Color.DarkGreen</code>为真暗色
        ///     如:<code>Color.Red, Color.Brown</code>为假暗色
        ///     返回值为了真暗色, 不含假暗色
        /// </remarks>
        public static bool IsDark(this Color c) {
            // True when at least two of R, G and B are 100 or less. The first test needs the
            // smaller of R and G to be low, and the second needs another channel low as well.
            // DarkRed (139, 0, 0) counts as dark. (200, 150, 50) does not, because its lower value
            // of R and G is 150.
            return (Math.Min(c.R, c.G) <= 100 && Math.Min(Math.Max(c.R, c.G), c.B) <= 100);
        }

        /// <summary>
        ///     获取颜色的平均亮度
        /// </summary>
        /// <param name="c">颜色</param>
        /// <returns></returns>
        public static byte GetColorAverage(Color c) {
            // Rounds the mean up and ignores alpha. Example: (10, 20, 31) sums to 61, and 61 / 3 =
            // 20.33 gives 21. The result never exceeds 255.
            return (byte)Math.Ceiling((c.R + c.G + c.B) / 3d);
        }

        /// <summary>
        ///     获取图片颜色
        /// </summary>
        /// <param name="bm">图片</param>
        /// <returns></returns>
        public static Color GetImageColor(Bitmap bm) {
            var width = bm.Width;
            var height = bm.Height;
            // Alpha is averaged along with the color channels, and every pixel is read with
            // GetPixel.
            var pixCount = width * height;
            // Sums are long because 255 times the pixel count passes int.MaxValue after about 8.4
            // million pixels.
            var r = 0L;
            var g = 0L;
            var b = 0L;
            var a = 0L;
            var p = Color.Empty;
            for (var w = 0; w < width; w++) {
                for (var h = 0; h < height; h++) {
                    p = bm.GetPixel(w, h);
                    r += p.R;
                    g += p.G;
                    b += p.B;
                    a += p.A;
                }
            }
            // Integer division truncates each average toward zero.
            r = r / pixCount;
            g = g / pixCount;
            b = b / pixCount;
            a = a / pixCount;
            return Color.FromArgb((int)a, (int)r, (int)g, (int)b);
        }

        #region 内部方法

        /// <summary>
        /// Places an ellipse box that starts basePos of the way along rect and is twice as long as
        /// the remaining part, so its centre lies on rect's far edge. Example: vertical mode, rect
        /// (0, 0, 100, 40), basePos 0.45 gives Y 18 and height 44, spanning 18 to 62 with its
        /// centre at 40.
        /// </summary>
        internal static RectangleF GetGlassRect(Rectangle rect, float basePos, LinearGradientMode mode) {
            RectangleF glassRect = rect;
            if (mode == LinearGradientMode.Vertical) {
                glassRect.Y = rect.Y + rect.Height * basePos;
                glassRect.Height = (rect.Height - rect.Height * basePos) * 2;
            } else {
                glassRect.X = rect.X + rect.Width * basePos;
                glassRect.Width = (rect.Width - rect.Width * basePos) * 2;
            }
            return glassRect;
        }

        /// <summary>
        /// Same as the overload below, with white as the glass color.
        /// </summary>
        internal static void DrawGlass(Graphics g, RectangleF glassRect, int alphaCenter, int alphaSurround) {
            DrawGlass(g, glassRect, Color.White, alphaCenter, alphaSurround);
        }

        internal static void DrawGlass(Graphics g, RectangleF glassRect, Color glassColor, int alphaCenter, int alphaSurround) {
            //自动清理非托管资源
            using (var gPath = new GraphicsPath()) {
                gPath.AddEllipse(glassRect);
                using (var brhGlass = new PathGradientBrush(gPath)) {
                    // The brush fades from alphaCenter at the ellipse's centre to alphaSurround at
                    // its edge, both in glassColor's RGB.
                    brhGlass.CenterColor = Color.FromArgb(alphaCenter, glassColor);
                    brhGlass.SurroundColors = new[] { Color.FromArgb(alphaSurround, glassColor) };
                    // Sets the gradient centre explicitly to the middle of the box.
                    brhGlass.CenterPoint = new PointF(glassRect.X + glassRect.Width / 2, glassRect.Y + glassRect.Height / 2);
                    g.FillPath(brhGlass, gPath);
                }
            }
        }

        /// <summary>
        /// The pen width is borderWidth, and the pen is disposed after the single DrawPath call.
        /// The path stays owned by the caller.
        /// </summary>
        public static void DrawBorder(Graphics g, Color borderColor, GraphicsPath path, int borderWidth) {
            using (var penBorder = new Pen(borderColor, borderWidth)) {
                g.DrawPath(penBorder, path);
            }
        }

        public static void DrawBorder(Graphics g, Color borderColor, Rectangle rect, int borderWidth, int radius = 5, RoundStyle roundStyle = RoundStyle.All) {
            // The path uses the default correction, so its far edges lie at Right - 1 and Bottom -
            // 1. It is disposed after drawing.
            using (GraphicsPath path = CreateRoundPath(rect, radius, roundStyle)) {
                DrawBorder(g, borderColor, path, borderWidth);
            }
        }

        #endregion
    }
}
