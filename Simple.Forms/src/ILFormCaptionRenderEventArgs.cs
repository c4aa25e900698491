/*
 * Paint event arguments that add an ILForm and an active flag to the graphics and clip rectangle.
 * Both values are set once by the constructor and only read afterwards.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Simple.Forms
{
	public class ILFormCaptionRenderEventArgs : PaintEventArgs
	{
		#region 变量

		private bool _active;
		private ILForm _DcForm;
		#endregion

		#region 构造函数

		public ILFormCaptionRenderEventArgs(ILForm dcForm, Graphics g, Rectangle clipRect, bool active) :
			base(g, clipRect)
		{
			_DcForm = dcForm;
			_active = active;
		}
		#endregion

		#region 属性

		public bool Active
		{
			get { return _active;}
		}
		public ILForm DcForm
		{
			get { return _DcForm;}
		}
		#endregion
	}
}
