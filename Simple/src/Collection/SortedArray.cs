/*
 * Keeps elements in ascending order of Comparer<T>.Default inside a List<T>, inserting each new
 * one with a binary search so that equal elements stay in insertion order. Removal and lookup
 * ignore the order and scan linearly for the same instance. Every operation locks one object: a
 * private lock when created synchronized, otherwise the list itself; only the synchronized mode
 * enumerates a snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Simple.Collection
{
    /// <summary>
    /// 有序数组。元素按其默认比较（IComparable）升序保存；比较相等的元素按加入的先后排列。
    /// </summary>
    public class SortedArray<T> : IEnumerable<T>
    {
        private readonly List<T> _items;
        private readonly IComparer<T> _comparer = Comparer<T>.Default;
        /// <summary>
        /// 同步锁；不同步时为 null。
        /// </summary>
        private readonly object _sync;

        /// <summary>
        /// 创建有序数组。
        /// </summary>
        /// <param name="capacity">初始容量</param>
        public SortedArray(int capacity) : this(capacity, false) { }

        /// <summary>
        /// 创建有序数组。
        /// </summary>
        /// <param name="capacity">初始容量</param>
        /// <param name="synchronized">是否供多个线程共用（加入、删除、清空与遍历互斥，遍历的是当时的副本）</param>
        public SortedArray(int capacity, bool synchronized)
        {
            _items = new List<T>(capacity);
            if (synchronized) _sync = new object();
        }

        /// <summary>
        /// 获取元素数量。
        /// </summary>
        public int Count { get { lock (Sync) { return _items.Count; } } }

        /// <summary>
        /// Unsynchronized arrays still lock, using the list itself as the lock object.
        /// </summary>
        private object Sync { get { return _sync ?? _items; } }

        /// <summary>
        /// 按顺序加入元素（排在与它相等的元素之后）。
        /// </summary>
        public void Add(T item)
        {
            lock (Sync)
            {
                // Upper-bound search for the first element that compares greater than item;
                // inserting 5 into [3,5,7]: mid 1 (5 <= 5) gives lo 2, mid 2 (7 > 5) gives hi 2,
                // so the new 5 goes at index 2, after the old one.
                int lo = 0, hi = _items.Count;
                while (lo < hi)
                {
                    int mid = (lo + hi) >> 1;
                    if (_comparer.Compare(_items[mid], item) <= 0) lo = mid + 1;
                    else hi = mid;
                }
                _items.Insert(lo, item);
            }
        }

        /// <summary>
        /// 删除这个元素本身（而不是与它比较相等的其它元素）。
        /// </summary>
        /// <returns>是否找到并删除</returns>
        public bool Remove(T item)
        {
            lock (Sync)
            {
                int i = IndexOf(item);
                if (i < 0) return false;
                _items.RemoveAt(i);
                return true;
            }
        }

        /// <summary>
        /// 是否包含这个元素本身。
        /// </summary>
        public bool Contains(T item)
        {
            lock (Sync) { return IndexOf(item) >= 0; }
        }

        /// <summary>
        /// 清空。
        /// </summary>
        public void Clear()
        {
            lock (Sync) { _items.Clear(); }
        }

        private int IndexOf(T item)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                // For class types only identity counts, so an equal but distinct object is not
                // found; value types and interface types also match by default equality.
                if (ReferenceEquals(_items[i], item) || (!typeof(T).IsClass && EqualityComparer<T>.Default.Equals(_items[i], item)))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// 按顺序遍历。
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            // Without a lock object the live list is walked unlocked, and changing it during
            // enumeration makes the List enumerator throw.
            if (_sync == null) return _items.GetEnumerator();
            // The copy is taken under the lock, so the enumeration that follows runs unlocked on a
            // snapshot.
            lock (_sync) { return ((IEnumerable<T>)_items.ToArray()).GetEnumerator(); }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
