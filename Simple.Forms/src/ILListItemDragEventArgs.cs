/*
 * Carries the items and mouse position of an item drag; only this assembly sets them, and
 * DragItems falls back to a shared empty array instead of null.
 */
#region Using Directives
using System;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace Simple.Forms {
	public class ILListItemDragEventArgs : EventArgs {
		private ILListItem[] _dragItems = empty;
		private Point _mousePos = Point.Empty;
		private static ILListItem[] empty = new ILListItem[0];
		internal ILListItemDragEventArgs() {
		}

		public ILListItem[] DragItems { get { return this._dragItems; } }
		internal void SetDragItem(ILListItem[] items) {
			// Null resets to the empty array; passing the same array again leaves it unchanged.
			if(items != null && !items.Equals(_dragItems)) this._dragItems = items;
			else if(items == null) this._dragItems = empty;
		}

		public Point MousePosition { get { return this._mousePos; } }
		internal void SetMousePos(Point pos) {
			_mousePos = pos;
		}
	}
}
