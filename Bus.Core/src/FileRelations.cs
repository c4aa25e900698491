/*
 * Finds, for the current class term, which pool files each child's record pages use. Init reads
 * every RecordData row of the term and parses its XML. It collects the path attribute of each
 * direct child of album and video elements that names a file in FilePool. It then fills two maps:
 * files per child, held per instance, and owning children per file fingerprint, held statically
 * and rebuilt by every Init. ClassInfo.Current and FilePool must be loaded before Init runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Simple;
using Simple.Collection;
using Simple.DB;

namespace Bus.Core
{
    /// <summary>
    /// 文件与孩子的关系：孩子在本学期记录页面的相册、视频（album/video 的子元素，path 为文件指纹）中使用了哪些文件池中的文件
    /// </summary>
    public class FileRelations
    {
        /// <summary>
        /// Keys are upper-cased fingerprints, so lookups ignore letter case. Each value list is
        /// sorted by ChildInfo's order.
        /// </summary>
        private static Dictionary<string, SortedArray<ChildInfo>> s_owners = new Dictionary<string, SortedArray<ChildInfo>>();
        private Dictionary<int, List<BusFile>> _childFiles = new Dictionary<int, List<BusFile>>();

        /// <summary>
        /// 从本地记录数据（RecordData）建立关系，文件池须已载入
        /// </summary>
        public void Init()
        {
            List<object[]> rows;
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                var query = new SQLQuery("SELECT ChildID, Data FROM RecordData WHERE CTID=@ctid;");
                query.SetParmValue(ClassInfo.Current.CurrentTerm.ID);
                // All rows are fetched, and the connection closed, before any XML is parsed.
                rows = db.GetArray(query);
            }
            s_owners.Clear();
            _childFiles.Clear();
            foreach (var r in rows)
            {
                ChildInfo child = ChildInfo.GetChild(r[0].ToInt32(0));
                // Rows for children who are not in the current class are skipped.
                if (child == null) continue;
                // Only direct children of album and video elements are read. Elements without a
                // path, or naming a file not in the pool, are dropped.
                var paths = XElement.Parse(r[1].ToString()).Descendants()
                    .Where(e => e.Name.LocalName == "album" || e.Name.LocalName == "video")
                    .Elements().Select(e => e.Attr("path")).Where(p => p != null && FilePool.Contains(p));
                foreach (string fid in paths)
                {
                    BusFile f = FilePool.Files[fid];
                    List<BusFile> files;
                    if (!_childFiles.TryGetValue(child.ID, out files)) _childFiles.Add(child.ID, files = new List<BusFile>());
                    // A file used on several pages of the same child is listed only once.
                    if (!files.Contains(f)) files.Add(f);
                    SortedArray<ChildInfo> owners;
                    if (!s_owners.TryGetValue(f.Fid.ToUpper(), out owners)) s_owners.Add(f.Fid.ToUpper(), owners = new SortedArray<ChildInfo>(8));
                    if (!owners.Contains(child)) owners.Add(child);
                }
            }
        }

        /// <summary>
        /// 获取使用了指定文件的孩子，没有时返回 null
        /// </summary>
        public static SortedArray<ChildInfo> GetFileOwner(string fid)
        {
            SortedArray<ChildInfo> owners;
            // Upper-casing matches the form of the keys stored by Init.
            s_owners.TryGetValue(fid.ToUpper(), out owners);
            return owners;
        }

        /// <summary>
        /// 是否有指定孩子使用的文件
        /// </summary>
        public bool ContainsChild(int childID)
        {
            return _childFiles.ContainsKey(childID);
        }

        /// <summary>
        /// 获取指定孩子使用的文件
        /// </summary>
        public List<BusFile> this[int childID]
        {
            // Throws KeyNotFoundException for a child with no files; ContainsChild tells
            // beforehand whether the key exists.
            get { return _childFiles[childID]; }
        }
    }
}
