/*
 * Keeps one record template in memory, loaded from the Model table of the user database. Refresh
 * parses the stored XML into relation entries, a page-XML map keyed by page id and RecordPage
 * objects. SyncModelInfo asks the remote service for changes, merges relations and page XML into
 * the held XML, saves the whole template through Update and calls Refresh, so the in-memory state
 * is rebuilt from what was saved. GetModelChanges tries a compressed request first and falls back
 * to RequestModelXml, which fetches the template and then each page one by one.
 */
using System;
using System.Data;
using System.Xml.Linq;
using Bus.Tools;
using Simple;
using System.Linq;
using System.Collections.Generic;
using Simple.Collection;
using Simple.Net;

namespace Bus.Core
{
    /// <summary>
    /// 记录模版
    /// </summary>
    public class RecordModel
    {
        /// <summary>
        /// 模版ID
        /// </summary>
        private int _id;
        /// <summary>
        /// 模版中老师控件的数量
        /// </summary>
        private int _teacherCtrlCount;
        /// <summary>
        /// 模版XML
        /// </summary>
        private XElement _modelXml;
        /// <summary>
        /// 模版名称
        /// </summary>
        private string _mname = string.Empty;
        /// <summary>
        /// 修改时间
        /// </summary>
        private DateTime _lastModify = XDate.MinValue;
        /// <summary>
        /// 记录模版对应的上课对象信息
        /// </summary>
        private ClassTerm _termInfo;
        /// <summary>
        /// 模版创建时间
        /// </summary>
        private DateTime _createTime = XDate.MinValue;
        /// <summary>
        /// 模版中包含的页面
        /// </summary>
        private SortedArray<RecordPage> _pages;
        /// <summary>
        /// 模版中包含的页面XML
        /// </summary>
        private Dictionary<int, XElement> _xPages;
        /// <summary>
        /// 模版中包含页面对应的信息
        /// </summary>
        private SortedArray<RecordMPRelat> _relats;
        /// <summary>
        /// 模版ID
        /// </summary>
        public int ID { get { return _id; } }
        /// <summary>
        /// 当前用户的模版XML
        /// </summary>
        public XElement ModelXml { get { return _modelXml; } }
        /// <summary>
        /// 模版名称
        /// </summary>
        public string ModelName { get { return _mname; } }
        /// <summary>
        /// 修改时间
        /// </summary>
        public DateTime LastModify { get { return _lastModify; } }
        /// <summary>
        /// 模版创建时间
        /// </summary>
        public DateTime CreateTime { get { return _createTime; } }
        /// <summary>
        /// 当前模版中记录的上课对象信息
        /// </summary>
        public ClassTerm TermInfo { get { return _termInfo; } }
        /// <summary>
        /// 模版中包含的页面
        /// </summary>
        public SortedArray<RecordPage> Pages { get { return _pages; } }
        /// <summary>
        /// 模版中老师控件的数量
        /// </summary>
        public int TeacherCtrlCount { get { return _teacherCtrlCount; } }
        /// <summary>
        /// 创建一个记录模版
        /// </summary>
        /// <param name="id">模版ID</param>
        public RecordModel(int id)
        {
            _id = id;
            // The term comes from the shared current class info and is stored before Refresh runs,
            // so it is already set while the pages are built.
            SetTermInfo(ClassInfo.Current.CurrentTerm);
            Refresh();
        }

