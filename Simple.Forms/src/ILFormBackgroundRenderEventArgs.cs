/*
 * Paint event arguments that also carry an ILForm reference, which is set once in the constructor
 * and exposed read-only alongside the graphics and clip rectangle.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Simple.Forms
{
	public class ILFormBackgroundRenderEventArgs : PaintEventArgs
	{
		#region 变量

		private ILForm _dcForm;
		#endregion

		#region 构造函数

		public ILFormBackgroundRenderEventArgs(ILForm dcForm, Graphics g, Rectangle clipRect): base(g, clipRect)
		{
			_dcForm = dcForm;
		}
		#endregion

		#region 属性

        public ILForm DcForm
		{
			get { return _dcForm;}
		}
		#endregion
	}
}
