/*
 * Paints the layered look of custom controls and measures or draws multi-line text. DrawISControl
 * paints a background picture, a gradient, a glass band, an inner glow and a border, in that
 * order. The border, gradient, glass and glow layers each fill or outline a rounded shape from
 * PaintHelper.CreateRoundPath, using the control's radius and corner style. Border, gradient,
 * glass and glow each have an overload that takes explicit values, and the ISControl overloads
 * read those values from the control. The two text methods share one GBK encoding and wrap long
 * lines by byte count, so TestTextAreaSize gives an estimate of the area RenderText fills.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Simple.Forms.Drawing;
using System;
using System.Text;
using System.Drawing.Text;

namespace Simple.Forms.Drawing
{
    /// <summary>
    /// 自定义控件呈现
    /// </summary>
    public static class SControlRender
    {
        #region 绘制边框
        /// <summary>
        /// 绘制边框
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        public static void DrawBorder(ISControl sc, Graphics g, Rectangle clientRect)
        {
            // Reads the border colour, inner-border switch, radius and corner style from the
            // control and passes them to the explicit overload.
            DrawBorder(g, clientRect, sc.BorderColor, sc.InnerBorder, sc.Radius, sc.RoundStyle);
        }
        /// <summary>
        /// 按指定参数绘制边框
        /// </summary>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        /// <param name="borderColor"></param>
        /// <param name="drawInnerBorder"></param>
        /// <param name="radius"></param>
        /// <param name="round"></param>
        public static void DrawBorder(Graphics g, Rectangle clientRect, Color borderColor, bool drawInnerBorder, int radius, RoundStyle round)
        {
            // An all-zero size has nothing to outline.
            if (clientRect.Size.IsEmpty)
            {
                return;
            }
            // A Transparent or Empty colour means no border, so no path or pen is created.
            if (borderColor.Equals(Color.Transparent) || borderColor.Equals(Color.Empty))
                return;

            // The outer line follows the rounded outline of the full client rectangle and is drawn
            // with a 1-pixel pen. The path and the pen are disposed after each draw.
            using (GraphicsPath path = PaintHelper.CreateRoundPath(clientRect, radius, round))
            {
                using (Pen borderPen = new Pen(borderColor, 1))
                {
                    g.DrawPath(borderPen, path);
                }
            }
            // The inner border is a second 1-pixel outline one pixel inside the first, with the
            // same radius and corner style. For a 100x40 client rectangle at 0,0 it is traced on
            // 1,1 with size 98x38.
            if (drawInnerBorder)
            {
                clientRect.Inflate(-1, -1);
                // The inner line contrasts with the outer one. A white border gets a light grey
                // inner line (204,204,204), and every other colour gets a white inner line.
                Color innerBorderColor = borderColor.Equals(Color.White) ? Color.FromArgb(255, 204, 204, 204) : Color.White;
                using (GraphicsPath path = PaintHelper.CreateRoundPath(clientRect, radius, round))
                {
                    using (Pen innerBorderPen = new Pen(innerBorderColor, 1f))
                    {
                        g.DrawPath(innerBorderPen, path);
                    }
                }
            }
        }
        /// <summary>
        /// 绘制边框
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        public static void DrawBorder(ISControl sc, Graphics g)
        {
            // The 'as' cast gives null when the ISControl is not a WinForms Control. In that case
            // there is no client rectangle to use, and nothing is drawn.
            Control ctl = sc as Control;
            if (ctl != null)
            {
                DrawBorder(sc, g, ctl.ClientRectangle);
            }
        }
        #endregion

        #region 绘制渐变
        /// <summary>
        /// 绘制渐变
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        public static void DrawGradient(ISControl sc, Graphics g, Rectangle clientRect)
        {
            // Passes the control's gradient colours, angle, radius and corner style to the
            // explicit overload.
            DrawGradient(g, clientRect, sc.GradientStart, sc.GradientEnd, sc.GradientAngle, sc.Radius, sc.RoundStyle);
        }
        /// <summary>
        /// 按指定参数绘制渐变
        /// </summary>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        /// <param name="startColor"></param>
        /// <param name="endColor"></param>
        /// <param name="angle"></param>
        /// <param name="radius"></param>
        /// <param name="round"></param>
        public static void DrawGradient(Graphics g, Rectangle clientRect, Color startColor, Color endColor, int angle, int radius, RoundStyle round)
        {
            // Any side under one pixel stops here, because a LinearGradientBrush cannot be built
            // on a zero-width or zero-height rectangle.
            if (clientRect.Width < 1 || clientRect.Height < 1)
            {
                return;
            }
            using (GraphicsPath path = PaintHelper.CreateRoundPath(clientRect, radius, round))
            {
                // The fill is skipped only when both colours are Transparent. If just one end is
                // transparent, the result is still a fade.
                if (!startColor.Equals(Color.Transparent) || !endColor.Equals(Color.Transparent))
                {
                    // The brush spans the whole client rectangle at the given angle in degrees, so
                    // the gradient runs edge to edge and the rounded path only clips its corners.
                    // At angle 0 startColor is on the left; at angle 90 it is on the top.
                    using (LinearGradientBrush brush = new LinearGradientBrush(clientRect, startColor, endColor, angle))
                    {
                        g.FillPath(brush, path);
                    }
                }
            }
        }
        /// <summary>
        /// 绘制渐变
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        public static void DrawGradient(ISControl sc, Graphics g)
        {
            // Like the border overload, this draws nothing when the ISControl is not a Control.
            Control ctl = sc as Control;
            if (ctl != null)
            {
                DrawGradient(sc, g, ctl.ClientRectangle);
            }
        }
        #endregion

        #region 绘制背景图片
        /// <summary>
        /// 绘制背景图片
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        public static void DrawBackgroundImage(ISControl sc, Graphics g, Rectangle clientRect)
        {
            // Nothing is drawn without a picture or when the client size is all zero.
            if (clientRect.Size.IsEmpty)
            {
                return;
            }
            if (sc.SBackImage != null)
            {
                // The anchor chooses, for each axis, where the picture sits and whether it is
                // stretched. destRect and srcRect both start at 0,0, and only their offsets and
                // sizes are filled in below; destRect is not shifted by clientRect's location.
                AnchorStyles anchor = sc.BackgroundAnchor;
                Image bgimage = sc.SBackImage;
                Rectangle destRect = Rectangle.Empty;
                Rectangle srcRect = Rectangle.Empty;
                // Left only: the picture's left part is shown at its own size, cut to the client
                // width. Left and Right together: the whole picture width is stretched or shrunk
                // to the client width by the scale transform below.
                if ((anchor & AnchorStyles.Left) == AnchorStyles.Left)
                {
                    if ((anchor & AnchorStyles.Right) != AnchorStyles.Right)
                    {
                        destRect.Width = srcRect.Width = Math.Min(bgimage.Width, clientRect.Width);
                    }
                    else
                    {
                        srcRect.Width = bgimage.Width;
                        destRect.Width = clientRect.Width;
                    }
                }
                else
                {
                    // With neither Left nor Right, the picture is centred. A wider client moves
                    // the picture inward: client 300 and picture 200 give destRect.X 50 and width
                    // 200. A narrower client crops the middle instead: client 100 and picture 200
                    // give srcRect.X 50 and width 100.
                    if ((anchor & AnchorStyles.Right) != AnchorStyles.Right)
                    {
                        if (clientRect.Width > bgimage.Width)
                        {
                            destRect.X = (clientRect.Width - bgimage.Width) / 2;
                        }
                        else
                        {
                            srcRect.X = (bgimage.Width - clientRect.Width) / 2;
                        }
                        destRect.Width = srcRect.Width = Math.Min(bgimage.Width, clientRect.Width);
                    }
                    else
                    {
                        // Right only aligns the right edges. Client 300 and picture 200 give
                        // destRect.X 100; client 100 and picture 200 show picture columns 100 to
                        // 199.
                        if (clientRect.Width > bgimage.Width)
                        {
                            destRect.X = clientRect.Width - bgimage.Width;
                        }
                        else
                        {
                            srcRect.X = bgimage.Width - clientRect.Width;
                        }
                        destRect.Width = srcRect.Width = Math.Min(bgimage.Width, clientRect.Width);
                    }
                }
                // The vertical axis follows the same rules, with Top and Bottom in place of Left
                // and Right.
                if ((anchor & AnchorStyles.Top) == AnchorStyles.Top)
                {
                    if ((anchor & AnchorStyles.Bottom) != AnchorStyles.Bottom)
                    {
                        destRect.Height = srcRect.Height = Math.Min(clientRect.Height, bgimage.Height);
                    }
                    else
                    {
                        srcRect.Height = bgimage.Height;
                        destRect.Height = clientRect.Height;
                    }
                }
                else
                {
                    if ((anchor & AnchorStyles.Bottom) != AnchorStyles.Bottom)
                    {
                        if (clientRect.Height > bgimage.Height)
                        {
                            destRect.Y = (clientRect.Height - bgimage.Height) / 2;
                        }
                        else
                        {
                            srcRect.Y = (bgimage.Height - clientRect.Height) / 2;
                        }
                        destRect.Height = srcRect.Height = Math.Min(bgimage.Height, clientRect.Height);
                    }
                    else
                    {
                        if (clientRect.Height > bgimage.Height)
                        {
                            destRect.Y = clientRect.Height - bgimage.Height;
                        }
                        else
                        {
                            srcRect.Y = bgimage.Height - clientRect.Height;
                        }
                        destRect.Height = srcRect.Height = Math.Min(bgimage.Height, clientRect.Height);
                    }
                }
                // Each corner the control's RoundStyle asks for is kept only when destRect touches
                // at least one of the two client edges that meet at that corner. Corners the
                // control does not round are never rounded here.
                RoundStyle round = RoundStyle.None;
                if ((sc.RoundStyle & RoundStyle.TopLeft) == RoundStyle.TopLeft)
                {
                    if (destRect.Top == clientRect.Top || destRect.Left == clientRect.Left)
                    {
                        round |= RoundStyle.TopLeft;
                    }
                }
                if ((sc.RoundStyle & RoundStyle.BottomLeft) == RoundStyle.BottomLeft)
                {
                    if (destRect.Bottom == clientRect.Bottom || destRect.Left == clientRect.Left)
                    {
                        round |= RoundStyle.BottomLeft;
                    }
                }
                if ((sc.RoundStyle & RoundStyle.TopRight) == RoundStyle.TopRight)
                {
                    if (destRect.Top == clientRect.Top || destRect.Right == clientRect.Right)
                    {
                        round |= RoundStyle.TopRight;
                    }
                }
                if ((sc.RoundStyle & RoundStyle.BottomRight) == RoundStyle.BottomRight)
                {
                    if (destRect.Bottom == clientRect.Bottom || destRect.Right == clientRect.Right)
                    {
                        round |= RoundStyle.BottomRight;
                    }
                }
                // The brush holds only the srcRect part of the picture. Brush transforms are
                // prepended by default, so the tile is scaled first and then moved to start at
                // destRect. With Left and Right on a 400-wide client and a 200-wide picture, the X
                // scale is 2.
                using (TextureBrush sourceB = new TextureBrush(sc.SBackImage, srcRect))
                {
                    sourceB.TranslateTransform(destRect.X, destRect.Y);
                    // Scaling is applied only when a stretched axis makes the sizes differ; the
                    // cropped and centred cases keep a scale of 1.
                    if (!srcRect.Width.Equals(destRect.Width) || !srcRect.Height.Equals(destRect.Height))
                    {
                        sourceB.ScaleTransform((float)destRect.Width / srcRect.Width, (float)destRect.Height / srcRect.Height);
                    }
                    // Filling the rounded path built on destRect limits the paint to the picture
                    // area, rounded only on the corners kept above.
                    using (GraphicsPath path = PaintHelper.CreateRoundPath(destRect, sc.Radius, round))
                    {
                        g.FillPath(sourceB, path);
                    }
                }

                // Feathering fades the picture's edges into FeatheredColor, and a Transparent or
                // Empty colour turns it off. Each side with a positive size gets its own band
                // inside destRect. The bands are drawn after the picture, so they lie on top of
                // it.
                Color featheredColor = sc.FeatheredColor;
                if (!featheredColor.Equals(Color.Transparent) && !sc.FeatheredColor.Equals(Color.Empty) && sc.SBackImage != null)
                {
                    FeatheredSize feathered = sc.FeatheredSize;
                    if (feathered.Left > 0)
                    {
                        // The band keeps only those picture corners that RoundStyle.Left selects,
                        // so its outline matches the picture on that side. At angle 0 the gradient
                        // runs from FeatheredColor at the picture's left edge to transparent at
                        // the band's inner side.
                        RoundStyle leftRound = round & RoundStyle.Left;

                        RectangleF brushEffeceRect = new RectangleF(destRect.X, destRect.Y, sc.FeatheredSize.Left, destRect.Height);
                        using (GraphicsPath path = PaintHelper.CreateRoundPath(brushEffeceRect, sc.Radius, leftRound))
                        {
                            using (LinearGradientBrush leftBrush = new LinearGradientBrush(brushEffeceRect, sc.FeatheredColor, Color.Transparent, 0f))
                            {
                                g.FillPath(leftBrush, path);
                            }
                        }
                    }
                    feathered = sc.FeatheredSize;
                    if (feathered.Top > 0)
                    {
                        // Angle 90 puts FeatheredColor along the top edge, fading downward over
                        // FeatheredSize.Top pixels.
                        RoundStyle topRound = round & RoundStyle.Top;

                        RectangleF brushEffeceRect = new RectangleF(destRect.X, destRect.Y, destRect.Width, sc.FeatheredSize.Top);
                        using (GraphicsPath path = PaintHelper.CreateRoundPath(brushEffeceRect, sc.Radius, topRound))
                        {
                            using (LinearGradientBrush topBrush = new LinearGradientBrush(brushEffeceRect, sc.FeatheredColor, Color.Transparent, 90f))
                            {
                                g.FillPath(topBrush, path);
                            }
                        }
                    }
                    feathered = sc.FeatheredSize;
                    if (feathered.Right > 0)
                    {
                        // The colours are swapped compared with the left band, so the solid colour
                        // sits at the outer right edge. For destRect.Right 200 and a size of 20,
                        // the band covers 180 to 200.
                        RoundStyle rightRound = round & RoundStyle.Right;

                        // The right band ends at the right edge of the drawn picture.
                        RectangleF brushEffeceRect = new RectangleF(destRect.Right - sc.FeatheredSize.Right, destRect.Y, sc.FeatheredSize.Right, destRect.Height);
                        using (GraphicsPath path = PaintHelper.CreateRoundPath(brushEffeceRect, sc.Radius, rightRound))
                        {
                            using (LinearGradientBrush rightBrush = new LinearGradientBrush(brushEffeceRect, Color.Transparent, sc.FeatheredColor, 0f))
                            {
                                g.FillPath(rightBrush, path);
                            }
                        }
                    }
                    feathered = sc.FeatheredSize;
                    if (feathered.Bottom > 0)
                    {
                        // As on the right, Transparent comes first, so the colour lies along the
                        // bottom edge.
                        RoundStyle bottomRound = round & RoundStyle.Bottom;

                        // The bottom band ends at the bottom edge of the drawn picture.
                        RectangleF brushEffeceRect = new RectangleF(destRect.X, destRect.Bottom - sc.FeatheredSize.Bottom, destRect.Width, sc.FeatheredSize.Bottom);
                        using (GraphicsPath path = PaintHelper.CreateRoundPath(brushEffeceRect, sc.Radius, bottomRound))
                        {
                            using (LinearGradientBrush bottomBrush = new LinearGradientBrush(brushEffeceRect, Color.Transparent, sc.FeatheredColor, 90f))
                            {
                                g.FillPath(bottomBrush, path);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 绘制背景图片
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        public static void DrawBackgroundImage(ISControl sc, Graphics g)
        {
            // Draws the picture only when the ISControl is a Control, since the client rectangle
            // comes from it.
            Control ctl = sc as Control;
            if (ctl.IsNotNull())
            {
                DrawBackgroundImage(sc, g, ctl.ClientRectangle);
            }
        }
        #endregion

        #region 绘制玻璃
        /// <summary>
        /// 绘制玻璃效果
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        public static void DrawGlass(ISControl sc, Graphics g, Rectangle clientRect)
        {
            // Passes the control's GlassHeight as the band size, together with its glass
            // direction, colours, radius and corner style.
            DrawGlass(g, clientRect, sc.GlassHeight, sc.GlassFlow, sc.GlassStart, sc.GlassEnd, sc.Radius, sc.RoundStyle);
        }
        /// <summary>
        /// 按指定参数绘制玻璃效果
        /// </summary>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        /// <param name="glassSize"></param>
        /// <param name="flow"></param>
        /// <param name="startColor"></param>
        /// <param name="endColor"></param>
        /// <param name="radius"></param>
        /// <param name="round"></param>
        /// <param name="correction"></param>
        public static void DrawGlass(Graphics g, Rectangle clientRect, float glassSize, GlassFlow flow, Color startColor, Color endColor, int radius, RoundStyle round, bool correction = true)
        {
            // The band needs a non-empty rectangle, after the 1-pixel correction as well.
            if (clientRect.Width < (correction ? 3 : 1) || clientRect.Height < (correction ? 3 : 1))
            {
                return;
            }
            // glassSize is a fraction of the client width or height, not a pixel count. A size of
            // zero or less, or flow None, draws nothing.
            if (glassSize > 0 && flow != GlassFlow.None)
            {
                if (correction)
                {
                    // With correction, the band sits inside a 1-pixel margin and leaves the
                    // outermost pixel ring free, which is where DrawBorder draws its line.
                    clientRect.Inflate(-1, -1);
                }
                RectangleF glassRect = RectangleF.Empty;
                int gradientAngle = 0;
                // The band lies along the edge named by flow, and the angle puts startColor on
                // that edge: 0 for left, 90 for top, 180 for right, 270 for bottom. For glassSize
                // 0.4 and a 102x52 client with correction, Top gives a band 100 wide and 20 high
                // at 1,1.
                switch (flow)
                {
                    case GlassFlow.Left:
                        glassRect = new RectangleF(clientRect.X, clientRect.Y, glassSize * clientRect.Width, clientRect.Height);
                        break;
                    case GlassFlow.Top:
                        glassRect = new RectangleF(clientRect.X, clientRect.Y, clientRect.Width, glassSize * clientRect.Height);
                        gradientAngle = 90;
                        break;
                    case GlassFlow.Rigth:
                        float width = glassSize * clientRect.Width;
                        // Right and bottom bands are measured back from the far edge, so their
                        // outer side touches that edge.
                        glassRect = new RectangleF((clientRect.Right) - width, clientRect.Y, width, clientRect.Height);
                        gradientAngle = 180;
                        break;
                    case GlassFlow.Bottom:
                        float height = glassSize * clientRect.Height;
                        glassRect = new RectangleF(clientRect.X, (clientRect.Bottom) - height, clientRect.Width, height);
                        gradientAngle = 270;
                        break;
                }
                // The brush spans only the band, so the full colour range fits inside it. The
                // rounded path applies the control's radius and style to the band's own corners.
                using (LinearGradientBrush brush = new LinearGradientBrush(glassRect, startColor, endColor, gradientAngle))
                {
                    using (GraphicsPath path = PaintHelper.CreateRoundPath(glassRect, radius, round))
                    {
                        g.FillPath(brush, path);
                    }
                }
            }
        }
        /// <summary>
        /// 绘制玻璃效果
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        public static void DrawGlass(ISControl sc, Graphics g)
        {
            // Draws glass only when the ISControl is a Control.
            Control ctl = sc as Control;
            if (ctl.IsNotNull())
            {
                DrawGlass(sc, g, ctl.ClientRectangle);
            }
        }
        #endregion

        #region 绘制内部光晕
        /// <summary>
        /// 绘制内部光晕
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        public static void DrawInnerLight(ISControl sc, Graphics g, Rectangle clientRect)
        {
            // Passes the control's glow colour, glow width, radius and corner style to the
            // explicit overload.
            DrawInnerLight(g, clientRect, sc.InnerLight, sc.LightWidth, sc.Radius, sc.RoundStyle);
        }
        /// <summary>
        /// 按指定参数绘制内部光晕
        /// </summary>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        /// <param name="lightColor"></param>
        /// <param name="lightWidth"></param>
        /// <param name="radius"></param>
        /// <param name="round"></param>
        public static void DrawInnerLight(Graphics g, Rectangle clientRect, Color lightColor, int lightWidth, int radius, RoundStyle round)
        {
            if (clientRect.Width < 3 || clientRect.Height < 3 || lightWidth < 1 || lightColor.Equals(Color.Empty) || lightColor.Equals(Color.Transparent))
            {
                return;
            }
            // The glow is drawn inside a 1-pixel margin, so a client area with no pixel inside it
            // draws none. Four bands of lightWidth fade from the edge inward on the left, top,
            // right and bottom.
            clientRect.Inflate(-1, -1);
            // Left band: lightColor at the left edge, fading to transparent across lightWidth
            // pixels. Each band uses the same radius and corner style on its own rectangle.
            // Neighbouring bands overlap in a lightWidth square at each corner, where the glow is
            // drawn twice.
            Rectangle rect = new Rectangle(clientRect.Location, new Size(lightWidth, clientRect.Height));
            using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, radius, round))
            {
                using (var brush = new LinearGradientBrush(rect, lightColor, Color.Transparent, 0f))
                {
                    g.FillPath(brush, path);
                }
            }
            rect = new Rectangle(clientRect.Location, new Size(clientRect.Width, lightWidth));
            using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, radius, round))
            {
                using (var brush = new LinearGradientBrush(rect, lightColor, Color.Transparent, 90f))
                {
                    g.FillPath(brush, path);
                }
            }
            // Right and bottom bands put Transparent first, so the colour stays on the outer edge.
            rect = new Rectangle(clientRect.Right - lightWidth, clientRect.Y, lightWidth, clientRect.Height);
            using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, radius, round))
            {
                using (var brush = new LinearGradientBrush(rect, Color.Transparent, lightColor, 0f))
                {
                    g.FillPath(brush, path);
                }
            }
            rect = new Rectangle(clientRect.X, clientRect.Bottom - lightWidth, clientRect.Width, lightWidth);
            using (GraphicsPath path = PaintHelper.CreateRoundPath(rect, radius, round))
            {
                using (var brush = new LinearGradientBrush(rect, Color.Transparent, lightColor, 90f))
                {
                    g.FillPath(brush, path);
                }
            }
        }
        #endregion

        #region ISControl绘制
        /// <summary>
        /// 按指定参数Control样式绘制
        /// </summary>
        /// <param name="sc"></param>
        /// <param name="g"></param>
        /// <param name="clientRect"></param>
        public static void DrawISControl(ISControl sc, Graphics g, Rectangle clientRect)
        {
            // The order sets the stacking, because each later layer paints over the earlier ones.
            // The border comes last and stays visible, while an opaque gradient would cover the
            // picture.
            DrawBackgroundImage(sc, g, clientRect);//绘制背景
            DrawGradient(sc, g, clientRect);//绘制渐变
            DrawGlass(sc, g, clientRect);//绘制玻璃
            DrawInnerLight(sc, g, clientRect);//绘制内部光晕
            DrawBorder(sc, g, clientRect);//绘制边框
        }
        #endregion

        #region 私有成员
        /// <summary>
        /// This GBK encoding is shared by both text methods. GBK stores ASCII characters in one
        /// byte and Chinese characters in two, so a byte count stands in for display width, with
        /// one byte taken as half the font height wide.
        /// </summary>
        private static Encoding s_gbkCode = Encoding.GetEncoding("gbk");
        #endregion

        #region 测试文本区域尺寸
        /// <summary>
        /// Estimates the pixel size the text needs, with one row per line after splitting at CRLF
        /// or LF; text must not be null. With a positive clip width, the width is the widest line
        /// capped at the clip width. A line at least as wide as the clip adds one row per GBK chunk
        /// when autoWrap is on.
        /// </summary>
        public static Size TestTextAreaSize(Size clipSize, Font font, string text, float lineHeight, bool autoWrap)
        {
            Size size = Size.Empty;
            string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Size fontAreaSize = TextRenderer.MeasureText("Test文本", font);
            // Every row has the same height: the height of a sample string times lineHeight,
            // rounded up. For example, 17 pixels at 1.5 gives 26.
            int linePixelHeight = (int)Math.Ceiling(fontAreaSize.Height * lineHeight);
            if (clipSize.Width > 0)
            {
                // The cast applies to the height before the division, so a 17.6-pixel font gives
                // 17 / 2 = 8 pixels per byte.
                int fontByteWidth = (int)font.GetHeight() / 2;
                // One byte width is taken off the clip width before dividing, which leaves a
                // margin. For a 200-pixel clip with 8-pixel bytes, (200 - 8) / 8 gives 24 bytes
                // per row. A row holds at least one double-byte character.
                int clipByteWidth = Math.Max(2, (clipSize.Width - fontByteWidth) / fontByteWidth);
                Encoder encoder = s_gbkCode.GetEncoder();
                byte[] buffer = new byte[clipByteWidth];
                foreach (string line in lines)
                {
                    Size lineSize = TextRenderer.MeasureText(line, font);
                    // Once the width has reached the clip width, it is no longer changed.
                    if (size.Width < clipSize.Width)
                        size.Width = Math.Max(Math.Min(lineSize.Width, clipSize.Width), size.Width);
                    if (lineSize.Width < clipSize.Width || !autoWrap)
                    {
                        size.Height += linePixelHeight;
                    }
                    else
                    {
                        char[] charArray = line.ToCharArray();
                        int charIndex = 0;
                        int chars = 0, bytes = 0;
                        bool completed = false;
                        // Each pass encodes as many whole characters as fit in clipByteWidth bytes
                        // and counts one row. Convert does not split a character, so a chunk can
                        // end a byte short. A line of 60 ASCII characters with 24 bytes per row
                        // takes three rows.
                        do
                        {
                            encoder.Convert(charArray, charIndex, charArray.Length - charIndex, buffer, 0, clipByteWidth, false, out chars, out bytes, out completed);
                            charIndex += chars;
                            size.Height += linePixelHeight;
                        }
                        while (!completed);
                    }
                }
            }
            else
            {
                // Without a clip width nothing wraps: the width is the widest measured line, and
                // the height is one row per line.
                foreach (string line in lines)
                {
                    Size lineSize = TextRenderer.MeasureText(line, font);
                    if (size.Width < lineSize.Width)
                        size.Width = Math.Max(lineSize.Width, size.Width);
                    size.Height += linePixelHeight;
                }
            }
            return size;
        }
        #endregion

        #region Text渲染
        /// <summary>
        /// Draws the text downward from the top-left of clipRect, one row per line, and wraps wide
        /// lines into GBK byte chunks when autoWrap is on. Row heights are measured for each line
        /// here rather than fixed as in TestTextAreaSize.
        /// </summary>
        public static void RenderText(Graphics g, Rectangle clipRect, Font font, Color color, string text, float lineHeight, bool autoWrap)
        {
            int fontPixelWidth = (int)font.GetHeight() / 2;
            // Unlike the measuring method, no margin is subtracted here. For a 200-pixel clip and
            // a 16-pixel font, 200 / 8 gives 25 bytes per row. A row holds at least one
            // double-byte character.
            int clipByteWidth = Math.Max(2, clipRect.Width / fontPixelWidth);
            Encoder encoder = s_gbkCode.GetEncoder();
            byte[] buffer = new byte[clipByteWidth];
            string[] lines = text.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // rect starts with zero size at the clip origin, so the overflow test passes for the
            // first line and that line is always drawn.
            Rectangle rect = Rectangle.Empty;
            rect.Location = clipRect.Location;
            foreach (string line in lines)
            {
                // The overflow test runs once per source line, after the previous line's rows have
                // moved rect down. When the test trips, "..." is drawn in the rect where the next
                // row would go and the rest of the text is dropped. Rows of one wrapped line are
                // not checked, so they can run past the bottom.
                if (rect.Bottom > clipRect.Bottom)
                {
                    TextRenderer.DrawText(g, "...", font, rect, color);
                    break;
                }
                // An empty line is measured as "H", so it still takes a row of text height.
                Size lineSize = string.IsNullOrEmpty(line) ? TextRenderer.MeasureText("H",font) : TextRenderer.MeasureText(line, font);
                // Row width is capped at the clip width. Row height is the measured height times
                // lineHeight, rounded up, and stays the same for all rows of a wrapped line.
                rect.Size = new Size(Math.Min(clipRect.Width, lineSize.Width), (int)Math.Ceiling(lineSize.Height * lineHeight));
                if (lineSize.Width <= clipRect.Width || !autoWrap)
                {
                    // Unwrapped lines wider than the row end in an ellipsis. A line exactly as
                    // wide as the clip also stays on one row here.
                    TextRenderer.DrawText(g, line, font, rect, color, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
                    rect.Offset(0, rect.Height);
                }
                else
                {
                    char[] charArray = line.ToCharArray();
                    int charIndex = 0;
                    int chars = 0, bytes = 0;
                    bool completed = false;
                    string s;
                    do
                    {
                        // Each chunk of at most clipByteWidth bytes is decoded back to a string
                        // and drawn on its own row, without the ellipsis flag.
                        encoder.Convert(charArray, charIndex, charArray.Length - charIndex, buffer, 0, clipByteWidth, false, out chars, out bytes, out completed);
                        charIndex += chars;
                        s = s_gbkCode.GetString(buffer, 0, bytes);
                        TextRenderer.DrawText(g, s, font, rect, color, TextFormatFlags.VerticalCenter);
                        rect.Offset(0, rect.Height);
                    }
                    while (!completed);
                }
            }

        }
        #endregion

    }
}
