/*
 * Keeps the items of an ILList in a list and, in the same order, as child controls of the list's
 * inner panel, so a position in one is the position in the other. Add and Insert set each item's
 * Index to its position, chain it to its neighbours with SetNext, and size and anchor it for the
 * current ListStyle. Remove, RemoveAt and Clear also drop items from the list's CheckedItems and
 * SelectedItems, and renumber the items that follow. SetHeight then resizes the panel so the last
 * visible item fits. Changes to both lists run under a lock on the collection.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;
#endregion

namespace Simple.Forms {
	[ListBindable(false)]
	public class ILListItemCollection : IList, ICollection, IEnumerable<ILListItem> {
		private ListInnerPanel _panel;
		private ILList _list;
		/// <summary>
		/// Backing list in display order; 512 is only an initial capacity.
		/// </summary>
		private List<ILListItem> _items = new List<ILListItem>(512);
		/// <summary>
		/// The control passed in must be a ListInnerPanel whose Parent is the ILList. Otherwise the
		/// as casts yield null and the first later use of _panel or _list throws.
		/// </summary>
		internal ILListItemCollection(Control panel) {
			_panel = panel as ListInnerPanel;
			_list = panel.Parent as ILList;
		}

		#region Methods
		/// <summary>
		/// Appends at the end, so the new Index is the old count: with three items the new one gets
		/// Index 3 and item 2 is chained to it through SetNext.
		/// </summary>
		public int Add(ILListItem item) {
			lock(this) {
				int index = _items.Count;
				_panel.Controls.Add(item);
				_items.Add(item);
				item.SetIndex(index);
				if(index > 0) {
					ILListItem previous = _items[index - 1];
					previous.SetNext(item);
				}
				// List style stretches the item across the panel (width minus 4) and anchors it
				// right so it follows panel resizes; other styles use the fixed ItemSize cell.
				if(_list.ListStyle == ListStyle.List) {
					item.Width = _panel.Width - 4;
					item.Height = _list.ItemSize.Height;
					item.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				} else {
					item.Width = _list.ItemSize.Width;
					item.Height = _list.ItemSize.Height;
					item.Anchor = AnchorStyles.Top | AnchorStyles.Left;
				}
				// Marks the panel for relayout under the panel's own lock rather than the
				// collection's.
				lock(_panel)
					_panel.ReLayout = true;
				return index;
			}
		}
		public ILListItem Add(string text) {
			if(text == null)
				throw new ArgumentNullException("text");
			ILListItem item = new ILListItem(text);
			this.Add(item);
			return item;
		}
		/// <summary>
		/// An empty array adds nothing and returns null; otherwise the first text is the item text
		/// and the rest become its sub-items in order.
		/// </summary>
		public ILListItem Add(string[] itemTexts) {
			ILListItem item = null;
			if(itemTexts.Length > 0) {
				item = new ILListItem(itemTexts[0]);
				for(int index = 1; index < itemTexts.Length; index++) {
					item.SubItems.Add(itemTexts[index]);
				}
				this.Add(item);
			}
			return item;
		}
		/// <summary>
		/// Each item goes through Add, so it is appended, numbered and sized one at a time; the
		/// source collection must not change while it is being enumerated.
		/// </summary>
		public void AddRange(ILListItemCollection items) {
			foreach(var item in items)
				this.Add(item);
		}
		public void AddRange(ILListItem[] items) {
			foreach(var item in items)
				this.Add(item);
		}
		/// <summary>
		/// The selection is emptied first, which raises its change event while the items still
		/// exist; SetHeight with no items then resets the panel to the list's height.
		/// </summary>
		public void Clear() {
			lock(this) {
				_list.CheckedItems.Clear();
				_list.SelectedItems.Clear();
				_panel.Controls.Clear();
				_items.Clear();
				this.SetHeight();
			}
		}
		public bool Contains(ILListItem value) {
			return (this.IndexOf(value) >= 0 ? true : false);
		}
		/// <summary>
		/// Looks up by Index: SortIndexOf, comparing Index values, gives a start position, and a
		/// result equal to Count means no match. The loop then walks the run of items sharing that
		/// Index to find the one equal to item. Example: with items at Index 0, 1 and 2, a
		/// different object that also has Index 1 yields -1.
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
		/// <summary>
		/// An index at or past the end falls through to Add; a negative index is clamped to 0.
		/// </summary>
		public void Insert(int index, ILListItem item) {
			lock(this) {
				if(index >= _items.Count)
					this.Add(item);
				else {
					if(index < 0)
						index = 0;
					// Every item from index on moves up one before the insert, so each Index still
					// equals its position. Inserting at 1 into A0,B1,C2 gives A0,new1,B2,C3, with
					// A chained to the new item and the new item chained to B.
					for(int itemIndex = index; itemIndex < _items.Count; itemIndex++) {
						var shifted = _items[itemIndex];
						shifted.SetIndex(shifted.Index + 1);
					}
					_items.Insert(index, item);
					item.SetIndex(index);
					_panel.Controls.Add(item);
					// SetChildIndex puts the control at the same position as in _items; Remove
					// relies on this when it removes by position from both lists.
					_panel.Controls.SetChildIndex(item, index);
					ILListItem before = null;
					if(index > 0) {
						before = _items[index - 1];
						before.SetNext(item);
					}
					var next = index + 1;
					if(next < _items.Count) {
						item.SetNext(_items[next]);
					}

					// In list style the width is the panel width minus 4, as in Add.
					if(_list.ListStyle == ListStyle.List) {
						item.Width = _panel.Width - 4;
						item.Height = _list.ItemSize.Height;
						item.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
					} else {
						item.Width = _list.ItemSize.Width;
						item.Height = _list.ItemSize.Height;
						item.Anchor = AnchorStyles.Top | AnchorStyles.Left;
					}
				}
				this.SetHeight();
			}
		}
		/// <summary>
		/// A null or empty array throws ArgumentNullException; otherwise the texts map to the item
		/// text and sub-items as in Add(string[]).
		/// </summary>
		public ILListItem Insert(int index, string[] itemTexts) {
			if(itemTexts == null || itemTexts.Length < 1)
				throw new ArgumentNullException("itemTexts");
			ILListItem item = new ILListItem(itemTexts[0]);
			if(itemTexts.Length > 1) {
				for(int textIndex = 1; textIndex < itemTexts.Length; textIndex++) {
					item.SubItems.Add(itemTexts[textIndex]);
				}
			}
			this.Insert(index, item);
			return item;
		}
		public ILListItem Insert(int index, string text) {
			if(text == null)
				throw new ArgumentNullException("text");
			ILListItem item = new ILListItem(text);
			this.Insert(index, item);
			return item;
		}
		public bool IsFixedSize {
			get { return false; }
		}
		public bool IsReadOnly {
			get { return false; }
		}
		/// <summary>
		/// Unknown items are ignored. The found position is used for both _items and the panel
		/// controls, and later items are renumbered down. The predecessor is rechained to whatever
		/// now sits at that position, or to null when the last item was removed. Removing position
		/// 0 needs no rechaining.
		/// </summary>
		public void Remove(ILListItem item) {
			lock(this) {
				int index = this.IndexOf(item);
				if(index < 0)
					return;
				_list.CheckedItems.Remove(item);
				_list.SelectedItems.Remove(item);
				_items.RemoveAt(index);
				_panel.Controls.RemoveAt(index);
				for(int position = index; position < _items.Count; position++) {
					var later = _items[position];
					later.SetIndex(later.Index - 1);
				}
				if(index > 0) {
					ILListItem next = null;
					if(index < _items.Count) {
						next = _items[index];
					}
					_items[index - 1].SetNext(next);
				}
				this.SetHeight();
			}
		}
		/// <summary>
		/// Same steps as Remove but by position, without a lookup; an index outside 0..Count-1
		/// throws from the list indexer before anything changes.
		/// </summary>
		public void RemoveAt(int index) {
			lock(this) {
				var item = _items[index];
				_list.CheckedItems.Remove(item);
				_list.SelectedItems.Remove(item);
				_items.RemoveAt(index);
				_panel.Controls.RemoveAt(index);
				for(int position = index; position < _items.Count; position++) {
					var later = _items[position];
					later.SetIndex(later.Index - 1);
				}
				if(index > 0) {
					ILListItem next = null;
					if(index < _items.Count) {
						next = _items[index];
					}
					_items[index - 1].SetNext(next);
				}
				this.SetHeight();
			}
		}
		public ILListItem this[int index] {
			get {
				return _items[index];
			}
		}
		/// <summary>
		/// Copies the panel's child controls rather than _items.
		/// </summary>
		public void CopyTo(Array array, int index) {
			_panel.Controls.CopyTo(array, index);
		}
		public int Count {
			get { return _items.Count; }
		}
		public bool IsSynchronized {
			get { return false; }
		}
		public object SyncRoot {
			get { return _panel.Controls; }
		}
		/// <summary>
		/// Panel height is the bottom of the last item plus 2, but never less than the visible
		/// area: the list height, or, in list style with columns shown, the list height minus
		/// ColumnHeight minus 1. Example: a Bottom of 98 gives 100; with a list height of 300 and a
		/// ColumnHeight of 20, a list with column headers never drops below 279.
		/// </summary>
		internal void SetHeight(Control lastItem = null) {
			if(lastItem != null) {
				if(_list.ListStyle != ListStyle.List || !_list.ShowColumns) {
					var height = lastItem.Bottom + 2;
					if(height < _list.Height) height = _list.Height;
					_panel.Height = height;
				} else {
					var height = lastItem.Bottom + 2;
					if(height + _list.ColumnHeight + 1 < _list.Height) height = _list.Height - _list.ColumnHeight - 1;
					_panel.Height = height;
				}
			} else {
				// Without a given item, the last visible item in list order is used; with none
				// visible, the panel takes the minimum height, clamped at 0 in the column-header
				// case.
				var vitems = _items.Where(v => v.Visible).ToList();
				if(vitems.Count > 0) {
					if(_list.ListStyle != ListStyle.List || !_list.ShowColumns) {
						var item = vitems[vitems.Count - 1];
						var height = item.Bottom + 2;
						if(height < _list.Height) height = _list.Height;
						_panel.Height = height;
					} else {
						var item = vitems[vitems.Count - 1];
						var height = item.Bottom + 2;
						if(height + _list.ColumnHeight + 1 < _list.Height) height = _list.Height - _list.ColumnHeight - 1;
						_panel.Height = height;
					}
					vitems.Clear();
				} else {
					if(_list.ListStyle != ListStyle.List || !_list.ShowColumns) _panel.Height = _list.Height;
					else _panel.Height = Math.Max(_list.Height - _list.ColumnHeight - 1, 0);
				}
				vitems = null;
			}
		}
		#endregion

		#region Interface Contoller

		/// <summary>
		/// The explicit IList members cast to ILListItem, so a value of another type throws
		/// InvalidCastException. Setting the indexer, and calling CopyTo, IsSynchronized or
		/// SyncRoot through the interfaces, throws NotSupportedException.
		/// </summary>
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

		void IList.Insert(int index, object value) {
			this.Insert(index, (ILListItem)value);
		}

		bool IList.IsFixedSize {
			get { return this.IsFixedSize; }
		}

		bool IList.IsReadOnly {
			get { return this.IsReadOnly; }
		}

		void IList.Remove(object value) {
			this.Remove((ILListItem)value);
		}

		void IList.RemoveAt(int index) {
			this.RemoveAt(index);
		}

		object IList.this[int index] {
			get {
				return this[index];
			}
			set {
				throw new NotSupportedException();
			}
		}

		void ICollection.CopyTo(Array array, int index) {
			throw new NotSupportedException();
		}

		int ICollection.Count {
			get { return this.Count; }
		}

		bool ICollection.IsSynchronized {
			get { throw new NotSupportedException(); }
		}

		object ICollection.SyncRoot {
			get { throw new NotSupportedException(); }
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}

		/// <summary>
		/// Returns the list's own enumerator, so adding or removing items during a foreach throws
		/// InvalidOperationException.
		/// </summary>
		public IEnumerator<ILListItem> GetEnumerator() {
			return _items.GetEnumerator();
		}

		#endregion

	}
}
