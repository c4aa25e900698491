/*
 * Hold the data for list-item events: the items selected or checked before and after a change, or
 * a single item. Raising code fills them through the internal setters and can reuse one instance;
 * handlers only read. Clear empties the stored arrays in place before dropping them, so the item
 * references are gone from those very arrays.
 */
using System;

namespace Simple.Forms
{
    /// <summary>
    /// 指示选择改变事件的选中项信息.
    /// </summary>
    public class ILSelectChangedEventArgs
    {

        /// <summary>
        /// The arrays are stored as passed, not copied, and the getters return the same instances.
        /// </summary>
        ILListItem[] _oldSelectedItems;
        ILListItem[] _newSelectedItems;

        /// <summary>
        /// Replaces the reference without clearing the previous array. Only Clear nulls the
        /// elements.
        /// </summary>
        internal void SetOldItems(ILListItem[] oldItems)
        {
            _oldSelectedItems = oldItems;
        }

        internal void SetNewItems(ILListItem[] newItems)
        {
            _newSelectedItems = newItems;
        }

        /// <summary>
        /// 获取发生 SelectChanged 事件前的选中项.
        /// </summary>
        public ILListItem[] OldSelectedItems
        {
            get { return _oldSelectedItems; }
        }

        /// <summary>
        /// 获取发生 SelectChanged 事件后的选中项.
        /// </summary>
        public ILListItem[] NewSelectedItems
        {
            get { return _newSelectedItems; }
        }

        /// <summary>
        /// 初始化 <see cref="T:Simple.Forms.ILSelectChangedEventArgs"/> 类的新实例.
        /// </summary>
        public ILSelectChangedEventArgs() { }

        /// <summary>
        /// Array.Clear nulls every element of the same array the getters handed out, so a handler
        /// that kept one sees only nulls afterwards. Both getters then return null.
        /// </summary>
        internal void Clear()
        {
            if (_oldSelectedItems != null)
            {
                Array.Clear(_oldSelectedItems, 0, _oldSelectedItems.Length);
            }
            _oldSelectedItems = null;
            if (_newSelectedItems != null)
            {
                Array.Clear(_newSelectedItems, 0, _newSelectedItems.Length);
            }
            _newSelectedItems = null;
        }
    }


    /// <summary>
    /// 指示勾选改变事件的勾选项信息.
    /// </summary>
    public class ILCheckChangedEventArgs
    {

        /// <summary>
        /// Stored as passed and returned as is, like the selection arrays above.
        /// </summary>
        ILListItem[] _oldCheckedItems;
        ILListItem[] _newCheckedItems;

        internal void SetOldItems(ILListItem[] oldItems)
        {
            _oldCheckedItems = oldItems;
        }

        internal void SetNewItems(ILListItem[] newItems)
        {
            _newCheckedItems = newItems;
        }

        /// <summary>
        /// 获取发生 CheckChanged 事件前的选中项.
        /// </summary>
        public ILListItem[] OldCheckedItems
        {
            get { return _oldCheckedItems; }
        }

        /// <summary>
        /// 获取发生 CheckChanged 事件后的选中项.
        /// </summary>
        public ILListItem[] NewCheckedItems
        {
            get { return _newCheckedItems; }
        }

        /// <summary>
        /// 初始化 <see cref="T:Simple.Forms.ILCheckChangedEventArgs"/> 类的新实例.
        /// </summary>
        public ILCheckChangedEventArgs() { }

        /// <summary>
        /// Same in-place emptying as ILSelectChangedEventArgs.Clear. Kept arrays end up full of
        /// nulls, and both getters return null.
        /// </summary>
        internal void Clear()
        {
            if (_oldCheckedItems != null)
            {
                Array.Clear(_oldCheckedItems, 0, _oldCheckedItems.Length);
            }
            _oldCheckedItems = null;
            if (_newCheckedItems != null)
            {
                Array.Clear(_newCheckedItems, 0, _newCheckedItems.Length);
            }
            _newCheckedItems = null;
        }

    }

    /// <summary>
    /// 提供与 <see cref="Simple.Forms.ILListItem"/> 相关的数据.
    /// </summary>
    public class ILListItemEventArgs
    {
        /// <summary>
        /// Null until SetItem is called. Handlers can only read it through Item.
        /// </summary>
        ILListItem _item;

        /// <summary>
        /// 获取 <see cref="Simple.Forms.ILListItem"/> 值.
        /// </summary>
        public ILListItem Item
        {
            get { return _item; }
        }

        internal void SetItem(ILListItem item)
        {
            _item = item;
        }

        /// <summary>
        /// 初始化 <see cref="Simple.Forms.ILListItemEventArgs"/> 类的新实例.
        /// </summary>
        public ILListItemEventArgs() { }
    }
}
