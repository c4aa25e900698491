using System.Drawing;
using System.Windows.Forms;

namespace Simple.Forms
{
	/// <summary>
	/// ILFormControlBox绘制信息
	/// </summary>
	public class ILFormControlBoxRenderEventArgs : PaintEventArgs
	{
		/// <summary>
		/// All fields are set once in the constructor and exposed read-only, so handlers see a
		/// fixed snapshot of the state being painted.
		/// </summary>
		private bool _active;
		private ControlBoxState _controlBoxState;
		private ControlBoxStyle _controlBoxStyle;
		private ILForm _form;

		/// <summary>
		/// 初始化 ILFormControlBox绘制信息
		/// </summary>
		/// <param name="form"></param>
		/// <param name="graphics"></param>
		/// <param name="clipRect"></param>
		/// <param name="active"></param>
		/// <param name="controlBoxStyle"></param>
		/// <param name="controlBoxState"></param>
		public ILFormControlBoxRenderEventArgs(ILForm form, Graphics graphics, Rectangle clipRect, bool active, ControlBoxStyle controlBoxStyle, ControlBoxState controlBoxState)
			: base(graphics, clipRect)
		{
			// The form is stored as given, with no null check; handlers that use Form must cope
			// with whatever the caller passed in.
			this._form = form;
			this._active = active;
			this._controlBoxState = controlBoxState;
			this._controlBoxStyle = controlBoxStyle;
		}

		/// <summary>
		/// 指示窗口是否处理激活状态
		/// </summary>
		public bool Active
		{
			get
			{
				return this._active;
			}
		}

		/// <summary>
		/// 控制框类型
		/// </summary>
		public ControlBoxStyle ControlBoxStyle
		{
			get
			{
				return _controlBoxStyle;
			}
		}

		/// <summary>
		/// 控制框状态
		/// </summary>
		public ControlBoxState ControlBoxtate
		{
			// The property name keeps this spelling; renaming it would break existing callers.
			get
			{
				return _controlBoxState;
			}
		}

		/// <summary>
		/// 获取要绘制控制框的窗口
		/// </summary>
		public ILForm Form
		{
			get
			{
				return this._form;
			}
		}
	}
}
