/*
 * Paints a gradient background with optional white shine, glass and double border onto a Graphics.
 * The two shorter overloads fill in defaults (corner size 8, then split 0.45) and forward to the
 * full overload, which does all the work. GetColor derives the lighter gradient tints from the
 * base colour. The full overload shrinks the rect when a border is wanted, builds a four-stop
 * brush, then takes a rounded branch (paths from Drawing.PaintHelper.CreateRoundPath) or a square
 * branch. Each branch draws fill, shine, glass and outer then inner border in that order, so each
 * layer paints over the previous one.
 */
using System.Drawing.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;

namespace Simple.Forms
{

    /// <summary>
    /// Every member is static, so callers use the class without an instance.
    /// </summary>
    internal class RenderHelper
    {
        #region Private Methods

        /// <summary>
        /// Adds signed offsets to each channel and clamps the result to 0..255, e.g. R 240 + 35
        /// gives 255.
        /// </summary>
        private static Color GetColor(Color colorBase, int a, int r, int g, int b)
        {
            int colorA = colorBase.A;
            int colorR = colorBase.R;
            int colorG = colorBase.G;
            int colorB = colorBase.B;

            // Callers in this file always pass 0 for alpha, so A passes through unchanged; a
            // negative offset such as R 20 - 35 would give Max(0, -15) = 0.
            if ((a + colorA) > 255)
                a = 255;
            else
                a = System.Math.Max(0, (a + colorA));

            if ((r + colorR) > 255)
                r = 255;
            else
                r = System.Math.Max(0, (r + colorR));

            if ((g + colorG) > 255)
                g = 255;
            else
                g = System.Math.Max(0, (g + colorG));

            if ((b + colorB) > 255)
                b = 255;
            else
                b = System.Math.Max(0, (b + colorB));

            // Color.FromArgb throws for any channel outside 0..255, so the clamping above must
            // stay in place.
            return Color.FromArgb(a, r, g, b);
        }
        #endregion
        #region Background

        internal static void RenderBackgroundInternal(Graphics g, Rectangle rect, Color baseColor, Color borderColor, Color innerBorderColor, RoundStyle style, bool drawBorder, bool drawGlass, LinearGradientMode mode)
        {

            // Defaults to a corner radius of 8.
            RenderBackgroundInternal(g, rect, baseColor, borderColor, innerBorderColor, style, 8, drawBorder, drawGlass, mode);
        }

        internal static void RenderBackgroundInternal(Graphics g, Rectangle rect, Color baseColor, Color borderColor, Color innerBorderColor, RoundStyle style, int roundWidth, bool drawBorder, bool drawGlass, LinearGradientMode mode)
        {

            // Defaults to placing the gradient's base colour at 45% of the length.
            RenderBackgroundInternal(g, rect, baseColor, borderColor, innerBorderColor, style, roundWidth, 0.45f, drawBorder, drawGlass, mode);
        }



