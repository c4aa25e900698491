using System;
using Bus.Core;

namespace Bus.Apx
{
    /// <summary>
    /// SelectChildrenChenged事件类型。
    /// </summary>
    public enum SelectEventType
    {
        /// <summary>
        /// 选中状态发生变化。
        /// </summary>
        Selected,
        /// <summary>
        /// 勾选状态发生变化。
        /// </summary>
        Checked
    }

    /// <summary>
    /// SelectChildrenChanged事件的参数。
    /// </summary>
    public class SelectChildrenChangedEventArgs : EventArgs
    {
        /// <summary>
        /// 获取事件类型。
        /// </summary>
        public SelectEventType EventType { get; set; }

        /// <summary>
        /// The array is stored as passed, not copied, so later changes by the caller show through
        /// OldSelect.
        /// </summary>
        private ChildInfo[] _old;
        
        /// <summary>
        /// 设置OldSelect属性的值。
        /// </summary>
        /// <param name="oldSelect">选择前的内容。</param>
        public void SetOldSelect(ChildInfo[] oldSelect) { _old = oldSelect; }
        /// <summary>
        /// 获取发生选择前的内容。
        /// </summary>
        public ChildInfo[] OldSelect { get { return _old; } }

        /// <summary>
        /// May stay null if SetNewSelect is never called. NewSelect returns this same stored array,
        /// so a handler that modifies it also changes the array held by the event args.
        /// </summary>
        private ChildInfo[] _new;
        /// <summary>
        /// 设置NewSelect属性的值。
        /// </summary>
        /// <param name="newSelect">选择后的内容。</param>
        public void SetNewSelect(ChildInfo[] newSelect) { _new = newSelect; }
        /// <summary>
        /// 获取发生选择后的内容。
        /// </summary>
        public ChildInfo[] NewSelect { get { return _new; } }
    }
}
