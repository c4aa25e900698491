/*
 * Wraps the XML value that one child saved on one record page and counts how many teacher controls
 * it has filled. The public constructor binds the page and child and analyses the value at once.
 * The private constructor, Empty and the explicit conversions create unbound values whose count
 * stays 0 until SetPage and SetChild are called and AnalyseValue runs. After the first analysis,
 * assigning XValue recounts, and Update writes the value as a RecordData row keyed by child, page
 * instance, term and template.
 */
using System.Linq;
using System.Xml.Linq;
using Simple;
using Simple.DB;

namespace Bus.Core
{
    /// <summary>
    /// 一个孩子在一个页面上保存的值（&lt;page id oid viewtime change&gt;…&lt;/page&gt;）
    /// </summary>
    public class RecordValue
    {
        /// <summary>
        /// 空值（没有保存值的孩子得到它）
        /// </summary>
        public static readonly RecordValue Empty = new RecordValue();

        private XElement _xvalue;
        private RecordPage _page;
        private ChildInfo _child;

        private RecordValue() { }

        /// <summary>
        /// 创建并分析一个孩子在一个页面上的值
        /// </summary>
        public RecordValue(RecordPage page, ChildInfo child, XElement value)
        {
            _page = page;
            _child = child;
            _xvalue = value;
            AnalyseValue();
        }

        /// <summary>
        /// 是否为空值
        /// </summary>
        public bool IsEmpty { get { return _xvalue == null; } }

        /// <summary>
        /// 是否已绑定页面与孩子并分析过
        /// </summary>
        public bool IsAnalyse { get; private set; }

        /// <summary>
        /// 老师控件中已填写的数量
        /// </summary>
        public int TeacherDoneCount { get; private set; }

        /// <summary>
        /// 值的XML；设置后重新分析
        /// </summary>
        public XElement XValue
        {
            get { return _xvalue; }
            set
            {
                _xvalue = value;
                // Before the first analysis, a new value is only stored and not counted.
                if (IsAnalyse) AnalyseValue();
            }
        }

        internal void SetPage(RecordPage page) { _page = page; }

        internal void SetChild(ChildInfo child) { _child = child; }

        /// <summary>
        /// 分析值：按控件 id 对照页面定义，统计已填写的老师控件（type 含 0x2 且文本非空，与 RecordPage.GetTeacherDoneCount 同一规则）
        /// </summary>
        public void AnalyseValue()
        {
            TeacherDoneCount = 0;
            // With no page, no page XML or no value, the count stays 0 but the value is still
            // marked as analysed.
            if (_page != null && _page.XPage != null && _xvalue != null)
            {
                // Page controls and value elements are matched by their id attribute. A page
                // control counts when bit 0x2 of its type is set and the matching value text is
                // not empty. For example, type 3 with text "good" counts, while type 1, or type 2
                // with empty text, does not.
                TeacherDoneCount = (from l in _page.XPage.Elements()
                                    join r in _xvalue.Elements() on l.Attr("id") equals r.Attr("id")
                                    where (l.Attr("type").ToInt32(0) & 0x2) == 0x2 && !string.IsNullOrEmpty(r.Value)
                                    select l).Count();
            }
            IsAnalyse = true;
        }

        /// <summary>
        /// 保存到本地（RecordData，按孩子、实例、学期、模版各一行）
        /// </summary>
        /// <param name="submit">是否还需提交到服务器（记入 Stus，留待同步）</param>
        public void Update(bool submit)
        {
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                // REPLACE makes SQLite delete any row that clashes on a unique key before
                // inserting, so a repeated save overwrites rather than adds wherever the table's
                // key covers these columns.
                var query = new SQLQuery("REPLACE INTO RecordData (ChildID, Data, Stus, OID, CTID, MID) VALUES (@cid, @data, @stus, @oid, @ctid, @mid);");
                // Needs both page and child to be set. Stus 1 marks the row as still to be
                // submitted and 0 as saved only locally, and the XML is stored without formatting
                // whitespace.
                query.SetParmValue(_child.ID, _xvalue.ToString(SaveOptions.DisableFormatting), submit ? 1 : 0, _page.OID, _page.Parent.TermInfo.ID, _page.Parent.ID);
                db.ExeSql(query);
            }
        }

        public static explicit operator RecordValue(XElement value)
        {
            // The result is unbound and not analysed.
            return new RecordValue { _xvalue = value };
        }

        public static explicit operator RecordValue(string value)
        {
            // XElement.Parse throws on text that is not well-formed XML.
            return new RecordValue { _xvalue = XElement.Parse(value) };
        }

        public static explicit operator XElement(RecordValue value)
        {
            return value._xvalue;
        }
    }
}
