/*
 * Holds the children of the current class as shared static state: a map by ID for lookups and a
 * list sorted by student number for display. SetChildren builds both new collections first and
 * only then swaps the references, so the old collections stay intact until the swap.
 */
using System;
using System.Collections.Generic;
using Simple.Collection;

namespace Bus.Core
{
    /// <summary>
    /// 幼儿（当前班级的孩子，由登录应答填写，见 UserInfo.InitLoginInfo）
    /// </summary>
    public class ChildInfo : IComparable<ChildInfo>
    {
        /// <summary>
        /// Keyed by child ID and read by GetChild.
        /// </summary>
        private static Dictionary<int, ChildInfo> s_children = new Dictionary<int, ChildInfo>();
        private static SortedArray<ChildInfo> s_current = new SortedArray<ChildInfo>(64);

        /// <summary>
        /// 当前班级的孩子（按学号排序）
        /// </summary>
        public static SortedArray<ChildInfo> CurrentChildren { get { return s_current; } }

        /// <summary>
        /// 孩子ID
        /// </summary>
        public int ID { get; private set; }
        /// <summary>
        /// 学号
        /// </summary>
        public string StuNum { get; private set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; private set; }

        internal ChildInfo(int id, string stuNum, string name)
        {
            ID = id;
            StuNum = stuNum;
            Name = name;
        }

        /// <summary>
        /// 获取当前班级中指定ID的孩子，没有时返回 null
        /// </summary>
        public static ChildInfo GetChild(int childID)
        {
            ChildInfo c;
            s_children.TryGetValue(childID, out c);
            return c;
        }

        /// <summary>
        /// 换成另一班孩子
        /// </summary>
        internal static void SetChildren(IEnumerable<ChildInfo> children)
        {
            var dict = new Dictionary<int, ChildInfo>();
            var lst = new SortedArray<ChildInfo>(64);
            foreach (var c in children)
            {
                // A repeated ID overwrites the earlier map entry, but both children are still
                // added to the sorted list.
                dict[c.ID] = c;
                lst.Add(c);
            }
            s_children = dict;
            s_current = lst;
        }

        public int CompareTo(ChildInfo other)
        {
            if (other == null) return -1;
            // The comparison is ordinal, so "10" sorts before "9". Equal student numbers fall back
            // to ID, so two different children do not compare equal.
            int r = string.CompareOrdinal(StuNum, other.StuNum);
            return r != 0 ? r : ID.CompareTo(other.ID);
        }

        public override string ToString() { return Name; }
    }
}
