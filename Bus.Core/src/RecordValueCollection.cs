/*
 * Maps child IDs to one page's RecordValue objects and admits only IDs that ChildInfo.GetChild
 * resolves, so every stored value belongs to a known child. Reads never return null: a missing
 * child yields RecordValue.Empty, which callers test with IsEmpty. Writes through the indexer or
 * Add reuse an existing RecordValue instance and only replace its XML.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Bus.Core
{
    public class RecordValueCollection : IEnumerable<KeyValuePair<int, RecordValue>>
    {
        private Dictionary<int, RecordValue> _dict;
        private RecordPage _page;

        internal RecordValueCollection(RecordPage page, Dictionary<int, XElement> vdict)
        {
            this._page = page;
            // Entries whose key ChildInfo.GetChild cannot resolve are dropped rather than stored.
            this._dict = vdict.Where(k => ChildInfo.GetChild(k.Key) != null)
                .ToDictionary(k => k.Key, v => new RecordValue(page, ChildInfo.GetChild(v.Key), v.Value));
        }

        internal RecordValueCollection(RecordPage page, int capacity)
        {
            this._page = page;
            this._dict = new Dictionary<int, RecordValue>(capacity);
        }

        public RecordValue this[int childID]
        {
            get
            {
                RecordValue result = null;
                if (!this._dict.TryGetValue(childID, out result)) result = RecordValue.Empty;
                return result;
            }
            set
            {
                // A null value is ignored. For a known key the new XML goes into the existing
                // instance instead of replacing it, so references already held elsewhere stay
                // current.
                if (value != null)
                {
                    RecordValue val = null;
                    if (this._dict.TryGetValue(childID, out val))
                        val.XValue = (XElement)value;
                    else if (ChildInfo.GetChild(childID) != null)
                    {
                        // A value that is not yet analysed is first bound to this page and its
                        // child, so AnalyseValue can run against them.
                        if (!value.IsAnalyse)
                        {
                            value.SetPage(this._page);
                            value.SetChild(ChildInfo.GetChild(childID));
                            value.AnalyseValue();
                        }

                        this._dict.Add(childID, value);
                    }
                }
            }
        }
        public RecordValue Add(int childID, XElement xvalue)
        {
            RecordValue val = null;
            if (this._dict.ContainsKey(childID))
            {
                val = this._dict[childID];
                val.XValue = xvalue;
            }
            else
            {
                // Returns null when the child is unknown, so callers must check the result.
                ChildInfo child = ChildInfo.GetChild(childID);
                if (child != null)
                {
                    val = new RecordValue(_page, child, xvalue);
                    this._dict.Add(childID, val);
                }
            }
            return val;
        }

        public IEnumerator<KeyValuePair<int, RecordValue>> GetEnumerator()
        {
            return this._dict.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this._dict.GetEnumerator();
        }
    }
}
