/*
 * Paint event arguments that also carry an ILForm and an active flag. Both are fixed at
 * construction and exposed read-only next to the inherited graphics and clip rectangle.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Simple.Forms
{
	public class ILFormBorderRenderEventArgs : PaintEventArgs
	{
		#region 变量

		private bool _active;
		private ILForm _dcForm;
		#endregion

		#region 构造函数

        public ILFormBorderRenderEventArgs(ILForm dcForm, Graphics g, Rectangle clipRect, bool active)
            : base(g, clipRect)
		{
			_dcForm = dcForm;
			_active = active;
		}
		#endregion

		#region 属性

		/// <summary>
		/// Returns the flag exactly as the constructor received it; nothing here derives it.
		/// </summary>
		public bool Active
		{
			get { return _active;}
		}
		
		/// <summary>
		/// 显示当前窗口.
		/// </summary>
		public ILForm DcForm
		{
			get { return _dcForm;}
		}
		#endregion
	}
}
