/*
 * Places the ILListColumn controls of an ILColumnPanel side by side from the left edge. The
 * panel's auto column gets whatever width the other columns leave. Anchors are set so that later
 * panel resizes stretch that column and carry the columns after it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Simple.Forms;
using System.Drawing;
using System.Windows.Forms.Layout;

namespace Simple.Forms
{
    /// <summary>
    /// 列布局引擎。
    /// </summary>
    public class ILColumnLayoutEngine : LayoutEngine
    {
        #region 布局逻辑

        /// <summary>
        /// 布局容器内的控件。
        /// </summary>
        /// <param name="container">要布局其内控件的容器。</param>
        /// <param name="layoutEventArgs">用于指示要执行的布局类型的信息。</param>
        /// <returns>如果容器的大小应该调节以完全符合其内容，则为 true；否则为 false。</returns>
        public override bool Layout(object container, LayoutEventArgs layoutEventArgs)
        {
            ILColumnPanel cp = container as ILColumnPanel;

            // Layout does nothing unless the panel sits inside an ILList, and nothing when the
            // panel holds no columns.
            if (!(cp.Parent is ILList)){ return false; }

            ILListColumn[] columns = cp.Controls.OfType<ILListColumn>().ToArray();
            if (columns.Length < 1) { return false; }

            ILListColumn column = cp.AutoCloumn;
            int autoIndex = -1;
            if (column != null) { autoIndex = column.Index; }

            bool upToAuto = true;
            if (column != null)
            {
                // Example: for a panel 300 wide with other columns of 80 and 70, the auto column
                // becomes 150.
                int othersWidth = columns.Where(c => !c.Equals(column)).Sum(c => c.Width);
                column.Width = cp.Width - othersWidth;
            }

            // Columns are placed in Controls order, each one starting where the previous one ends.
            Point loc = new Point(0);
            foreach (ILListColumn c in columns)
            {
                c.Location = loc;
                loc.Offset(c.Width, 0);

                // Columns up to and including the auto column keep their left edge, the auto
                // column also anchors right so it stretches, and columns after it follow the right
                // edge; when no column's Index equals autoIndex, every column anchors top-left.
                if (upToAuto)
                {
                    c.Anchor = AnchorStyles.Top | AnchorStyles.Left;
                    if (c.Index == autoIndex)
                    {
                        c.Anchor |= AnchorStyles.Right;
                        upToAuto = false;
                    }
                }
                else { c.Anchor = AnchorStyles.Top | AnchorStyles.Right; }
            }
            // Always false, so the panel is never resized to fit its columns.
            return false;
        }

        #endregion
    }
}
