/*
 * Represents one page of a record model, built from its XML definition, and keeps each child's
 * saved value for it in a RecordValueCollection. The constructor analyses the XML at once, so ID,
 * Name, State and the control counts are ready before any data is loaded. LoadValueData fills the
 * values from the RecordData table of the user database, keyed by OID and the parent's term and
 * model IDs. The teacher-mode copy methods wrap page data for many children in one region document
 * and send it through SubTrace. When the send succeeds they refresh the local values.
 */
using System;
using System.Xml.Linq;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Simple;
using Simple.Net;
using Simple.DB;
using Bus.Tools;
using System.Runtime.CompilerServices;

namespace Bus.Core
{
    /// <summary>
    /// 页面
    /// </summary>
    public class RecordPage : IComparable, IComparable<RecordPage>
    {
        private int _id;
        private int _sort;
        private string _name = string.Empty;

        private XElement _xPage;
        private int _userCtrl;
        private int _teacherCtrl;
        private int _totalCtrl;

        private RecordModel _parent;
        private RecordValueCollection _values;

        private GeneralState _state = GeneralState.Enable;

        /// <summary>
        /// 页面ID
        /// </summary>
        public int ID { get { return _id; } }
        /// <summary>
        /// 实例 ID
        /// </summary>
        public int OID { get; private set; }
        /// <summary>
        /// 排序
        /// </summary>
        public int Sort { get { return _sort; } set { _sort = value; } }
        /// <summary>
        /// 页面名称
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// XML 页面定义
        /// </summary>
        public XElement XPage { get { return _xPage; } }
        /// <summary>
        /// 用户录入控件数
        /// </summary>
        public int UserCtrlCount { get { return _userCtrl; } }
        /// <summary>
        /// 教师录入控件数
        /// </summary>
        public int TeacherCtrlCount { get { return _teacherCtrl; } }
        /// <summary>
        /// 页面总控件数
        /// </summary>
        public int TotalCtrlCount { get { return _totalCtrl; } }
        /// <summary>
        /// 当前所属的记录模型
        /// </summary>
        public RecordModel Parent { get { return _parent; } }
        /// <summary>
        /// 记录模型的错数据集合
        /// </summary>
        public RecordValueCollection Values { get { return _values; } }
        /// <summary>
        /// 页面状态
        /// </summary>
        public GeneralState State { get { return _state; } set { _state = value; } }

        internal RecordPage(RecordModel owner, int oid, int sort, XElement pageNode)
        {
            this._parent = owner;
            this._xPage = pageNode;
            this.OID = oid;
            this._sort = sort;
            // Capacity is sized to the current child count, because values are keyed one per
            // child.
            this._values = new RecordValueCollection(this, ChildInfo.CurrentChildren.Count);
            this.AnalysePage();
        }
        #region 类方法
        /// <summary>
        /// 分析页面的结构和控件
        /// </summary>
        public void AnalysePage()
        {
            // With no XML definition, the page keeps ID 0, an empty name and zero counts.
            if (_xPage == null) return;

            // An unparsable id leaves _id at 0 through TryParse. A missing ename or a non-numeric
            // stus throws instead.
            int.TryParse(_xPage.Attribute("id").Value, out _id);
            _name = _xPage.Attribute("ename").Value;
            if (_xPage.Attribute("stus") != null)
                _state = (GeneralState)int.Parse(_xPage.Attribute("stus").Value);
            else
                _state = GeneralState.Enable;

            _userCtrl = _totalCtrl = 0;

            XElement[] controls = _xPage.Elements().ToArray();

            _userCtrl = _teacherCtrl = _totalCtrl = 0;

            int intType;
            // Each control's type is a bitmask: bit 0x1 marks user input and bit 0x2 marks teacher
            // input. A control of type 3 counts once for users, once for teachers and twice in
            // _totalCtrl. The total is therefore the sum of the two counts rather than the number
            // of controls. Controls without a type attribute are not counted.
            foreach (XElement ctrl in controls)
            {
                if (ctrl.Attribute("type") != null)
                {
                    intType = int.Parse(ctrl.Attribute("type").Value);
                    if ((intType & 0x1) == 0x1) { _userCtrl++; _totalCtrl++; }
                    if ((intType & 0x2) == 0x2) { _teacherCtrl++; _totalCtrl++; }
                }
            }
        }
        /// <summary>
        /// 载入数据
        /// </summary>
        public void LoadValueData()
        {
            // Opens a connection only for this load and disposes it afterwards. The overload lets
            // one connection be shared across many pages.
            using (SQLiter dbAccess = new SQLiter(Pather.UserDBFile))
            {
                this.LoadValueData(dbAccess);
            }
        }
        /// <summary>
        /// 载入数据
        /// </summary>
        /// <param name="dbConnecter">数据访问器</param>
        public void LoadValueData(SQLiter dbConnecter)
        {
            // Selects rows for this page instance within the parent's term and model. Each row's
            // Data column holds one child's saved XML for this page.
            List<object[]> arrDatas = dbConnecter.GetArray(
                string.Format("SELECT ChildID,Data,Stus FROM RecordData WHERE OID={0} AND CTID={1} AND MID={2};", OID, Parent.TermInfo.ID, Parent.ID)
                );
            if (arrDatas != null && arrDatas.Count > 0)
            {
                foreach (object[] arrData in arrDatas)
                {
                    // The (int) unboxing needs ChildID to come back as a boxed Int32. Data must
                    // parse as XML, or XElement.Parse throws and ends the loop. Add skips rows for
                    // children that ChildInfo does not resolve.
                    _values.Add((int)arrData[0], XElement.Parse(arrData[1].ToString()));
                }
            }
        }
        /// <summary>
        /// 类型转为文本输入
        /// </summary>
        /// <returns>返回文本输入</returns>
        public override string ToString() { return _name; }
        #endregion

