/*
 * Places the visible ILListItem children of the list's inner panel in rows, starting from its
 * display rectangle. List style puts one item per row; other styles put as many ItemSize cells per
 * row as fit and split the spare width into equal side margins. The last item placed is kept in
 * LastControl, and Layout returns false.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
#endregion

namespace Simple.Forms {
	internal class ILListLayoutEngine : LayoutEngine {
		public Control LastControl { get; private set; }
		public override bool Layout(object container, LayoutEventArgs layoutEventArgs) {
			var panel = container as Control;
			LastControl = null;
			ILListItem[] items = panel.Controls.OfType<ILListItem>().ToArray();
			if(panel == null || items.Length < 1) return false;
			var parent = panel.Parent as ILList;
			var style = parent.ListStyle;
			var margin = parent.ItemMargin;
			var perRow = 1;
			if(style != ListStyle.List)
				perRow = (int)Math.Floor(panel.Width / (parent.ItemSize.Width + (double)margin.Horizontal));
			var rem = perRow;
			var horMinus = 0;
			if(style != ListStyle.List)
				horMinus = (int)Math.Floor((double)(panel.Width - (perRow * parent.ItemSize.Width)) / perRow);
			if(style != ListStyle.List && horMinus > margin.Horizontal && horMinus > 0) {
				margin.Left = margin.Right = (int)Math.Floor(horMinus / 2.0);
			} else {
				margin.Left = 2;
				margin.Right = 0;
			}
			var rect = panel.DisplayRectangle;
			var pos = rect.Location;
			int newWidth = panel.Width - 4;
			if(style != ListStyle.List) newWidth = parent.ItemSize.Width;
			bool anyWidthChanged = false;
			foreach(var item in items) {
				if(item.Visible) {
					// Only the first visible item's width is compared; a mismatch resizes every
					// visible item below.
					anyWidthChanged = !item.Width.Equals(newWidth);
					break;
				}
			}
			LastControl = null;
			foreach(var item in items) {
				if(item.Visible) {
					pos.Offset(margin.Left, margin.Top);
					item.Location = pos;
					if(anyWidthChanged) item.Width = newWidth;
					rem -= 1;
					if(rem < 1) {
						rem = perRow;
						// At the end of a row, X returns to 0 and Y moves down by the item height
						// plus the bottom margin. Within a row the -margin.Top cancels the next
						// offset's top margin, so Y stays level.
						pos.Offset(-pos.X, item.Height + margin.Bottom);
					} else
						pos.Offset(item.Width + margin.Right, -margin.Top);
					LastControl = item;
				}
			}
			return false;
		}
	}
}
