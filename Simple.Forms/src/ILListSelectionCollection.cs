/*
 * Holds an ILList's selected items sorted by Index, keeps each item's Selected flag in step, and
 * reports changes through the list's OnSelectedChanged with the old and new sets. Add reads
 * Control.ModifierKeys: a plain add replaces the selection, Control adds to it, and Shift selects
 * the list items between _lastFocus and the new item. Removals and clears raise their own events,
 * but Remove and ClearWithout hold theirs back while fromRange is set. SetSelectedItems sets
 * fromRange and raises one event for the whole replacement.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
#endregion

namespace Simple.Forms {
	public class ILListSelectionCollection : IList, ICollection, IEnumerable<ILListItem> {
		private ILList _list;
		private List<ILListItem> _items = new List<ILListItem>(512);
		/// <summary>
		/// One args object is reused, so every OnSelectedChanged call gets the same instance with
		/// fresh old and new arrays set.
		/// </summary>
		private ILSelectChangedEventArgs _args = new ILSelectChangedEventArgs();
		/// <summary>
		/// Holds Shift while Add selects a range. This keeps any Add reached during that selection
		/// out of the range branch, and stops it from moving _lastFocus or firing an event.
		/// </summary>
		private Keys _modifierKeys;
		/// <summary>
		/// Anchor for Shift ranges. It is set by each Add made without Shift, and cleared when that
		/// item is removed or the selection is cleared.
		/// </summary>
		internal ILListItem _lastFocus;
		/// <summary>
		/// Set while SetSelectedItems runs, to hold back events and old-set capture inside Add,
		/// Remove and ClearWithout so only one event fires.
		/// </summary>
		private bool fromRange;

		/// <summary>
		/// Leaves _list null; only the implicit conversions use this constructor.
		/// </summary>
		private ILListSelectionCollection() {

		}

		internal ILListSelectionCollection(ILList list) {
			_list = list;
		}

		#region Methods
		#region Public
		/// <summary>
		/// Captures the old set, unselects items from the front one by one, and drops the anchor.
		/// It raises the event even when nothing was selected.
		/// </summary>
		public void Clear() {
			ILListItem[] old = _items.ToArray();
			_args.SetOldItems(old);
			while(_items.Count > 0) {
				var listItem = _items[0];
				_items.RemoveAt(0);
				listItem.Selected = false;
			}
			_lastFocus = null;
			_args.SetNewItems(_items.ToArray());
			_list.OnSelectedChanged(_args);
		}
		/// <summary>
		/// Empties the selection as Clear does, but leaves the event args alone; Add uses it when a
		/// plain add replaces the selection.
		/// </summary>
		private void SelfClear() {
			while(_items.Count > 0) {
				var listItem = _items[0];
				_items.RemoveAt(0);
				listItem.Selected = false;
			}
			_lastFocus = null;
		}
		/// <summary>
		/// Works on a snapshot because _items shrinks during the loop. withoutItem stays selected
		/// if it already was; null leaves nothing selected.
		/// </summary>
		public void ClearWithout(ILListItem withoutItem) {
			ILListItem[] old = _items.ToArray();
			if(!fromRange) _args.SetOldItems(old);
			foreach(ILListItem item in old) {
				if(!item.Equals(withoutItem)) {
					_items.Remove(item);
					item.Selected = false;
				}
			}
			if(!fromRange) {
				_args.SetNewItems(_items.ToArray());
				_list.OnSelectedChanged(_args);
			}
		}
		#endregion
		#region Internal
		internal int Add(ILListItem item) {
			lock(this) {
				int result = -1;
				if(!item.Selected) if(item.Selected = true) {
					return this.IndexOf(item);
				}
				// Shift range branch, taken only with MultiSelect, no range already running, and
				// Shift as the sole modifier.
				if(_list.MultiSelect && _modifierKeys == Keys.None && Control.ModifierKeys == Keys.Shift) {
					_modifierKeys = Keys.Shift;
					if(!fromRange) _args.SetOldItems(_items.ToArray());
					int startIndex = 0, lastIndex = item.Index;
					// With no anchor, the first list item serves as one.
					if(_lastFocus == null && _list.Items.Count > 0) _lastFocus = _list.Items[0];
					// With several items selected, those outside the anchor-to-item span are
					// unselected first. Example: with the anchor at Index 2 and a new item at
					// Index 5, entries before the anchor and from the new item's sort position on
					// are dropped, then items 2 to 5 are selected.
					if(_items.Count > 1) {
						int shiftIndex = _lastFocus.Index;
						if(item.Index > shiftIndex) {
							startIndex = shiftIndex;
							for(int index = this.IndexOf(_lastFocus) - 1; index >= 0; index--) {
								var removed = _items[index];
								_items.RemoveAt(index);
								removed.Selected = false;
							}
							shiftIndex = _items.SortIndexOf(item, (e, v) => { return e.Index.CompareTo(v.Index); });
							while(shiftIndex < _items.Count) {
								var removed = _items[shiftIndex];
								_items.RemoveAt(shiftIndex);
								removed.Selected = false;
							}
						} else {
							startIndex = item.Index;
							lastIndex = shiftIndex;
							int itemIndex = this.IndexOf(_lastFocus) + 1;
							while(itemIndex < _items.Count) {
								var removed = _items[itemIndex];
								_items.RemoveAt(itemIndex);
								removed.Selected = false;
							}
							for(int backIndex = _items.SortIndexOf(item, (e, v) => { return e.Index.CompareTo(v.Index); }); backIndex >= 0; backIndex--) {
								var removed = _items[backIndex];
								_items.RemoveAt(backIndex);
								removed.Selected = false;
							}
						}
					} else if(_items.Count == 1) {
						// With one item selected, the span runs between it and the new item; with
						// none, startIndex stays 0, so the span runs from 0 to the new item's
						// Index.
						if(_items[0].Index > item.Index) {
							startIndex = item.Index;
							lastIndex = _items[0].Index;
						} else {
							startIndex = _items[0].Index;
						}
					}
					for(int index = startIndex; index <= lastIndex; index++)
						_list.Items[index].Selected = true;
					_modifierKeys = Keys.None;
				} else if(_list.MultiSelect && (fromRange || Control.ModifierKeys == Keys.Shift || Control.ModifierKeys == Keys.Control)) {
					if(_modifierKeys == Keys.None && Control.ModifierKeys != Keys.Shift && !fromRange) _args.SetOldItems(_items.ToArray());
				} else {
					// A plain add replaces the selection, except under SetSelectedItems, which has
					// already removed what must go.
					if(!fromRange) {
						_args.SetOldItems(_items.ToArray());
						SelfClear();
					}
				}
				// Inserting at the sort position keeps _items ordered by Index; that position is
				// the return value.
				result = _items.SortIndexOf(item, (e, v) => { return e.Index.CompareTo(v.Index); });
				_items.Insert(result, item);
				// Only adds made without Shift move the anchor. Plain and Control adds fire the
				// event here; a finished Shift range fires once in the next branch.
				if(_modifierKeys == Keys.None && Control.ModifierKeys != Keys.Shift) {
					_lastFocus = item;
					if(!fromRange) {
						_args.SetNewItems(_items.ToArray());
						_list.OnSelectedChanged(_args);
					}
				} else if(_modifierKeys == Keys.None && Control.ModifierKeys == Keys.Shift && !fromRange) {
					_args.SetNewItems(_items.ToArray());
					_list.OnSelectedChanged(_args);
				}
				return result;
			}
		}

		internal void ShiftClick(ILListItem item) {
			if(item.Index > _lastFocus.Index) {
				int index = this.IndexOf(item) + 1;
				while(index < _items.Count) {
					_items[index].Selected = false;
				}
			} else {
				for(int index = this.IndexOf(item) - 1; index >= 0; index--) {
					_items[index].Selected = false;
				}
			}
		}

		/// <summary>
		/// items is enumerated several times (for each Contains check, for the adds and for the
		/// event), so a lazy sequence is evaluated each time. The reported new set keeps the
		/// argument's order, not the sorted order of _items.
		/// </summary>
		internal void SetSelectedItems(IEnumerable<ILListItem> items) {
			fromRange = true;
			_args.SetOldItems(_items.ToArray());
			ILListItem[] old = _items.Where(i => !items.Contains(i)).ToArray();
			foreach(var item in old) {
				this.Remove(item);
			}
			foreach(var item in items) {
				if(!item.Selected) this.Add(item);
			}
			fromRange = false;
			_args.SetNewItems(items.ToArray());
			_list.OnSelectedChanged(_args);
		}

		public bool Contains(ILListItem item) {
			lock(this) {
				return (this.IndexOf(item) >= 0 ? true : false);
			}
		}

		/// <summary>
		/// Same lookup as the item collection: start from the sort position for item.Index and scan
		/// the run of equal Index values for the item itself.
		/// </summary>
		public int IndexOf(ILListItem item) {
			int result = -1;
			lock(this) {
				result = _items.SortIndexOf(item, (e, v) => { return e.Index.CompareTo(v.Index); });
				if(result.Equals(_items.Count))
					result = -1;
				else {
					for(int index = result; index < _items.Count; index++) {
						if(!_items[index].Index.Equals(item.Index)) {
							result = -1;
							break;
						}
						if(_items[index].Equals(item)) {
							result = index;
							break;
						}
					}
					// The run of equal indices can end with the list and not hold the item.
					if(result >= 0 && !_items[result].Equals(item)) result = -1;
				}
			}
			return result;
		}

		internal void Remove(ILListItem item) {
			if(item.Selected) {
				if(!(item.Selected = false)) return;
			}
			// Runs for an item whose Selected flag is already off: drops it from the set, clears
			// the anchor if it held this item, and raises the event unless fromRange is set.
			lock(this) {
				var index = this.IndexOf(item);
				if(index >= 0) {
					var old = _items.ToArray();
					if(!fromRange) _args.SetOldItems(old);
					_items.RemoveAt(index);
					if(item == _lastFocus) _lastFocus = null;
					if(!fromRange) {
						_args.SetNewItems(_items.ToArray());
						_list.OnSelectedChanged(_args);
					}
				}
			}
		}

		/// <summary>
		/// Out-of-range positions are ignored. Unlike Remove, this leaves the item's Selected flag
		/// alone and raises the event even under fromRange.
		/// </summary>
		internal void RemoveAt(int index) {
			if(index >= 0 && index < _items.Count) {
				lock(this) {
					var old = _items.ToArray();
					_args.SetOldItems(old);
					var item = _items[index];
					_items.RemoveAt(index);
					if(item == _lastFocus) _lastFocus = null;
					_args.SetNewItems(_items.ToArray());
					_list.OnSelectedChanged(_args);
				}
			}
		}
		#endregion
		#endregion

		#region Properties
		public ILListItem this[int index] {
			get {
				return _items[index];
			}
			// Writes straight into the list, leaving the Index order and the items' Selected flags
			// to the caller.
			set {
				_items[index] = value;
			}
		}

		public void CopyTo(ILListItem[] array, int index) {
			_items.CopyTo(array, index);
		}

		public int Count {
			get { return _items.Count; }
		}

		public IEnumerator GetEnumerator() {
			return _items.GetEnumerator();
		}
		#endregion

		#region Implement IList
		#region IList Members

		int IList.Add(object value) {
			return this.Add((ILListItem)value);
		}

		void IList.Clear() {
			this.Clear();
		}

		bool IList.Contains(object value) {
			return this.Contains((ILListItem)value);
		}

		int IList.IndexOf(object value) {
			return this.IndexOf((ILListItem)value);
		}

		/// <summary>
		/// The index is ignored; Add places the item at its sort position.
		/// </summary>
		void IList.Insert(int index, object value) {
			this.Add((ILListItem)value);
		}

		bool IList.IsFixedSize {
			get { return false; }
		}

		bool IList.IsReadOnly {
			get { return false; }
		}

		void IList.Remove(object value) {
			this.Remove((ILListItem)value);
		}

		void IList.RemoveAt(int index) {
			this.RemoveAt(index);
		}

		object IList.this[int index] {
			get { return this[index]; }
			set { this[index] = (ILListItem)value; }
		}

		#endregion
		#endregion
		#region Implement ICollection
		#region ICollection Members

		void ICollection.CopyTo(Array array, int index) {
			throw new NotSupportedException();
		}

		int ICollection.Count {
			get { throw new NotSupportedException(); }
		}

		bool ICollection.IsSynchronized {
			get { throw new NotSupportedException(); }
		}

		object ICollection.SyncRoot {
			get { throw new NotSupportedException(); }
		}
		#endregion
		#endregion
		#region Implement IEnumerable
		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() {
			return _items.GetEnumerator();
		}
		#endregion

		IEnumerator<ILListItem> IEnumerable<ILListItem>.GetEnumerator() {
			return _items.GetEnumerator();
		}
		#endregion

		/// <summary>
		/// The array conversion copies the items into a new list, while the List conversion keeps
		/// the caller's list, so later changes to that list show here. Neither result has an owning
		/// ILList.
		/// </summary>
		public static implicit operator ILListSelectionCollection(ILListItem[] items) {
			return new ILListSelectionCollection() { _items = items.ToList() };
		}

		public static implicit operator ILListSelectionCollection(List<ILListItem> items) {
			return new ILListSelectionCollection() { _items = items };
		}
	}
}
