/*
 * Holds an ILList's header columns in the order they were added, keeping each column's Index equal
 * to its position and each column hosted in the header panel's Controls. Add numbers a column,
 * hosts it, and sizes it to the panel height. When the panel has a stretching column, Add also
 * places the new column right after the previous one, anchored right. Removal takes the column off
 * the panel and renumbers the columns after it. Lookups search on Index, so they depend on that
 * numbering matching list order.
 */
using Simple;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

namespace Simple.Forms
{
    /// <summary>
    /// 表示 <see cref="ILListColumn"/> 的集合
    /// </summary>
    [ListBindable(false)]
    public class ILListColumnCollection : IList, ICollection, IEnumerable<ILListColumn>
    {
        ILColumnPanel _panel;
        List<ILListColumn> _cols = new List<ILListColumn>(20);
        internal ILListColumnCollection(ILColumnPanel panel) { _panel = panel; }
        ILListColumn _autoCol;
        /// <summary>
        /// A null column is rejected with -1. For example, a collection holding 3 columns gives the
        /// new column Index 3.
        /// </summary>
        public Int32 Add(ILListColumn column) {
            if(column == null) return -1;
            Int32 index = -1;
            lock(this) {
                index = _cols.Count;
                column.SetIndex(index);
                column.Visible = true;
                _panel.Controls.Add(column);
                _cols.Add(column);
                column.Height = _panel.Height;
                // If AutoColumn was set while the column had no parent panel, its setter only
                // stored the flag. The column becomes the panel's stretching column here.
                if(column.AutoColumn)
                    _panel.ChangeAutoCloumn(column);
                // For example, a previous column at x 120 and 80 wide puts the new one at x 200.
                // The right anchor makes it move with the panel's right edge, like other columns
                // after the auto column.
                if(_panel.AutoCloumn != null && index > 0) {
                    ILListColumn lastCol = _cols[index - 1];
                    Point lastPoint = lastCol.Location;
                    lastPoint.Offset(lastCol.Width, 0);
                    column.Location = lastPoint;
                    column.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                }
            }
            return index;
        }

        public ILListColumn Add(String text) {
            ILListColumn column = new ILListColumn(text);
            Add(column);
            return column;
        }

        public void AddRange(ILListColumnCollection columns) {
            // Every column passes through Add, so it is renumbered from this collection's count
            // rather than keeping the Index it had elsewhere.
            lock(this) {
                foreach(ILListColumn column in columns) {
                    Add(column);
                }
            }
        }

        public void AddRange(ILListColumn[] columns) {
            lock(this) {
                foreach(ILListColumn column in columns) {
                    Add(column);
                }
            }
        }

        /// <summary>
        /// The columns are taken off the panel but keep their Index values.
        /// </summary>
        public void Clear() {
            lock(this) {
                foreach(ILListColumn col in _cols) {
                    _panel.Controls.Remove(col);
                }
                _cols.Clear();
                _autoCol = null;
            }
        }

        public Boolean Contains(ILListColumn column) {
            return this.IndexOf(column) >= 0;
        }

        public Int32 IndexOf(ILListColumn column) {
            Int32 index = -1;
            lock(this) {
                // Searches by Index and then scans the run of equal indexes, as the checked-item
                // collection does. This relies on _cols being ordered by Index, which ascending
                // numbering in Add and renumbering on removal keep true.
                index = _cols.SortIndexOf(column, (e, v) => e.Index.CompareTo(v.Index));
                if(index.Equals(_cols.Count)) index = -1;
                else {
                    for(Int32 i = index; i < _cols.Count; i++) {
                        if(!_cols[i].Index.Equals(column.Index)) {
                            index = -1;
                            break;
                        }
                        if(_cols[i].Equals(column)) {
                            index = i;
                            break;
                        }
                    }
                    // The run of equal indexes can end with the list and not hold the column.
                    if(index >= 0 && !_cols[index].Equals(column)) index = -1;
                }
            }
            return index;
        }
        public Boolean IsFixedSize {
            get { return false; }
        }

        public Boolean IsReadOnly {
            get { return false; }
        }

        public void Remove(ILListColumn column) {
            lock(this) {
                Int32 index = IndexOf(column);
                if(index < 0) return;
                _cols.RemoveAt(index);
                _panel.Controls.Remove(column);
                // Each later column moves down by one. For example, removing Index 1 from [0, 1,
                // 2, 3] leaves [0, 1, 2].
                for(Int32 i = index; i < _cols.Count; i++) {
                    ILListColumn col = _cols[i];
                    col.SetIndex(col.Index - 1);
                }
            }
        }

        public void RemoveAt(Int32 index) {
            lock(this) {
                // There is no bounds check here: a bad index makes the list throw
                // ArgumentOutOfRangeException before anything changes.
                ILListColumn column = _cols[index];
                _cols.RemoveAt(index);
                _panel.Controls.Remove(column);
                for(Int32 i = index; i < _cols.Count; i++) {
                    ILListColumn col = _cols[i];
                    col.SetIndex(col.Index - 1);
                }
            }
        }

        public ILListColumn this[Int32 index] {
            get { return _cols[index]; }
        }

        public void CopyTo(ILListColumn[] array, Int32 index) {
            _cols.CopyTo(array, index);
        }

        public Int32 Count {
            get { return _cols.Count; }
        }

        public bool IsSynchronized {
            get { return false; }
        }

        public object SyncRoot {
            // Returns the header panel rather than this collection.
            get { return _panel; }
        }

        public IEnumerator GetEnumerator() {
            return _cols.GetEnumerator();
        }

        Int32 IList.Add(object value) {
            return this.Add((ILListColumn)value);
        }
        void IList.Clear() {
            this.Clear();
        }
        Boolean IList.Contains(object value) {
            return this.Contains((ILListColumn)value);
        }
        Int32 IList.IndexOf(object value) {
            return this.IndexOf((ILListColumn)value);
        }
        /// <summary>
        /// The index argument is ignored, and the column is appended through Add.
        /// </summary>
        void IList.Insert(Int32 index, object value) {
            this.Add((ILListColumn)value);
        }
        Boolean IList.IsFixedSize {
            get { return this.IsFixedSize; }
        }
        Boolean IList.IsReadOnly {
            get { return this.IsReadOnly; }
        }
        void IList.Remove(object value) {
            this.Remove((ILListColumn)value);
        }
        void IList.RemoveAt(Int32 index) {
            this.RemoveAt(index);
        }
        object IList.this[Int32 index] {
            get { return this[index]; }
            // Columns cannot be replaced through the non-generic indexer.
            set { throw new NotSupportedException(); }
        }

        void ICollection.CopyTo(Array array, int index) {
            ((ICollection)_cols).CopyTo(array, index);
        }

        int ICollection.Count {
            get { return this.Count; }
        }

        bool ICollection.IsSynchronized {
            get { return this.IsSynchronized; }
        }

        object ICollection.SyncRoot {
            get { return this.SyncRoot; }
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.GetEnumerator();
        }

        IEnumerator<ILListColumn> IEnumerable<ILListColumn>.GetEnumerator() {
            return _cols.GetEnumerator();
        }
    }
}
