/*
 * Derives a full set of window-frame colors from one base color and exposes each as an overridable
 * property. The constructors and the BaseBack setter both route through setColorTab, which makes
 * the base opaque and then computes border, caption, caption-text and control-box colors from it
 * via the GetColor and IsDark helpers. Every other setter only stores its value, so individual
 * colors can be overridden after the base is set. The two inner-border colors keep their field
 * initializers and are never derived from the base.
 */
using System.Drawing;
using Simple.Forms.Drawing;

namespace Simple.Forms
{
	/// <summary>
	/// ILForm配色表
	/// </summary>
	public class ILFormColorTable
	{
		/// <summary>
		/// 指示ILForm色彩表
		/// </summary>
		public ILFormColorTable()
			: this(Color.FromArgb(102, 102, 102))
		{

		}

		/// <summary>
		/// 指示ILForm色彩表
		/// </summary>
		/// <param name="baseBackColor"></param>
		public ILFormColorTable(Color baseBackColor)
		{
			// Runs after the field initializers, so the inner-border defaults already exist; the
			// parameterless constructor reaches here with opaque grey (102, 102, 102).
			setColorTab(baseBackColor);
		}

		private void setColorTab(Color baseColor)
		{
			// Any alpha below 255 is replaced with 255 while keeping RGB, e.g. (128, 102, 102,
			// 102) becomes (255, 102, 102, 102); every derived color below is then computed from
			// this opaque base.
			if (baseColor.A < 255)
				_back = Color.FromArgb(255, baseColor);
			else
				_back = baseColor;
			_border = _back.GetColor(-73, -82, 87);
			_captionActive = _back.GetColor(-53, -20, -1);
			_captionDeactive = _back.GetColor(3, 1, 0);
			// Because _back is opaque at this point, the alpha test always passes and the
			// white-or-black caption text choice rests on IsDark alone.
			if (_back.IsDark() && _back.A > 180)
				_captionText = Color.White;
			else
				_captionText = Color.Black;

			_controlBoxActive = _back.GetColor(-77, -55, -51);
			// When the derived active color has every channel below 60 and alpha above 180, the
			// inactive and hover colors use fixed greys instead of values derived from the base.
			if (_controlBoxActive.R < 60 && _controlBoxActive.G < 60 && _controlBoxActive.B < 60 && _controlBoxActive.A > 180)
			{
				_controlBoxDeactive = Color.FromArgb(102, 102, 102);
				_controlBoxHover = Color.FromArgb(51, 51, 51);
			}
			else
			{
				_controlBoxDeactive = _back.GetColor(-40, -36, -37);
				_controlBoxHover = _back.GetColor(-91, -94, -104);
			}

			// These three are derived the same way in both branches above.
			_controlBoxPressed = _back.GetColor(-101, -124, -144);
			_controlCloseBoxHover = _back.GetColor(85, -142, -233);
			_controlCloseBoxPressed = _back.GetColor(43, -155, -238);
		}
		/// <summary>
		/// 用于绘制标题栏控制区非活动状态时的背景的画笔颜色
		/// </summary>
		private Color _back;
		/// <summary>
		/// 获取边框的颜色
		/// </summary>
		private Color _border;
		/// <summary>
		/// 窗口活动状态时的标题栏的背景的颜色
		/// </summary>
		private Color _captionActive;
		/// <summary>
		/// 窗口获取激活状态时的标题栏的背景的颜色
		/// </summary>
		private Color _captionDeactive;
		/// <summary>
		/// 标题文字的颜色
		/// </summary>
		private Color _captionText;
		/// <summary>
		/// 控制框活动状态的前景颜色
		/// </summary>
		private Color _controlBoxActive;
		/// <summary>
		/// 获取控标题栏中的按钮非活动状态背景颜色。
		/// </summary>
		private Color _controlBoxDeactive;
		/// <summary>
		/// 标题栏控制区悬浮状态下背景颜色
		/// </summary>
		private Color _controlBoxHover;
		/// <summary>
		/// 标题栏控制区内框的颜色
		/// </summary>
		private Color _controlBoxInnerBorder = Color.FromArgb(128, 250, 250, 250);
		/// <summary>
		/// 标题栏控制区按下状态下的背景颜色
		/// </summary>
		private Color _controlBoxPressed;
		/// <summary>
		/// 标题栏控制区关闭按钮悬浮状态下背景颜色
		/// </summary>
		private Color _controlCloseBoxHover;
		/// <summary>
		/// 获取标题栏控制区关闭按钮在按下状态时的背景颜色
		/// </summary>
		private Color _controlCloseBoxPressed;
		/// <summary>
		/// 指示是否把标题栏设置为透明
		/// </summary>
		private bool _transparentCaption;
		/// <summary>
		/// 绘制边框内框的颜色
		/// </summary>
		private Color _innerBorder = Color.FromArgb(200, 250, 250, 250);