        #region 接口方法
        /// <summary>
        /// A null other sorts after this page; otherwise pages are ordered by Sort.
        /// </summary>
        public int CompareTo(RecordPage other)
        {
            if (other == null) return -1;
            return _sort.CompareTo(other._sort);
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as RecordPage);
        }
        #endregion

        #region 教师录入
        /// <summary>
        /// 获取指定孩子，此页在当前录入中已完成的录入数
        /// </summary>
        /// <param name="childID">指定孩子的ID</param>
        /// <returns>返回已完成录入的数量</returns>
        public int GetTeacherDoneCount(int childID)
        {
            using (SQLiter dbAccess = new SQLiter(Pather.UserDBFile))
            {
                return this.GetTeacherDoneCount(dbAccess, childID);
            }
        }
        /// <summary>
        /// 获取指定孩子，此页在当前录入中已完成的录入数
        /// </summary>
        /// <param name="dbConnecter">数据访问器</param>
        /// <param name="childID">指定孩子的ID</param>
        /// <returns>返回已完成录入的数量</returns>
        public int GetTeacherDoneCount(SQLiter dbConnecter, int childID)
        {
            int result = 0;
            XElement xContext = null;
            // Only the scalar Data for this child, page instance, model and term is read. No row,
            // or XML that fails to parse, gives a result of 0.
            object objValue = dbConnecter.GetScalar(
                string.Format("SELECT Data FROM RecordData WHERE ChildID={0} AND MID={1} AND OID={2} AND CTID={3};", childID, _parent.ID, OID, _parent.TermInfo.ID)
                );
            if (objValue != null)
            {
                try { xContext = XElement.Parse(objValue.ToString(), LoadOptions.None); }
                catch { xContext = null; }
            }
            if (xContext != null)
            {
                // Saved elements are paired with page controls by equal id attribute, so every
                // element on both sides needs an id or the join throws. Example: controls a (type
                // 2), b (type 1) and c (type 3), saved as a="x", b="y" and c="", count 1. b lacks
                // bit 0x2, and c's text is empty.
                var vi = from l in this._xPage.Elements() join r in xContext.Elements() on l.Attribute("id").Value equals r.Attribute("id").Value
                         select new { Ctrl = l, Value = r };
                foreach (var o in vi.ToArray())
                {
                    if (o.Ctrl.Attribute("type") != null && (int.Parse(o.Ctrl.Attribute("type").Value) & 0x2) == 0x2 && !string.IsNullOrEmpty(o.Value.Value))
                        result++;
                }
            }
            return result;
        }
        /// <summary>
        /// 录入作者拷贝此作者录入数据到其它孩子，教师模式
        /// </summary>
        /// <param name="data">需要拷到其它孩子的数据</param>
        /// <param name="childs">需要拷贝到的孩子集合</param>
        /// <param name="viewTime">录入时间</param>
        public void CopyPDataToChilds(string data, ChildInfo[] childs, DateTime viewTime)
        {
            // Does nothing for a null or empty child array.
            if (childs == null || childs.Length < 1) return;

            StringBuilder sbData = new StringBuilder(1024);

            XElement xdata = XElement.Parse(data);
            // Data without an oid gets this page's id and oid stamped on, overwriting any id it
            // had. viewtime is always set, in the sortable "s" format.
            if (xdata.Attribute("oid") == null)
            {
                xdata.SetAttributeValue("id", _id);
                xdata.SetAttributeValue("oid", OID);
            }
            xdata.SetAttributeValue("viewtime", viewTime.ToString("s"));
            data = xdata.Trim();

            // The batch has the shape <region><child id="N">data</child>...</region>, with one
            // child element per target child, each carrying the same data.
            sbData.Append("<region>");
            foreach (ChildInfo child in childs)
            {
                sbData.AppendFormat("<child id=\"{0}\">{1}</child>", child.ID, data);
            }
            sbData.Append("</region>");

            string xContext = sbData.ToString();
            // SubTrace either returns true or throws, so after a server failure the local values
            // here stay unchanged.
            bool success = SubTrace(this.Parent.TermInfo.ID, Parent.ID, viewTime, xContext);
            if (success)
            {
                // The local update looks for a page element under each child. This path therefore
                // expects the root of data to be named page.
                XElement[] xpages = XElement.Parse(xContext).Elements("child").ToArray();
                int childID = 0;
                foreach (XElement xpage in xpages)
                {
                    childID = Simple.Expansion.ToInt32(xpage.Attribute("id").Value, 0);
                    // An existing value takes the new XML in place. Otherwise the element is
                    // converted and stored through the indexer, which adds it only for a child
                    // that ChildInfo knows. Update(false) is then called on the value read back.
                    if (!this.Values[childID].IsEmpty)
                        this.Values[childID].XValue = xpage.Element("page");
                    else
                        this.Values[childID] = (RecordValue)xpage.Element("page");
                    this.Values[childID].Update(false);
                }
            }
        }
        /// <summary>
        /// 录入作者拷贝此作者录入数据到其它孩子，教师模式
        /// </summary>
        /// <param name="data">需要拷到其它孩子的数据</param>
        /// <param name="childs">需要拷贝到的孩子集合</param>
        /// <param name="viewTime">录入时间</param>
        public void CopyEDataToChilds(string data, int max, ChildInfo[] childs, DateTime viewTime)
        {
            // Here data is a single control element, which is merged into each child's existing
            // page rather than replacing the whole page.
            if (childs == null || childs.Length < 1) return;

            XElement xdata = XElement.Parse(data);

            XElement xviewData = null;
            string viewData = string.Empty;
            XElement[] xdatas = null;

            StringBuilder sbData = new StringBuilder(1024);
            sbData.Append("<region>");

            foreach (ChildInfo child in childs)
            {
                if (this._values[child.ID].IsEmpty)
                {
                    // A child with no value gets a fresh page wrapping the control. The format
                    // indexes are {0} id, {1} oid, {2} data, {3} viewtime and {4} change time.
                    viewData = string.Format("<page id=\"{0}\" oid=\"{1}\" viewtime=\"{3:s}\" change=\"{4:s}\">{2}</page>", this._id, this.OID, data, viewTime, XDate.Now);
                }
                else
                {
                    xviewData = (XElement)this._values[child.ID];
                    // Looks in the child's page for an element with the same name and id. A match
                    // is merged in place; otherwise a new element carrying only the id is created,
                    // merged and appended.
                    xdatas = xviewData.Elements(xdata.Name).Where(e => e.Attribute("id") != null && xdata.Attribute("id") != null && e.Attribute("id").Value.Equals(xdata.Attribute("id").Value)).ToArray();
                    if (xdatas.Length > 0) SetECopyData(xdata, xdatas[0], max);
                    else
                    {
                        XElement xvalue = new XElement(xdata.Name, xdata.Attribute("id"));
                        SetECopyData(xdata, xvalue, max);
                        xviewData.Add(xvalue);
                    }
                    xviewData.SetAttributeValue("viewtime", viewTime.ToString("s"));
                    xviewData.SetAttributeValue("change", XDate.Now.ToString("s"));
                    if (xviewData.Attribute("oid") == null)
                        xviewData.SetAttributeValue("oid", OID);
                    viewData = xviewData.Trim();
                }
                sbData.AppendFormat("<child id=\"{0}\">{1}</child>", child.ID, viewData);
                // The in-memory value is replaced before the upload. If SubTrace throws, these
                // values already hold the merged data, but Update has not run.
                this._values[child.ID] = (RecordValue)viewData;
            }

            sbData.Append("</region>");


            bool success = SubTrace(this.Parent.TermInfo.ID, Parent.ID, viewTime, sbData.ToString());
            Bus.Tools.Expansion.Clear(sbData);
            sbData = null;

            if (success)
            {
                RecordValue xvalue = null;
                foreach (ChildInfo child in childs)
                {
                    xvalue = this._values[child.ID];
                    // Update(false) runs only for values that are not empty.
                    if (!xvalue.IsEmpty)
                        xvalue.Update(false);
                }
            }
        }
        /// <summary>
        /// Sends the region XML, compressed by ZlibCompress, to SubChildsTrace, and throws on a
        /// non-zero response code. If the reply text is not above zero (ToInt32 with fallback 0),
        /// it resends the uncompressed XML to SubChildsTraceEx. It then throws unless that reply is
        /// at least 1. Every path that does not throw returns true.
        /// </summary>
        private static bool SubTrace(int termid, int modelid, DateTime viewTime, string xml)
        {
            bool result = false;

            THHPResponse response = ReqHelper.Get("UserCore.ModelService:SubChildsTrace", termid, modelid, viewTime.SqlFmt(), ZlibCompress.CompressString(xml));
            string rlt = response.ReceiveText();
            response.Close(); response.Dispose();
            if (response.ResponseCode != 0) throw new Exception(string.Format("Server Error : {0}\r\n{1}", response.ResponseCode, rlt));
            if (rlt.ToInt32(0) <= 0)
            {
                response = ReqHelper.Get("UserCore.ModelService:SubChildsTraceEx", termid, modelid, viewTime.SqlFmt(), xml);
                rlt = response.ReceiveText();
                response.Close(); response.Dispose();
                if (response.ResponseCode != 0 || rlt.ToInt32(0) < 1) throw new Exception(string.Format("Server Error : {0}\r\n{1}", response.ResponseCode, rlt));
                else result = true;
            }
            else result = true;

            return result;
        }
        private void SetECopyData(XElement xdata, XElement xvalue, int max)
        {
            // A missing or empty id or oid on the source is filled from this page before copying.
            if (Simple.Expansion.Attr(xdata, "id").IsNullOrEmpty()) xdata.SetAttributeValue("id", this._id);
            if (Simple.Expansion.Attr(xdata, "oid").IsNullOrEmpty()) xdata.SetAttributeValue("oid", this.OID);
            // input and textarea copy only the data attribute, which must exist. album and video
            // merge one attachment. Any other control copies its text value.
            switch (xdata.Name.LocalName.ToLower())
            {
                case "input":
                case "textarea":
                    xvalue.SetAttributeValue("data", xdata.Attribute("data").Value);
                    break;
                case "album":
                case "video":
                    // Only the source's first attachment is used, matched by path without regard
                    // to case. Below max, a new path is appended. At or above max, the new path
                    // instead replaces the path of the last existing attachment. Example: with max
                    // 3 and 3 attachments, a new path overwrites the third one's path; with max 0
                    // and no attachments, nothing changes.
                    int count = xvalue.Elements().Count();
                    if (count < max)
                    {
                        XElement xattach = xdata.Elements().First();
                        if (xvalue.Elements().Where(v => v.Attribute("path").Value.Equals(xattach.Attribute("path").Value, StringComparison.CurrentCultureIgnoreCase)).Count() < 1)
                            xvalue.Add(xattach);
                    }
                    else if (count > 0)
                    {
                        XElement xattach = xdata.Elements().First();
                        if (xvalue.Elements().Where(v => v.Attribute("path").Value.Equals(xattach.Attribute("path").Value, StringComparison.CurrentCultureIgnoreCase)).Count() < 1)
                            xvalue.Elements().Last().SetAttributeValue("path", xattach.Attribute("path").Value);
                    }
                    break;
                default:
                    xvalue.SetValue(xdata.Value);
                    break;
            }
        }
        #endregion
    }
}
