/*
 * Keeps an ILList's checked items in a list ordered by item Index. After each change it raises the
 * list's OnCheckedChanged with array snapshots of the set before and after the change. A single
 * Add or Remove raises one event. AddRange and RemoveRange set _fromRange so the inner calls stay
 * silent, and they raise one event for the whole batch. One ILCheckChangedEventArgs instance is
 * reused for every event, and the mutating methods lock on the collection itself.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

namespace Simple.Forms {
    public class ILListCheckedCollection : IList, ICollection, IEnumerable<ILListItem> {
        ILList _list;
        List<ILListItem> _items = new List<ILListItem>(512);
        internal ILListItem _lastFocus;
        internal ILListCheckedCollection(ILList list) {
            this._list = list;
        }

        /// <summary>
        /// This one instance is shared by every event raised here. Handlers see the arrays that
        /// were set just before the call.
        /// </summary>
        ILCheckChangedEventArgs _args = new ILCheckChangedEventArgs();
        public Int32 Add(ILListItem item) {
            Int32 index = -1;
            lock(this) {
                // An unchecked item is not inserted on this path. The method only sets its Checked
                // flag and returns whatever IndexOf then reports.
                if(!item.Checked) {
                    item.Checked = true;
                    return IndexOf(item);
                }
                index = IndexOf(item);
                if(index < 0) {
                    if(!_fromRange)
                        _args.SetOldItems(_items.ToArray());
                    // The insertion point comes from SortIndexOf with an Index comparison, which
                    // keeps _items ordered by item Index. An item that is already present leaves
                    // both the list and the event untouched.
                    index = _items.SortIndexOf(item, (e, v) => e.Index.CompareTo(v.Index));
                    _items.Insert(index, item);
                    if(!_fromRange) {
                        _args.SetNewItems(_items.ToArray());
                        _list.OnCheckedChanged(_args);
                    }
                }
            }
            return index;
        }

        /// <summary>
        /// This flag is true only while AddRange or RemoveRange runs, to hold back the per-item
        /// events.
        /// </summary>
        bool _fromRange;
        public void AddRange(IEnumerable<ILListItem> items) {
            // An empty sequence returns before any event is raised. The nested lock taken in Add
            // is fine because Monitor locks are re-entrant on the same thread.
            if(items.Count() < 1) return;
            lock(this) {
                _fromRange = true;
                _args.SetOldItems(_items.ToArray());
                foreach(ILListItem item in items) {
                    this.Add(item);
                }
                _args.SetNewItems(_items.ToArray());
                _fromRange = false;
                _list.OnCheckedChanged(_args);
            }
        }
        /// <summary>
        /// Works on an array copy and only clears each item's Checked flag. _items itself is not
        /// changed here.
        /// </summary>
        public void Clear() {
            ILListItem[] items = _items.ToArray();
            for(Int32 i = 0; i < items.Length; i++) {
                items[i].Checked = false;
            }
        }

        public Boolean Contains(ILListItem item) {
            bool contains;
            lock(this) { contains = this.IndexOf(item) >= 0; }
            return contains;
        }

        /// <summary>
        /// Finds the first slot with a matching Index and then scans the run of equal indexes for
        /// this exact item; returns -1 when the run holds no such item.
        /// </summary>
        public Int32 IndexOf(ILListItem item) {
            Int32 index = -1;
            lock(this) {
                index = _items.SortIndexOf(item, (e, v) => e.Index.CompareTo(v.Index));
                // If SortIndexOf returns Count, no slot has this Index. For example, with indexes
                // [2, 5, 5, 9] and a sought item of Index 5, the scan starts at slot 1 and stops
                // at the slot holding that exact item.
                if(index.Equals(_items.Count)) index = -1;
                else {
                    for(Int32 i = index; i < _items.Count; i++) {
                        if(!_items[i].Index.Equals(item.Index)) {
                            index = -1;
                            break;
                        }
                        if(_items[i].Equals(item)) {
                            index = i;
                            break;
                        }
                    }
                    // The run of equal indexes can end with the list and not hold the item.
                    if(index >= 0 && !_items[index].Equals(item)) index = -1;
                }
            }
            return index;
        }
        internal void Remove(ILListItem item) {
            // For a checked item, the assignment clears Checked and yields false, so the method
            // returns at once. The removal below runs only for items that are already unchecked,
            // and an event is raised even when the item is not found.
            if(item.Checked) if(!(item.Checked = false)) return;
            Int32 index;
            lock(this) {
                if(!_fromRange)
                    _args.SetOldItems(_items.ToArray());
                index = IndexOf(item);
                if(index >= 0)
                    _items.RemoveAt(index);
                if(!_fromRange) {
                    _args.SetNewItems(_items.ToArray());
                    _list.OnCheckedChanged(_args);
                }
            }
        }

        internal void RemoveRange(IEnumerable<ILListItem> items) {
            if(items.Count() < 1) return;
            lock(this) {
                _fromRange = true;
                _args.SetOldItems(_items.ToArray());
                foreach(ILListItem item in items) {
                    this.Remove(item);
                }
                _args.SetNewItems(_items.ToArray());
                _fromRange = false;
                _list.OnCheckedChanged(_args);
            }
        }

        /// <summary>
        /// An out-of-range index is ignored without an exception.
        /// </summary>
        internal void RemoveAt(Int32 index) {
            lock(this) {
                if(index >= 0 && index < _items.Count) {
                    Remove(_items[index]);
                }
            }
        }
        public ILListItem this[Int32 index] {
            get { return _items[index]; }
            // Writes the slot directly, with no reordering and no event.
            set { _items[index] = value; }
        }
        public void CopyTo(ILListItem[] array, Int32 index) {
            _items.CopyTo(array, index);
        }
        public Int32 Count {
            get { return _items.Count; }
        }

        public IEnumerator GetEnumerator() {
            return _items.GetEnumerator();
        }

        Int32 IList.Add(object value) {
            return this.Add((ILListItem)value);
        }
        void IList.Clear() {
            this.Clear();
        }
        Boolean IList.Contains(object value) {
            return Contains((ILListItem)value);
        }
        Int32 IList.IndexOf(object value) {
            return IndexOf((ILListItem)value);
        }
        /// <summary>
        /// The index argument is ignored, and the item goes through Add like any other.
        /// </summary>
        void IList.Insert(Int32 index, object value) {
            Add((ILListItem)value);
        }
        Boolean IList.IsFixedSize {
            get { return false; }
        }
        Boolean IList.IsReadOnly {
            get { return false; }
        }
        void IList.Remove(object value) {
            this.Remove((ILListItem)value);
        }
        void IList.RemoveAt(Int32 index) {
            this.RemoveAt(index);
        }
        Object IList.this[Int32 index] {
            get { return this[index]; }
            set { this[index] = (ILListItem)value; }
        }
        void ICollection.CopyTo(Array array, Int32 index) {
            ((ICollection)_items).CopyTo(array, index);
        }
        Int32 ICollection.Count {
            get { return _items.Count; }
        }
        Boolean ICollection.IsSynchronized {
            get { return false; }
        }

        /// <summary>
        /// Returns the same object that the methods here lock on.
        /// </summary>
        object ICollection.SyncRoot {
            get { return this; }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return _items.GetEnumerator();
        }

        IEnumerator<ILListItem> IEnumerable<ILListItem>.GetEnumerator() {
            return _items.GetEnumerator();
        }
    }
}
