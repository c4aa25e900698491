/*
 * Lays out the cells of a row that sits in an inner panel inside a list using List style with at
 * least one column. Cell n gets the width of column n + 1 and the row's height, placed left to
 * right starting after the first column. Cells beyond the last column get an empty area, which
 * hides their controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using System.Drawing;

namespace Simple.Forms
{
    public class ILSubItemLayoutEngine : LayoutEngine
    {
        public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
        {
            var item = container as ILListItem;
            if (item == null || item.Parent == null || !item.Visible || item.Parent.Parent == null)
                return false;

            var list = item.Parent.Parent as ILList;
            var subItems = item.SubItems;
            if (list == null || list.ListStyle != ListStyle.List || list.Columns.Count < 1)
                return false;

            var columns = list.Columns;
            int colCount = columns.Count;
            int cursor = 0;
            var first = columns[cursor++];

            var pt = new Point(first.Width - item.Parent.Margin.Left, 0);
            foreach (ILSubItem si in subItems)
            if (cursor < colCount)
            {
                first = columns[cursor++];
                si.ClipRectangle = new Rectangle(pt.X, pt.Y, first.Width, si.FirstItem.Height);
                pt.Offset(first.Width, 0);
            }
            else
                si.ClipRectangle = Rectangle.Empty;

            // Returning false tells the caller that the parent needs no further layout.
            return false;
        }
    }
}
