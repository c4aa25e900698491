/*
 * Paints a button-style background into rect in up to four layers. First a four-stop linear
 * gradient derived from baseColor, then a half-transparent white highlight over the first part,
 * then an optional elliptical glass glow over the rest, and finally an optional two-line border.
 * Rounded and square styles follow the same steps, and the rounded case gets its paths from
 * PaintHelper.CreateRoundPath. The shorter overloads fill in roundWidth 8 and basePosition 0.45.
 */
#region Usings

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;

#endregion

namespace Simple.Forms.Drawing {
    /// <summary>
    ///     绘图工具类
    /// </summary>
    /// <remarks>
    ///     <strong>不要公开</strong>
    /// </remarks>
    internal class RenderHelper {
        /// <summary>
        /// Same clamping as PaintHelper.GetColor: each channel is the base value plus its delta,
        /// kept within 0..255.
        /// </summary>
        private static Color GetColor(Color colorBase, int a, int r, int g, int b) {
            var aBase = colorBase.A;
            var rBase = colorBase.R;
            var gBase = colorBase.G;
            var bBase = colorBase.B;
            if (a + aBase > 255) {
                a = 255;
            } else {
                a = Math.Max(0, a + aBase);
            }

            if (r + rBase > 255) {
                r = 255;
            } else {
                r = Math.Max(0, r + rBase);
            }

            if (g + gBase > 255) {
                g = 255;
            } else {
                g = Math.Max(0, g + gBase);
            }
            if (b + bBase > 255) {
                b = 255;
            } else {
                b = Math.Max(0, b + bBase);
            }
            return Color.FromArgb(a, r, g, b);
        }

        internal static void RenderBackgroundInternal(Graphics g, Rectangle rect, Color baseColor, Color borderColor, Color innerBorderColor, RoundStyle style, bool drawBorder, bool drawGlass, LinearGradientMode mode) {
            RenderBackgroundInternal(g, rect, baseColor, borderColor, innerBorderColor, style, 8, drawBorder, drawGlass, mode);
        }

        internal static void RenderBackgroundInternal(Graphics g, Rectangle rect, Color baseColor, Color borderColor, Color innerBorderColor, RoundStyle style, int roundWidth, bool drawBorder, bool drawGlass, LinearGradientMode mode) {
            RenderBackgroundInternal(g, rect, baseColor, borderColor, innerBorderColor, style, roundWidth, 0.45f, drawBorder, drawGlass, mode);
        }

