using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Simple.Forms
{
    /// <summary>
    /// 提供滚动事件数据.
    /// </summary>
    [ComVisible(true)]
    public class ILScrollEventArgs : EventArgs
    {
        /// <summary>
        /// Content positions, not pixels, held as float to match ILScrollbar's positions.
        /// </summary>
        float _newValue;
        float _oldValue;
        /// <summary>
        /// ILScrollbar only sets NewValue and OldValue, so its events always report these defaults.
        /// </summary>
        ScrollEventType _type = System.Windows.Forms.ScrollEventType.First;
        ScrollOrientation _scroll = System.Windows.Forms.ScrollOrientation.VerticalScroll;

        /// <summary>
        /// 初始化 <see cref="T:Simple.Forms.ILScrollEventArgs"></see> 类的新实例.
        /// </summary>
        public ILScrollEventArgs()
        {
        }

        /// <summary>
        /// 初始化 <see cref="T:Simple.Forms.ILScrollEventArgs"></see> 类的新实例.
        /// </summary>
        /// <param name="type"> <see cref="T:System.Windows.Forms.ScrollEventType"></see> 值之一.</param>
        /// <param name="oldValue">发生滚动前滚动条的位置.</param>
        /// <param name="newValue">发生滚动后滚动条的位置.</param>
        /// <param name="scroll"> <see cref="T:System.Windows.Forms.ScrollOrientation"></see> 值之一.</param>
        public ILScrollEventArgs(ScrollEventType type, int oldValue,
             int newValue, ScrollOrientation scroll)
        {
            _oldValue = oldValue;
            _newValue = newValue;
            _scroll = scroll;
            _type = type;
        }

        /// <summary>
        /// 获取或设置滚动后滚动条的位置.
        /// </summary>
        /// <value>发生滚动后滚动条的位置.</value>
        public float NewValue
        {
            // Writable so a ScrollEvent handler can redirect the scroll; ILScrollbar applies a
            // changed value through ScrollPostion.
            get { return _newValue; }
            set { _newValue = value; }
        }

        /// <summary>
        /// 获取发生滚动前滚动条的位置.
        /// </summary>
        /// <value>发生滚动前滚动条的位置.</value>
        public float OldValue
        {
            get { return _oldValue; }
        }

        /// <summary>
        /// 获取滚动条的滚动方向(水平滚动或者垂直滚动)。.
        /// </summary>
        /// <value> <see cref="T:System.Windows.Forms.ScrollOrientation"></see> 之一.</value>
        public ScrollOrientation ScrollOrientation
        {
            get { return _scroll; }
        }

        /// <summary>
        /// 获取触发当前滚动事件的 <see cref="T:System.Windows.Forms.ScrollEventType"></see> 值.
        /// </summary>
        /// <value> <see cref="T:System.Windows.Forms.ScrollEventType"></see> 之一.</value>
        public ScrollEventType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Internal setters keep OldValue, orientation and type read-only for handlers, while the
        /// scrollbar reuses one instance.
        /// </summary>
        internal void SetOldValue(float oldValue)
        {
            _oldValue = oldValue;
        }

        internal void SetScrollOrientation(ScrollOrientation scroll)
        {
            _scroll = scroll;
        }

        internal void SetEventType(ScrollEventType type)
        {
            _type = type;
        }
    }

}
