/*
 * Holds one relation between a page and a record item, read from an XML element. It orders these
 * relations by Sort, so a list of them can be sorted with the standard comparers.
 */
using System;
using System.Xml.Linq;
using Simple;

namespace Bus.Core
{
    /// <summary>
    /// 题板与记录项关系
    /// </summary>
    public class RecordMPRelat : IComparable, IComparable<RecordMPRelat>
    {
        /// <summary>
        /// 所属页面ID
        /// </summary>
        public int PageID { get; private set; }
        /// <summary>
        /// 所属实例ID
        /// </summary>
        public int OID { get; private set; }
        /// <summary>
        /// 记录项排序
        /// </summary>
        public int Sort { get; set; }
        /// <summary>
        /// 记录项状态
        /// </summary>
        public int Stus { get; private set; }
        /// <summary>
        /// Each of the oid, pid, sort and stus attributes must be present, because Value is read on
        /// the result of Attribute and a missing attribute throws. Text that does not parse falls
        /// back to the 0 passed to ToInt32.
        /// </summary>
        public RecordMPRelat(XElement r)
        {
            this.OID = r.Attribute("oid").Value.ToInt32(0);
            this.PageID = r.Attribute("pid").Value.ToInt32(0);
            this.Sort = r.Attribute("sort").Value.ToInt32(0);
            this.Stus = r.Attribute("stus").Value.ToInt32(0);
        }

        public int CompareTo(RecordMPRelat other)
        {
            // A null other sorts after this relation.
            if (other == null) return -1;
            return this.Sort.CompareTo(other.Sort);
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as RecordMPRelat);
        }
    }
}