		/// <summary>
		/// 用于绘制标题栏控制区非活动状态时的背景的画笔颜色
		/// </summary>
		public virtual Color BaseBack
		{
			get
			{
				return _back;
			}
			set
			{
				// Recomputes every derived color, discarding values earlier set through Border,
				// CaptionActive and the other derived-color setters; ControlBoxInnerBorder and
				// InnerBorder are left unchanged.
				setColorTab(value);
			}
		}

		/// <summary>
		/// 获取边框的颜色
		/// </summary>
		public virtual Color Border
		{
			get
			{
				return _border;
			}
			set
			{
				// Stores the value only; nothing else is recomputed, and a later BaseBack
				// assignment overwrites it.
				_border = value;
			}
		}

		/// <summary>
		/// 窗口活动状态时的标题栏的背景的颜色
		/// </summary>
		public virtual Color CaptionActive
		{
			get
			{
				return _captionActive;
			}
			set
			{
				_captionActive = value;
			}
		}

		/// <summary>
		/// 窗口获取激活状态时的标题栏的背景的颜色
		/// </summary>
		public virtual Color CaptionDeactive
		{
			get
			{
				return _captionDeactive;
			}
			set
			{
				_captionDeactive = value;
			}
		}

		/// <summary>
		/// 标题文字的颜色
		/// </summary>
		public virtual Color CaptionText
		{
			get
			{
				return _captionText;
			}
			set
			{
				_captionText = value;
			}
		}

		/// <summary>
		/// 控制框活动状态的前景颜色
		/// </summary>
		public virtual Color ControlBoxActive
		{
			get
			{
				return _controlBoxActive;
			}
			set
			{
				_controlBoxActive = value;
			}
		}

		/// <summary>
		/// 获取控标题栏中的按钮非活动状态背景颜色。
		/// </summary>
		public virtual Color ControlBoxDeactive
		{
			get
			{
				return _controlBoxDeactive;
			}
			set
			{
				_controlBoxDeactive = value;
			}
		}

		/// <summary>
		/// 标题栏控制区悬浮状态下背景颜色
		/// </summary>
		public virtual Color ControlBoxHover
		{
			get
			{
				return _controlBoxHover;
			}
			set
			{
				_controlBoxHover = value;
			}
		}

		/// <summary>
		/// 标题栏控制区内框的颜色
		/// </summary>
		public virtual Color ControlBoxInnerBorder
		{
			get
			{
				return _controlBoxInnerBorder;
			}
			set
			{
				_controlBoxInnerBorder = value;
			}
		}

		/// <summary>
		/// 标题栏控制区按下状态下的背景颜色
		/// </summary>
		public virtual Color ControlBoxPressed
		{
			get
			{
				return _controlBoxPressed;
			}
			set
			{
				_controlBoxPressed = value;
			}
		}

		/// <summary>
		/// 标题栏控制区关闭按钮悬浮状态下背景颜色
		/// </summary>
		public virtual Color ControlCloseBoxHover
		{
			get
			{
				return _controlCloseBoxHover;
			}
			set
			{
				_controlCloseBoxHover = value;
			}
		}

		/// <summary>
		/// 获取标题栏控制区关闭按钮在按下状态时的背景颜色
		/// </summary>
		public virtual Color ControlCloseBoxPressed
		{
			get
			{
				return _controlCloseBoxPressed;
			}
			set
			{
				_controlCloseBoxPressed = value;
			}
		}

		/// <summary>
		/// 绘制边框内框的颜色
		/// </summary>
		public virtual Color InnerBorder
		{
			get
			{
				return _innerBorder;
			}
			set
			{
				_innerBorder = value;
			}
		}
	}
}