        /// <summary>
        /// 从文件中重新读取模版
        /// </summary>
        public void Refresh()
        {
            object[] row = null;
            using (var db = new Simple.DB.SQLiter(Pather.UserDBFile))
            {
                // Reads one row: column 0 is the template XML, column 1 the local save time that
                // Update writes, and column 2 the value Update takes from the XML's in attribute.
                row = db.GetRow(string.Format("SELECT MXML, Change, Intime FROM Model WHERE ID={0}", _id));
            }
            if (row != null && row.Length > 0)
            {
                _modelXml = XElement.Parse(row[0].ToString());
                // Relation elements whose Stus is zero are dropped here, so relations marked stus
                // 0 by a saved sync vanish on reload.
                var rs = _modelXml.Descendants("r").Select(r => new RecordMPRelat(r)).Where(r => r.Stus != 0).ToArray();
                // When every relation is filtered out, the template is treated as empty and gets a
                // bare book element. LastModify and CreateTime keep their previous values, because
                // the return comes before they are read.
                if (rs.Length < 1)
                {
                    _modelXml = new XElement("book", new XAttribute("id", ID));
                    _pages = new SortedArray<RecordPage>(96);
                    _relats = new SortedArray<RecordMPRelat>(96);
                    _xPages = new Dictionary<int, XElement>(96);
                    return;
                }
                _lastModify = Simple.Expansion.ToDateTime(row[1], XDate.MinValue);
                _createTime = Simple.Expansion.ToDateTime(row[2], XDate.MinValue);
                _relats = new SortedArray<RecordMPRelat>(rs.Length);
                foreach (var item in rs)
                {
                    _relats.Add(item);
                }
                // Maps each page element by its id attribute. Two pages with the same id make
                // ToDictionary throw.
                _xPages = _modelXml.Descendants("page").ToDictionary(k => k.Attribute("id").Value.ToInt32(0), v => v);
                _pages = new SortedArray<RecordPage>(_relats.Count);
                foreach (var item in _relats)
                {
                    // One RecordPage is built per kept relation, from the relation's OID and Sort
                    // and the XML of the page it points at. A relation whose PageID has no page
                    // element throws KeyNotFoundException, and two relations on one page share the
                    // same XElement.
                    _pages.Add(new RecordPage(this, item.OID, item.Sort, _xPages[item.PageID]));
                }
                // The total is taken over all pages: pages with 3, 0 and 2 teacher controls give
                // 5.
                _teacherCtrlCount = _pages.Sum(p => p.TeacherCtrlCount);
            }
            else
            {
                // With no stored row, the template starts from an empty book element with this ID,
                // and the times keep their previous values.
                _modelXml = new XElement("book", new XAttribute("id", ID));
                _pages = new SortedArray<RecordPage>(96);
                _relats = new SortedArray<RecordMPRelat>(96);
                _xPages = new Dictionary<int, XElement>(96);
            }
        }

        /// <summary>
        /// 获取老师已完整制作的页面数
        /// </summary>
        /// <param name="childID">对象ID</param>
        /// <returns></returns>
        public int GetTeacherDoneCount(int childID)
        {
            // Sums each page's done count for the given object, so pages reporting 2 and 1 give 3.
            // Every page's Values is indexed by childID directly.
            return _pages.Sum(p => p.Values[childID].TeacherDoneCount);
        }

        /// <summary>
        /// 同步记录
        /// </summary>
        public void SyncModelInfo()
        {
            // A template whose XML has no rs element asks for everything since XDate.MinValue.
            // Otherwise it asks only for changes after LastModify, which Refresh read from the
            // Change column that Update sets to the local save time.
            var changes = GetModelChanges(ID, _modelXml.Element("rs") == null ? XDate.MinValue : LastModify);
            var pgxs = changes.Descendants("page").ToArray();
            // Snapshot of the relations held before this sync, keyed by OID, which later steps use
            // to tell new relations from existing ones. Duplicate OIDs make ToDictionary throw.
            var rdict = _relats.ToDictionary(k => k.OID, v => v);
            // Attributes on the change root mean template-level data changed. They are copied onto
            // the held XML, overwriting attributes with the same name.
            if (changes.HasAttributes)
            {
                var attrs = changes.Attributes();
                foreach (var item in attrs)
                {
                    ModelXml.SetAttributeValue(item.Name, item.Value);
                }
                var reles = changes.Descendants("r");
                // Pairs each incoming relation with the held relation of the same oid. Incoming
                // relations without a match are not in this join and are handled by the loop after
                // it.
                var sumRels = reles.Join(_relats, o => o.Attribute("oid").Value.ToInt32(0), i => i.OID,
                    (o, i) => new { Out = o, In = i });
                foreach (var item in sumRels)
                {
                    // A stus of 0 deletes the relation and the first page with its OID. Any other
                    // value keeps the relation and applies the new sort.
                    if (Simple.Expansion.Attr(item.Out, "stus", -1) == "0")
                    {
                        _relats.Remove(item.In);
                        var delps = _pages.Where(p => p.OID.Equals(item.In.OID)).ToArray();
                        if (delps.Length > 0)
                        {
                            _pages.Remove(delps[0]);
                        }
                    }
                    else
                    {
                        item.In.Sort = item.Out.Attribute("sort").Value.ToInt32(0);
                    }
                }
                // A relation unknown before the sync is added only when its stus is exactly 1;
                // with any other stus it is ignored.
                foreach (var item in reles.Where(r => !rdict.ContainsKey(Simple.Expansion.ToInt32(r.Attribute("oid").Value, 0))))
                {
                    if (Simple.Expansion.Attr(item, "stus") == "1")
                    {
                        _relats.Add(new RecordMPRelat(item));
                    }
                }
            }
            if (pgxs.Length > 0)
            {
                foreach (var item in pgxs)
                {
                    int pid = item.Attribute("id").Value.ToInt32(0);
                    // A known page keeps its XElement instance, so the entry in _xPages stays the
                    // same object. Its attributes are overwritten and all its children replaced.
                    if (_xPages.ContainsKey(pid))
                    {
                        var oldpx = _xPages[pid];
                        var attrs = item.Attributes();
                        foreach (var attr in attrs)
                        {
                            oldpx.SetAttributeValue(attr.Name, attr.Value);
                        }
                        oldpx.RemoveNodes();
                        var nodes = item.Elements().ToArray();
                        oldpx.Add(nodes);
                        // Each page built on this page id re-reads its XML and takes the sort of
                        // its relation from the snapshot.
                        foreach (var p in _pages.Where(op => op.ID.Equals(pid)))
                        {
                            p.AnalysePage();
                            p.Sort = rdict[p.OID].Sort;
                        }
                    }
                    else
                    {
                        // Detaching the element from the change document first moves this same
                        // instance into ModelXml. Adding an element that still has a parent would
                        // add a copy, and then the entry in _xPages would not be the element that
                        // gets saved.
                        item.Remove();
                        ModelXml.Add(item);
                        _xPages.Add(pid, item);
                    }
                }
                // Relations added during this sync get their pages only now, after any new page
                // XML has been stored in _xPages.
                foreach (var item in _relats.Where(r => !rdict.ContainsKey(r.OID)))
                {
                    _pages.Add(new RecordPage(this, item.OID, item.Sort, _xPages[item.PageID]));
                }
                _teacherCtrlCount = _pages.Sum(p => p.TeacherCtrlCount);
            }
            // Any change saves the template and rebuilds everything from it, so the edits above
            // are replaced by what Refresh reads back.
            if (changes.HasAttributes || pgxs.Length > 0)
            {
                // The incoming rs becomes the held one, and the old rs is removed. For example,
                // held oids 1, 2 and 3 with incoming oids 2 and 4 give an rs holding 2, 4, 1 and
                // 3, placed first in the template XML.
                var rs = changes.Element("rs");
                if (rs != null)
                {
                    var orgrs = ModelXml.Element("rs");
                    if (orgrs != null)
                    {
                        // The changes list only the changed relations; stored ones they do not name
                        // are kept.
                        rs.Add(orgrs.Elements("r").Where(o => !rs.Elements("r").Any(r => r.Attribute("oid").Value == o.Attribute("oid").Value)).ToArray());
                        orgrs.Remove();
                    }
                    rs.Remove();
                    ModelXml.AddFirst(rs);
                }
                // Update stamps the Change column with the current time. After Refresh that time
                // becomes LastModify and the lower bound of the next sync.
                Update(ModelXml);
                _pages.Clear();
                _relats.Clear();
                _xPages.Clear();
                Refresh();
            }
            rdict.Clear();
            rdict = null;
            pgxs = null;
        }

