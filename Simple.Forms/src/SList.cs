/*
 * Declares a list control's configuration state. It holds single-bit option constants, collections
 * for columns, items, selections and checked items, and default item and icon sizes. It also holds
 * an item margin, a style color, a scrollbar and event-argument objects, alongside the related
 * column, item, panel, layout and event-argument types.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Simple.Forms.Drawing;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Drawing.Design;

namespace Simple.Forms
{
    /// <summary>
    /// Each option constant is a distinct bit from 0x0001 to 0x0200, so several can be OR-ed into
    /// one mask: MULTI_SELECT | SHOW_CHK_BOX is 0x0009.
    /// </summary>
    public class SList : SControl
    {

        #region variable declare

        /// <summary>
        /// 选项-多选
        /// </summary>
        const int MULTI_SELECT = 0x0001;
        /// <summary>
        /// 选项-大图标自动调整大小
        /// </summary>
        const int AUTO_ICON_SIZE = 0x0002;
        
        /// <summary>
        /// 显示详细信息时是否显示副标题
        /// </summary>
        const int SHOW_COL = 0x0004;
        /// <summary>
        /// 显示复选框
        /// </summary>
        const int SHOW_CHK_BOX = 0x0008;
        /// <summary>
        /// 显示全选复选框
        /// </summary>
        const int SHOW_HEAD_CHK = 0x0010;
        /// <summary>
        /// 未选中项时是否变色
        /// </summary>
        const int HIDE_SELECT = 0x0020;
        /// <summary>
        /// 允许拖选中多项，仅在图标，缩略图和列表样式时生效
        /// </summary>
        const int ALLOW_DRAG_SELECT = 0x0040;
        /// <summary>
        /// 显示每项的Tooltip
        /// </summary>
        const int SHOW_ITEM_TOOLTIP = 0x0080;

        const int AUTO_SIZE = 0x0100;
        const int CLICK_CLEAR = 0x0200;

        private SListInnerPanel _panel;
        private ListStyle _lStyle;

        private SListColumnCollection _columns = null;
        private SListItemCollection _items = null;
        private SListSelectionCollection _selections = null;
        private SListCheckedCollection _checkeds = null;

        /// <summary>
        /// Default item box is 68x68, holding a 48x48 icon.
        /// </summary>
        private Size _itemSize = new Size(68, 68);

        private Size _iconSize = new Size(48, 48);

        /// <summary>
        /// Default margin is 3 on the left and top and -2 on the right and bottom.
        /// </summary>
        private Padding _itemMargin = new Padding(3, 3, -2, -2);

        private Color _clrStyle = Color.LightGreen;

        private ILScrollbar _scrollBar = new ILScrollbar();

        /// <summary>
        /// Event-argument objects are created once, together with the control.
        /// </summary>
        private SListItemEventArgs _itemArgs = new SListItemEventArgs();

        private SListItemDragEventArgs _itemDragArgs = new SListItemDragEventArgs();
        #endregion
    }

    /// <summary>
    /// 选中项集合
    /// </summary>
    internal class SListSelectionCollection
    {

    }

    /// <summary>
    /// 选中项的选择框集合
    /// </summary>
    internal class SListCheckedCollection
    {

    }

    /// <summary>
    /// 列表中每一个元素类型
    /// </summary>
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    [DefaultProperty("Text")]
    [Serializable]
    public class SListItem : SControl
    {
    }

    /// <summary>
    /// 列表样式下的列
    /// </summary>
    internal class SListColumn
    {
    }

    /// <summary>
    /// 内部Panel
    /// </summary>
    internal class SListInnerPanel
    {
    }

    /// <summary>
    /// 列表样式下的列集合
    /// </summary>
    internal class SListColumnCollection
    {
    }

    internal class SListItemCollection
    {
    }

    /// <summary>
    /// SList所用到的事件参数类
    /// </summary>
    internal class SListItemEventArgs
    {
    }

    /// <summary>
    /// 列表样式下的列头面板
    /// </summary>
    internal class SListColumnPanel
    {
    }

    /// <summary>
    /// 布局引擎
    /// </summary>
    internal class SListLayoutEngine
    {
    }

    /// <summary>
    /// 列表样式下的列头布局引擎
    /// </summary>
    internal class SListColumnLayoutEngine
    {
    }

    internal class SListItemDragEventArgs
    {
    }
}
