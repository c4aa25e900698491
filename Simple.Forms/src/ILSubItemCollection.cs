/*
 * Holds the cells of one list row in order, keeping each cell's Index equal to its position and
 * its FirstItem set to the owning row item. Add appends a cell, sets both values, and asks the row
 * to lay out again when the row already has a parent. Removing a cell takes its controls off the
 * row and lowers the Index of every later cell by one. IndexOf searches by Index first and then by
 * object identity. Most IList members forward to the typed ones, but Insert ignores its position
 * and appends, and setting through the indexer throws NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Forms;

namespace Simple.Forms
{
    /// <summary>
    /// サブアイテムの集合を表します。
    /// </summary>
    [ListBindable(false)]
    public class ILSubItemCollection : System.Collections.IList, IEnumerable<ILSubItem>
    {
        /// <summary>
        /// The row item that owns these cells; every cell added gets it as FirstItem, and its
        /// Controls list holds the cells' controls and is cleared with the cells.
        /// </summary>
        private ILListItem _first;
        /// <summary>
        /// Kept in Index order: position i holds the cell whose Index is i.
        /// </summary>
        private List<ILSubItem> _subItems = new List<ILSubItem>(20);

        internal ILSubItemCollection(ILListItem first)
        {
            _first = first;
        }

        /// <summary>
        /// ILSubItemCollectionコレクションに新しいILSubItemを追加します。
        /// </summary>
        /// <param name="item">ILSubItemCollectionに追加する、新しいILSubItem。</param>
        /// <returns>新しい要素が追加されたコレクション内のインデックス位置。</returns>
        public int Add(ILSubItem item)
        {
            lock (this)
            {
                // The new cell's Index is the current count. For example, a row with three cells
                // gives the new one Index 3, so indexes stay 0 to Count-1 in order.
                int index = _subItems.Count;
                item.SetIndex(index);
                _subItems.Add(item);
                // Setting FirstItem moves any controls the cell already holds into the row.
                item.FirstItem = _first;
                if (_first.Parent != null)
                    _first.PerformLayout();
                return index;
            }
        }

        /// <summary>ILSubItemCollectionコレクションに新しいILSubItemを追加します。</summary>
        /// <param name="text">ILSubItemの表示テキスト。</param>
        /// <returns>ILSubItemCollectionに追加された、新しいILSubItem。</returns>
        public ILSubItem Add(string text)
        {
            var item = new ILSubItem(text);
            Add(item);
            return item;
        }

        /// <summary>
        /// コレクションに、指定したコレクションの要素を追加します。
        /// </summary>
        /// <param name="items">追加するILSubItemオブジェクトのコレクション。</param>
        public void AddRange(ILSubItemCollection items)
        {
            // Each element goes through Add, so it gets the next Index and the row is laid out
            // once per element.
            lock (this)
            {
                foreach (ILSubItem item in items) Add(item);
            }
        }

        /// <summary>
        /// コレクションに、指定した配列の要素を追加します。
        /// </summary>
        /// <param name="items">追加するILSubItemオブジェクトの配列。</param>
        public void AddRange(ILSubItem[] items)
        {
            lock (this)
            {
                foreach (var item in items) Add(item);
            }
        }

        /// <summary>ILSubItemコレクションをクリアします。</summary>
        public void Clear()
        {
            lock (this)
            {
                // This empties the row's whole Controls collection, not only the controls held by
                // cells.
                _first.Controls.Clear();
                _subItems.Clear();
            }
        }

        /// <summary>ILSubItemがこのコレクションに含まれているかどうかを判断します。</summary>
        /// <param name="item">検索する項目。</param>
        /// <returns>item値がコレクション内に存在する場合はtrue、存在しない場合はfalse。</returns>
        public bool Contains(ILSubItem item)
        {
            return IndexOf(item) >= 0;
        }

        /// <summary>このコレクションで指定ILSubItemのインデックスを検索します。</summary>
        /// <param name="item">検索対象のILSubItem</param>
        /// <returns>コレクション内のItem項目のゼロから始まるインデックス。項目が見つからない場合は-1。</returns>
        public int IndexOf(ILSubItem item)
        {
            int index = -1;
            lock (this)
            {
                // The result is used as the first position whose Index matches the item's Index,
                // with Count meaning there is none. The walk below stops at the first cell with a
                // different Index (not found) or the first one that is the same object (found).
                // ILSubItem does not override Equals, so this comparison is by reference.
                index = _subItems.SortIndexOf(item, (e, v) => e.Index.CompareTo(v.Index));
                if (index.Equals(_subItems.Count))
                    index = -1;
                else
                    for (int i = index; i < _subItems.Count; i++)
                        if (!_subItems[i].Index.Equals(item.Index))
                        {
                            index = -1;
                            break;
                        }
                        else if (_subItems[i].Equals(item))
                        {
                            index = i;
                            break;
                        }
                // The run of equal indexes can end with the list and not hold the cell.
                if (index >= 0 && !_subItems[index].Equals(item))
                    index = -1;
            }
            return index;
        }

        /// <summary>コレクションのサイズが固定されているかどうかを示す値を取得します。</summary>
        public bool IsFixedSize { get { return false; } }

        /// <summary>コレクションが読み取り専用であるかどうかを示す値を取得します。</summary>
        public bool IsReadOnly { get { return false; } }

        /// <summary>特定のILSubItemをコレクションから削除します。</summary>
        /// <param name="item">削除するILSubItemオブジェクト。</param>
        public void Remove(ILSubItem item)
        {
            lock (this)
            {
                // A cell that is not in this collection leaves everything unchanged.
                int index = IndexOf(item);
                if (index < 0)
                    return;
                _subItems.RemoveAt(index);
                // Only the removed cell's own controls leave the row.
                foreach (var c in item.Controls) _first.Controls.Remove(c);
                // Later cells shift down one place, so their Index drops by one. For example,
                // removing index 1 from four cells turns indexes 2 and 3 into 1 and 2.
                for (int i = index; i < _subItems.Count; i++)
                {
                    var child = _subItems[i];
                    child.SetIndex(child.Index - 1);
                }
            }
        }

        /// <summary>
        /// ILSubItemCollectionコレクションから要素を削除します。
        /// </summary>
        /// <param name="index">削除するILSubItemのインデックスでゼロから始まります。</param>
        public void RemoveAt(int index)
        {
            lock (this)
            {
                // The controls are detached while the cell can still be read at this index. An
                // index out of range throws from the list indexer.
                foreach (var c in _subItems[index].Controls) _first.Controls.Remove(c);
                _subItems.RemoveAt(index);
                for (int i = index; i < _subItems.Count; i++)
                {
                    var child = _subItems[i];
                    child.SetIndex(child.Index - 1);
                }
            }
        }

        /// <summary>
        /// コレクション内の指定したインデックスにあるILSubItemを取得します。
        /// </summary>
        /// <param name="index">ILSubItemの位置を指定する、ゼロから始まるインデックス。</param>
        /// <returns>ILSubItemCollection内の指定したインデックス位置にあるILSubItem。</returns>
        public ILSubItem this[int index]
        {
            get { return _subItems[index]; }
        }

        /// <summary>
        /// コレクションの内容を1次元のSystem.Array（ILSubItem配列）にコピーします。
        /// </summary>
        /// <param name="array">コレクションからコピーした要素の格納先となる1次元のSystem.Array（ILSubItem配列）。</param>
        /// <param name="index">コピーの開始位置となる、array内のゼロから始まるインデックス。</param>
        public void CopyTo(ILSubItem[] array, int index)
        {
            _subItems.CopyTo(array, index);
        }

        /// <summary>コレクションに格納されているILSubItemの数を取得します。</summary>
        public int Count { get { return _subItems.Count; } }

        /// <summary>コレクションへの同期されたスレッド セーフなアクセスが提供されるかどうかを示す値を取得します。</summary>
        public bool IsSynchronized { get { return false; } }

        /// <summary>コレクションへのアクセスを同期するために使用できる、オブジェクトを取得します。</summary>
        public object SyncRoot
        {
            get { return _first; }
        }

        /// <summary>コレクションを反復処理する列挙子を返します。</summary>
        /// <returns>IEnumerator インターフェイスを実装するクラスのインスタンス</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // This enumerates the live list, so adding or removing cells during a foreach over
            // this collection makes the enumerator throw.
            return _subItems.GetEnumerator();
        }

        #region IList
        int IList.Add(object value)
        {
            return Add((ILSubItem)value);
        }

        void IList.Clear()
        {
            Clear();
        }

        bool IList.Contains(object value)
        {
            return Contains((ILSubItem)value);
        }

        int IList.IndexOf(object value)
        {
            return IndexOf((ILSubItem)value);
        }

        /// <summary>
        /// The position is ignored and the cell is appended, which keeps each Index equal to its
        /// position.
        /// </summary>
        void IList.Insert(int index, object value)
        {
            Add((ILSubItem)value);
        }

        bool IList.IsFixedSize
        {
            get { return IsFixedSize; }
        }

        bool IList.IsReadOnly
        {
            get { return IsReadOnly; }
        }

        void IList.Remove(object value)
        {
            Remove((ILSubItem)value);
        }

        void IList.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        object IList.this[int index]
        {
            get
            {
                return this[index];
            }
            set
            {
                // Cells cannot be replaced in place; only Add and Remove change the contents.
                throw new NotSupportedException();
            }
        }
        #endregion
        #region ICollection
        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_subItems).CopyTo(array, index);
        }

        int ICollection.Count
        {
            get { return Count; }
        }

        bool ICollection.IsSynchronized
        {
            get { return IsSynchronized; }
        }

        object ICollection.SyncRoot
        {
            get { return SyncRoot; }
        }
        #endregion
        #region IEnumerable
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
        #region IEnumerable<ILSubItem>
        IEnumerator<ILSubItem> IEnumerable<ILSubItem>.GetEnumerator()
        {
            return _subItems.GetEnumerator();
        }
        #endregion
    }
}