        /// <summary>
        /// (补全后的建议使用GetModelChanges)从远程获取模版内容
        /// </summary>
        /// <param name="mid">模版ID</param>
        /// <param name="lastTime">最后修改时间</param>
        /// <returns>返回模版XML</returns>
		public static XElement RequestModelXml(int mid, DateTime lastTime)
        {
            XElement root = null;
            THHPResponse resp = null;
            // Allows up to four attempts. Each failure, whether a non-zero response code or an
            // exception, increments retryCount, and the fourth failure brings it to 4 and throws.
            int retryCount = 0;
            try
            {
                while (true)
                {
                    try
                    {
                        resp = ReqHelper.Get(7, 1, "UserCore.ModelService:GetSchModelChanges", new object[] { mid, lastTime });
                        string reply = resp.ReceiveText();
                        resp.Dispose();
                        if (!resp.ResponseCode.Equals(0))
                        {
                            // On the fourth attempt this throw happens inside the try, so the
                            // catch below counts it again (5) and rethrows it wrapped.
                            if (++retryCount < 4)
                            {
                                continue;
                            }
                            throw new Exception(string.Format("获取模版异常：{0} --> {1}", resp.ResponseCode, reply));
                        }
                        else
                        {
                            root = XElement.Parse(reply);
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        Simple.Simlog.TraceError("获取模版异常", ex);
                        if (resp != null) { resp.Dispose(); }
                        if (++retryCount < 4)
                        {
                            continue;
                        }
                        throw new Exception("获取模版异常", ex);
                    }
                }
                if (root != null)
                {
                    // The retry counter starts again for each page, so four failures of one page
                    // abort the whole fetch.
                    var placeholders = root.Descendants("p").ToArray();
                    // Each p element is a placeholder whose id names a page to fetch. The fetched
                    // page is appended at the end of root, not at the placeholder's position.
                    foreach (var placeholder in placeholders)
                    {
                        retryCount = 0;
                        while (true)
                        {
                            try
                            {
                                resp = ReqHelper.Get(7, 1, "UserCore.ModelService:GetSchPage", new object[] { placeholder.Attribute("id").Value });
                                string reply = resp.ReceiveText();
                                resp.Dispose();
                                if (!resp.ResponseCode.Equals(0))
                                {
                                    if (++retryCount < 4)
                                    {
                                        continue;
                                    }
                                    throw new Exception(string.Format("获取页面异常：{0} --> {1}", resp.ResponseCode, reply));
                                }
                                else
                                {
                                    var page = XElement.Parse(reply);
                                    placeholder.Remove();
                                    root.Add(page);
                                }
                                break;
                            }
                            catch (Exception ex)
                            {
                                Simple.Simlog.TraceError("获取页面异常", ex);
                                if (resp != null) { resp.Dispose(); }
                                if (++retryCount < 4)
                                {
                                    continue;
                                }
                                throw new Exception("获取页面异常", ex);
                            }
                        }
                    }
                }
                else
                {
                    throw new Exception("获取模版出现意料之外的异常。");
                }
            }
            finally
            {
                // The last response is disposed on every exit, including when an exception
                // escapes.
                if (resp != null) { resp.Dispose(); }
            }
            // The result holds the change data with each placeholder replaced by its full page
            // element.
            return root;
        }

        /// <summary>
        /// 获取模版内容（优先获取完整模版，其次为获取更改的节点返回未压缩的XML对象）
        /// </summary>
        /// <param name="mid">模版ID</param>
        /// <param name="lastTime">上次更改时间</param>
        /// <returns>返回模版XML</returns>
        public static XElement GetModelChanges(int mid, DateTime lastTime)
        {
            XElement root = null;
            THHPResponse resp = null;
            int retryCount = 0;
            // Allows up to four tries of the compressed call. The reply is Zlib-decompressed
            // before parsing.
            while (true)
            {
                try
                {
                    resp = ReqHelper.Get(7, 1, "UserCore.ModelService:GetSchModelChangesExc", new object[] { mid, lastTime });
                    string reply = resp.ReceiveText();
                    resp.Dispose();
                    if (!resp.ResponseCode.Equals(0))
                    {
                        if (++retryCount < 4)
                        {
                            continue;
                        }
                        throw new Exception(string.Format("获取模版异常 EXC：{0} --> {1}", resp.ResponseCode, reply));
                    }
                    else
                    {
                        string value = Bus.Tools.ZlibCompress.DecompressString(reply);
                        root = XElement.Parse(value);
                    }
                }
                catch (Exception ex)
                {
                    Simple.Simlog.TraceError("获取压缩模版异常", ex);
                    if (resp != null) { resp.Dispose(); }
                    // After the fourth failure, including a non-zero code thrown inside the try
                    // and caught here, the uncompressed path RequestModelXml is used. Exceptions
                    // from that fallback are not caught here and reach the caller.
                    if (++retryCount < 4)
                    {
                        continue;
                    }
                    root = RequestModelXml(mid, lastTime);
                }
                break;
            }
            return root;
        }

        /// <summary>
        /// 加载所有页面值
        /// </summary>
        public void LoadPageValue()
        {
            // One connection is kept open for the whole loop and shared by every page's
            // LoadValueData.
            using (var db = new Simple.DB.SQLiter(Pather.UserDBFile) { KeepConnect = true })
            {
                foreach (var page in Pages)
                {
                    page.LoadValueData(db);
                }
            }
        }

        /// <summary>
        /// 保存记录
        /// </summary>
        /// <param name="data">模版XML</param>
        public static void Update(XElement data)
        {
            using (var db = new Simple.DB.SQLiter(Pather.UserDBFile))
            {
                // Replaces the row by running DELETE then INSERT as one SQL string. The ID comes
                // from the id attribute and the XML is formatted by SqlFmt. Change is the current
                // time and Intime is the in attribute, both in the sortable s format. The data
                // must carry both attributes, because a missing one makes .Value throw
                // NullReferenceException.
                db.ExeSql(string.Format(@"DELETE FROM Model WHERE ID={0};
INSERT INTO Model (ID, MXML, Change, Intime) VALUES ({0}, '{1}', '{2:s}', '{3:s}');", Simple.Expansion.ToInt32(data.Attribute("id").Value, 0), Bus.Tools.Expansion.SqlFmt(data, true), XDate.Now, Simple.Expansion.ToDateTime(data.Attribute("in").Value)));
            }
        }

        /// <summary>
        /// 设置上课对象信息
        /// </summary>
        /// <param name="t">上课对象信息记录</param>
        internal void SetTermInfo(ClassTerm t)
        {
            // Only the reference is stored; pages already built are not rebuilt.
            _termInfo = t;
        }
    }
}
