using System.Drawing;
using System.Windows.Forms;

namespace Simple.Forms.Drawing
{
    /// <summary>
    /// 美化控件的样式接口：圆角、渐变、边框、背景图片与羽化、玻璃效果、内发光。
    /// </summary>
    /// <remarks>
    /// SControlRender 按这些属性绘制实现此接口的控件（实现者须为 Control）。
    /// </remarks>
    public interface ISControl
    {
        /// <summary>圆角风格。</summary>
        RoundStyle RoundStyle { get; set; }
        /// <summary>圆角弧度。</summary>
        int Radius { get; set; }
        /// <summary>背景渐变方向线的角度（从 X 轴以顺时针角度计算）。</summary>
        int GradientAngle { get; set; }
        /// <summary>背景渐变的起点颜色。</summary>
        Color GradientStart { get; set; }
        /// <summary>背景渐变的终点颜色。</summary>
        Color GradientEnd { get; set; }
        /// <summary>边框颜色。</summary>
        Color BorderColor { get; set; }
        /// <summary>是否绘制内边线。</summary>
        bool InnerBorder { get; set; }
        /// <summary>背景图片停靠方向。</summary>
        AnchorStyles BackgroundAnchor { get; set; }
        /// <summary>背景图片。</summary>
        Image SBackImage { get; set; }
        /// <summary>背景边缘羽化方向。</summary>
        FeatheredStyle BackgroundFeatheredStyle { get; set; }
        /// <summary>背景羽化四周尺寸。</summary>
        FeatheredSize FeatheredSize { get; set; }
        /// <summary>背景羽化色。</summary>
        Color FeatheredColor { get; set; }
        /// <summary>玻璃渐变高度。</summary>
        float GlassHeight { get; set; }
        /// <summary>玻璃效果开始颜色。</summary>
        Color GlassStart { get; set; }
        /// <summary>玻璃效果终止颜色。</summary>
        Color GlassEnd { get; set; }
        /// <summary>玻璃效果方向。</summary>
        GlassFlow GlassFlow { get; set; }
        /// <summary>内发光颜色。</summary>
        Color InnerLight { get; set; }
        /// <summary>内发光尺寸。</summary>
        int LightWidth { get; set; }
    }
}