        /// <summary>
        /// Paints a four-stop gradient: light ends with the base colour just past basePosition,
        /// then an optional shine, glass and a double border.
        /// </summary>
        internal static void RenderBackgroundInternal(Graphics g, Rectangle rect, Color baseColor, Color borderColor, Color innerBorderColor, RoundStyle style, int roundWidth, float basePosition, bool drawBorder, bool drawGlass, LinearGradientMode mode)
        {

            if (drawBorder)
            {
                // Shrinks the rect by one pixel so the outer border's right and bottom edges stay
                // inside the bounds.
                rect.Width -= 1;
                rect.Height -= 1;
            }

            // A rect with zero width or height makes this constructor throw. The two Transparent
            // colours are only placeholders that InterpolationColors replaces.
            using (LinearGradientBrush brush = new LinearGradientBrush(rect, Color.Transparent, Color.Transparent, mode))
            {

                // For a base of (100, 150, 200) the stops become (135, 174, 209), (113, 158, 203),
                // the base itself, and (135, 174, 209) again, so both ends share the same tint.
                Color[] colors = new Color[]{
                                                GetColor(baseColor, 0, 35, 24, 9),
                                                GetColor(baseColor, 0, 13, 8, 3),
                                                baseColor,
                                                GetColor(baseColor, 0, 35, 24, 9),
                                            };


                ColorBlend blend = new ColorBlend();
                // The positions must rise from 0 to 1, so basePosition has to stay at or below
                // 0.95.
                blend.Positions = new float[] { 0.0f, basePosition, basePosition + 0.05f, 1.0f };
                blend.Colors = colors;
                // Assigning the blend overrides the start and end colours given to the
                // constructor.
                brush.InterpolationColors = blend;

                // None selects the square branch, which uses FillRectangle and DrawRectangle
                // instead of paths.
                if (style != RoundStyle.None)
                {
                    using (System.Drawing.Drawing2D.GraphicsPath path = Drawing.PaintHelper.CreateRoundPath(rect, roundWidth, style, false))
                    {
                        g.FillPath(brush, path);
                    }
                    // The white shine is skipped for mostly transparent base colours, where it
                    // would swamp the fill.
                    if (baseColor.A > 80)
                    {
                        Rectangle r = rect;
                        if (mode == LinearGradientMode.Vertical)
                        {
                            // With a height of 40 and 0.45 the band is (int)18.0 = 18 pixels; the
                            // cast truncates, so 0.45 of 41 also gives 18.
                            r.Height = (int)(r.Height * basePosition);
                        }
                        else
                        {
                            // Every mode other than Vertical lands here, so the diagonal modes
                            // also shrink the width rather than the height.
                            r.Width = (int)(rect.Width * basePosition);
                        }
                        // The band is rounded only on its top corners, so its lower edge stays
                        // square where it meets the rest of the fill.
                        using (System.Drawing.Drawing2D.GraphicsPath path = Drawing.PaintHelper.CreateRoundPath(r, roundWidth, RoundStyle.Top, false))
                        using (SolidBrush shine = new SolidBrush(Color.FromArgb(128, 255, 255, 255)))
                        {
                            g.FillPath(shine, path);
                        }
                    }

                    if (drawGlass)
                    {
                        // With Y 0, height 40 and 0.45, the glass rect gets Y 18 and height (40 -
                        // 18) * 2 = 44.
                        RectangleF r = rect;
                        if (mode == LinearGradientMode.Vertical)
                        {
                            r.Y = rect.Y + (rect.Height * basePosition);
                            // The glass rect starts at the split and is twice the remaining
                            // length, so only its upper half falls inside the background.
                            r.Height = (rect.Height - rect.Height * basePosition) * 2;
                        }
                        else
                        {
                            r.X = rect.X + (rect.Width * basePosition);
                            r.Width = (rect.Width - rect.Width * basePosition) * 2;
                        }
                        // This rounded branch passes 170, while the square branch below passes 200
                        // for the same argument.
                        Drawing.PaintHelper.DrawGlass(g, r, 170, 0);
                    }
                    // The borders come last so they sit on top of the fill, shine and glass.
                    if (drawBorder)
                    {
                        using (System.Drawing.Drawing2D.GraphicsPath path = Drawing.PaintHelper.CreateRoundPath(rect, roundWidth, style, false))
                        using (Pen p = new Pen(borderColor))
                        {
                            g.DrawPath(p, path);
                        }
                        // The inner border sits one pixel inside the outer border.
                        rect.Inflate(-1, -1);
                        // The inner path is rebuilt from the shrunk rect with the same roundWidth
                        // and style.
                        using (System.Drawing.Drawing2D.GraphicsPath path = Drawing.PaintHelper.CreateRoundPath(rect, roundWidth, style, false))
                        using (Pen p = new Pen(innerBorderColor))
                        {
                            g.DrawPath(p, path);
                        }
                    }
                }
                else
                {
                    // The gradient brush is shared by both branches; only the shape used to fill
                    // with it differs.
                    g.FillRectangle(brush, rect);

                    if (baseColor.A > 80)
                    {
                        Rectangle r = rect;
                        if (mode == LinearGradientMode.Vertical)
                        {
                            r.Height = (int)(r.Height * basePosition);
                        }
                        else
                        {
                            r.Width = (int)(rect.Width * basePosition);
                        }
                        using (SolidBrush shine = new SolidBrush(Color.FromArgb(128, 255, 255, 255)))
                        {
                            // In this branch the shine is a plain rectangle with square corners.
                            g.FillRectangle(shine, r);
                        }
                    }

                    if (drawGlass)
                    {
                        RectangleF r = rect;
                        if (mode == LinearGradientMode.Vertical)
                        {
                            r.Y = rect.Y + (rect.Height * basePosition);
                            r.Height = (rect.Height - rect.Height * basePosition) * 2;
                        }
                        else
                        {
                            r.X = rect.X + (rect.Width * basePosition);
                            r.Width = (rect.Width - rect.Width * basePosition) * 2;
                        }
                        // Uses 200 where the rounded branch uses 170 for the same argument.
                        Drawing.PaintHelper.DrawGlass(g, r, 200, 0);
                    }

                    if (drawBorder)
                    {
                        using (Pen p = new Pen(borderColor))
                        {
                            // A one-pixel pen drawing DrawRectangle covers Width + 1 columns,
                            // which is why the rect was shrunk by one at the start.
                            g.DrawRectangle(p, rect);
                        }
                        // Inflate(-1, -1) adds 1 to X and Y and takes 2 from Width and Height, so
                        // each edge moves in by one pixel.
                        rect.Inflate(-1, -1);
                        using (Pen p = new Pen(innerBorderColor))
                        {
                            g.DrawRectangle(p, rect);
                        }
                    }
                }

            }
        }

        #endregion

    }

}