        internal static void RenderBackgroundInternal(Graphics g, Rectangle rect, Color baseColor, Color borderColor, Color innerBorderColor, RoundStyle style, int roundWidth, float basePosition, bool drawBorder, bool drawGlass, LinearGradientMode mode) {
            // Shrinking by one leaves room for the border stroke, which GDI+ draws one pixel past
            // Width and Height for a rectangle.
            if (drawBorder) {
                rect.Width -= 1;
                rect.Height -= 1;
            }
            // InterpolationColors below overrides the two Transparent end colors given here.
            using (var brh = new LinearGradientBrush(rect, Color.Transparent, Color.Transparent, mode)) {
                // An alpha delta of 0 keeps baseColor's alpha. Example: base RGB (100, 150, 200)
                // gives edge stops of (135, 174, 209) and a second stop of (113, 158, 203).
                var sColor = new[] { GetColor(baseColor, 0, 35, 24, 9), GetColor(baseColor, 0, 13, 8, 3), baseColor, GetColor(baseColor, 0, 35, 24, 9) };
                // With basePosition 0.45 the gradient eases from the lighter edge color to the
                // second stop by 0.45, steps to baseColor by 0.50, then lightens again toward 1.
                // basePosition must stay at or below 0.95 to keep the stops ascending.
                var blend = new ColorBlend {
                    Positions = new[] { 0, basePosition, basePosition + 0.05f, 1f },
                    Colors = sColor
                };
                brh.InterpolationColors = blend;

                if (style != RoundStyle.None) {
                    //绘制圆角背景
                    using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, roundWidth, style, false)) {
                        g.FillPath(brh, path);
                    }

                    //绘制光圈
                    if (baseColor.A > 80) {
                        // The highlight is drawn only for colors with alpha above 80 and covers
                        // the first basePosition share of rect, truncated. Example: height 30 at
                        // 0.45 gives 13.
                        var rect2 = rect;
                        if (mode == LinearGradientMode.Vertical) {
                            rect2.Height = (int)(rect2.Height * basePosition);
                        } else {
                            rect2.Width = (int)(rect.Width * basePosition);
                        }
                        // Rounds only the highlight's two upper corners, whatever style is. The
                        // path is disposed in finally even if filling fails.
                        GraphicsPath path2 = PaintHelper.CreateRoundPath(rect2, roundWidth, RoundStyle.Top, false);
                        try {
                            using (var brushWhite = new SolidBrush(Color.FromArgb(128, 255, 255, 255))) {
                                g.FillPath(brushWhite, path2);
                            }
                        } finally {
                            path2.Dispose();
                        }
                    }

                    //绘制玻璃效果
                    if (drawGlass) {
                        // Same box as PaintHelper.GetGlassRect computes: the ellipse starts at
                        // basePosition and is centred on rect's far edge.
                        RectangleF glassRect = rect;
                        if (mode == LinearGradientMode.Vertical) {
                            glassRect.Y = rect.Y + rect.Height * basePosition;
                            glassRect.Height = (rect.Height - rect.Height * basePosition) * 2;
                        } else {
                            glassRect.X = rect.X + rect.Width * basePosition;
                            glassRect.Width = (rect.Width - rect.Width * basePosition) * 2;
                        }
                        // Centre alpha 170 fades to fully transparent at the edge. The square
                        // branch uses 200.
                        PaintHelper.DrawGlass(g, glassRect, 170, 0);
                    }

                    if (drawBorder) {
                        using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, roundWidth, style, false)) {
                            using (var pen = new Pen(borderColor)) {
                                g.DrawPath(pen, path);
                            }
                        }

                        // The inner border lies one pixel inside the outer one on every side.
                        rect.Inflate(-1, -1);
                        using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, roundWidth, style, false)) {
                            using (var pen = new Pen(innerBorderColor)) {
                                g.DrawPath(pen, path);
                            }
                        }
                    }
                } else {
                    // The square style fills the same gradient without a path.
                    g.FillRectangle(brh, rect);

                    //绘制光圈
                    if (baseColor.A > 80) {
                        var rect2 = rect;
                        if (mode == LinearGradientMode.Vertical) {
                            rect2.Height = (int)(rect2.Height * basePosition);
                        } else {
                            rect2.Width = (int)(rect.Width * basePosition);
                        }
                        using (var brushWhite = new SolidBrush(Color.FromArgb(128, 255, 255, 255))) {
                            g.FillRectangle(brushWhite, rect2);
                        }
                    }
                    //绘制玻璃效果
                    if (drawGlass) {
                        RectangleF glassRect = rect;
                        if (mode == LinearGradientMode.Vertical) {
                            glassRect.Y = rect.Y + rect.Height * basePosition;
                            glassRect.Height = (rect.Height - rect.Height * basePosition) * 2;
                        } else {
                            glassRect.X = rect.X + rect.Width * basePosition;
                            glassRect.Width = (rect.Width - rect.Width * basePosition) * 2;
                        }

                        PaintHelper.DrawGlass(g, glassRect, 200, 0);
                    }

                    if (drawBorder) {
                        using (var pen = new Pen(borderColor)) {
                            // The outer line is drawn first, then the inner line inset by one
                            // pixel on each side.
                            g.DrawRectangle(pen, rect);
                        }
                        rect.Inflate(-1, -1);
                        using (var pen = new Pen(innerBorderColor)) {
                            g.DrawRectangle(pen, rect);
                        }
                    }
                }
            }
        }
    }
}
