/*
 * Keeps the loaded BusFile objects in a process-wide pool: a dictionary keyed by the upper-cased
 * fingerprint (Fid), a SortedArray of the same files, and a per-tag list cache built on demand.
 * InitFilePool fills the pool from the current class and term and then initializes the shared
 * FileRelations. AddFile and Remove keep the dictionary, the sorted array, the tag lists and the
 * relations in step. Remove can also notify the server, delete the file's data and tidy its
 * directory. A few helpers read pending fingerprints straight from the user's SQLite database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Bus.Tools;
using Simple;
using Simple.DB;
using Simple.IO;
using Simple.Net;
using Simple.Collection;

namespace Bus.Core
{
    /// <summary>
    /// 文件池
    /// </summary>
    public class FilePool : IEnumerable<BusFile>
    {
        #region 属性

        /// <summary>
        /// Shared sorted view of the pool; AddFile checks Contains before adding, so the same file
        /// is not listed twice.
        /// </summary>
        static SortedArray<BusFile> s_flist = new SortedArray<BusFile>(1024, true);
        /// <summary>获取文件集合
        /// </summary>
        public static SortedArray<BusFile> SortedFiles { get { return s_flist; } }

        static FilePool s_pool = new FilePool();
        /// <summary>获取文件池
        /// </summary>
        public static FilePool Files { get { return s_pool; } }

        /// <summary>
        /// Relations between files and their owners; initialized only after InitFilePool has loaded
        /// the files, and updated by Remove.
        /// </summary>
        static FileRelations _relats = new FileRelations();
        public static FileRelations FileRelations { get { return _relats; } }

        /// <summary>文件池
        /// </summary>
        Dictionary<string, BusFile> _files = new Dictionary<string, BusFile>(4096);

        #endregion

        #region 初始化文件池
        /// <summary>初始化文件池。
        /// </summary>
        public static void InitFilePool()
        {
            // A null result leaves the pool empty and skips the relations initialization.
            var fs = BusFile.GetClassFiles(ClassInfo.Current.ID, ClassInfo.Current.CurrentTerm.ID);
            if (fs != null)
            {
                foreach (var f in fs)
                {
                    // Dictionary.Add throws on a repeated key, so calling InitFilePool twice, or
                    // loading the same fingerprint in a different case, fails here.
                    s_pool._files.Add(f.Fid.ToUpper(), f);
                    s_flist.Add(f);
                }
                // Runs after every file is in the pool, so relation setup can look files up.
                _relats.Init();
            }
        }
        #endregion

        #region 添加文件到文件池

        /// <summary>添加文件
        /// </summary>
        public static void AddFile(BusFile file)
        {
            // Unlike the sorted array below, the dictionary is not checked first: adding a
            // fingerprint already in the pool throws ArgumentException, so callers should check
            // Contains.
            s_pool._files.Add(file.Fid.ToUpper(), file);

            if (!s_flist.Contains(file))
                s_flist.Add(file);

            // Files without a tag are kept out of the tag cache.
            if (file.FileTag != null)
            {
                // GetFilesByTag may build the tag list from SortedFiles, which already holds this
                // file. The check below stops it from being added twice.
                var files = GetFilesByTag(file.FileTag.ID);
                if (!files.Contains(file))
                {
                    files.Add(file);
                }
            }
        }

        /// <summary>添加文件，并且加到文件集合到指定的标记中。
        /// </summary>
        public static void AddFiles(IEnumerable<BusFile> files)
        {
            foreach (BusFile f in files)
            {
                AddFile(f);
            }
        }

        /// <summary>根据文件指纹批量添加文件。
        /// </summary>
        public static void AddFiles(IEnumerable<string> fids)
        {
            // One database connection is shared by every Refresh in the loop.
            using (SQLiter db = new SQLiter(Pather.UserDBFile))
            {
                BusFile file;
                foreach (string fid in fids)
                {
                    // Fingerprints already pooled are skipped, so this overload never reaches the
                    // duplicate-key throw in AddFile.
                    if (!Contains(fid))
                    {
                        file = new BusFile(fid);
                        file.Refresh(db);
                        AddFile(file);
                    }
                }
            }
        }

        #endregion

        #region 从文件池中删除文件


        /// <summary>删除文件。
        /// 辅助删除资源及资源关系。
        /// </summary>
        public static SortedArray<ChildInfo> Remove(BusFile f, FilePoolRemoveOption option)
        {
            //需要更新资源状态
            if (f.IsCommit && ((f.State & FileState.LocalData) == 0))
            {
                //废弃的资源
                try
                {
                    // Sends the state with the Deleted bit added, plus class ID, fingerprint and
                    // video quality; only committed files that are not local-data-only are
                    // reported.
                    using (var rp = ReqHelper.Get("UserCore.FileService:EditFileStus",
                        (int)(f.State | FileState.Deleted), ClassInfo.Current.ID, f.Fid, f.VideoQuality))
                    {
                        var str = rp.ReceiveText();
                        rp.Close();
                        // Success requires response code 0 and a body of exactly "1"; anything
                        // else becomes an exception caught below.
                        if (!rp.ResponseCode.Equals((short)0) || !str.Equals("1"))
                            throw new Exception(string.Format("Server Error : {0}\r\n{1}", rp.ResponseCode, str));
                    }
                }
                catch (Exception ex)
                {
                    // A failed server call is only logged, so the local removal below still runs.
                    Simlog.TraceError("删除文件请求服务器失败", ex);
                }
            }

            // Owners are read before anything is removed, while the relation still lists this
            // file; they are also the return value, which may be null.
            var owners = Bus.Core.FileRelations.GetFileOwner(f.Fid);
            switch (option)
            {
                // Only Data and DataAndFile touch stored data; KeepNothing and JustDeltetRelations
                // fall to the default branch and just drop the file from the in-memory indexes
                // below.
                case FilePoolRemoveOption.Data:
                    f.Delete(false);
                    break;
                case FilePoolRemoveOption.DataAndFile:
                    f.Delete(true);

                    // The file's directory is deleted only when no files remain in it; an error
                    // there is ignored.
                    if (System.IO.Directory.GetFiles(f.FileDirectory).Length < 1)
                    {
                        try
                        {
                            System.IO.Directory.Delete(f.FileDirectory);
                        }
                        catch { }
                    }
                    break;
                default:
                    break;
            }

            List<BusFile> fs;
            // Removes the file from its cached tag list and drops the list once it is empty, so
            // the next GetFilesByTag rebuilds it from SortedFiles.
            if (s_tagFile.TryGetValue(f.FileTag.ID, out fs))
            {
                fs.Remove(f);
            }
            if (fs != null && fs.Count == 0)
            {
                s_tagFile.Remove(f.FileTag.ID);
            }
            // The tag's count is decremented whether or not a cached list existed.
            f.FileTag.FileCount--;

            s_pool._files.Remove(f.Fid.ToUpper());

            s_flist.Remove(f);

            if (owners != null)
            {
                foreach (var owner in owners)
                {
                    // Only owners that FileRelations still tracks have the file removed from them.
                    if (FileRelations.ContainsChild(owner.ID))
                        FileRelations[owner.ID].Remove(f);
                }
            }

            return owners;
        }

        #endregion


        #region 公共方法

        /// <summary>文件池中是否存在相应指纹的文件
        /// </summary>
        public static bool Contains(string fid)
        {
            // Upper-casing matches the keys written by InitFilePool and AddFile, so "ab12" and
            // "AB12" find the same file.
            return s_pool._files.ContainsKey(fid.ToUpper());
        }

        /// <summary>移动文件到指定的标签下
        /// </summary>
        /// <param name="submit">表示是否提交到服务器</param>
        public static bool MoveToTag(BusFile file, FileTag destTag, bool submit = true)
        {
            bool r = false;
            try
            {
                // Cached lists are adjusted only if they already exist; an uncached tag list is
                // built later from SortedFiles, which by then sees the new FileTag.
                if ((file.FileTag != null) && s_tagFile.ContainsKey(file.FileTag.ID))
                {
                    s_tagFile[file.FileTag.ID].Remove(file);
                }
                if (s_tagFile.ContainsKey(destTag.ID))
                {
                    s_tagFile[destTag.ID].Add(file);
                }
                file.FileTag = destTag;
                file.Update(submit);
                r = true;
            }
            catch
            {
                // Any exception, including one from file.Update, is reported as false rather than
                // thrown.
                r = false;
            }
            return r;
        }

        #endregion


        #region IEnumerable<BusFile> 成员


        /// <summary>上传队列的文件指纹
        /// (未完成的文件，按文件大小排序)
        /// </summary>
        public static string[] GetUpQueueFIDs()
        {
            string[] r = null;
            object[] fids = null;
            using (SQLiter dbHelper = new SQLiter(Pather.UserDBFile))
            {
                // Selects rows whose Local value has bit 2 set and whose Stus shares no bit with
                // FileState.NoComplete, smallest cLen first.
                fids = dbHelper.GetField(string.Format("SELECT FID FROM Files WHERE Local&2=2 AND Stus&{0}=0 ORDER BY cLen ASC;",
                (int)FileState.NoComplete));
            }

            if (fids != null && fids.Length > 0)
            {
                r = fids.Select(_ => _.ToString()).ToArray();
            }

            // Returns null, not an empty array, when no row matches.
            return r;
        }

        /// <summary>等待核对的文件指纹
        /// </summary>
        public static string[] GetAssQueueFIDs()
        {
            string[] r = null;
            object[] fids = null;
            using (SQLiter dbHelper = new SQLiter(Pather.UserDBFile))
            {
                // A row is selected when any NeedIdentify bit is set in Stus; null is returned
                // when none match.
                fids = dbHelper.GetField(string.Format("SELECT FID FROM Files WHERE Stus&{0}!=0;", (int)FileState.NeedIdentify));
            }

            if (fids != null && fids.Length > 0)
            {
                r = fids.Select(_ => _.ToString()).ToArray();
            }

            return r;
        }

        /// <summary>
        /// Maps a tag ID to the files of that tag; filled lazily by GetFilesByTag and kept current
        /// by AddFile, Remove and MoveToTag.
        /// </summary>
        private static Dictionary<int, List<BusFile>> s_tagFile = new Dictionary<int, List<BusFile>>(128);

        public static List<BusFile> GetFilesByTag(int tagID)
        {
            List<BusFile> lst = null;
            if (!s_tagFile.TryGetValue(tagID, out lst))
            {
                // The first request for a tag snapshots SortedFiles; the cached list itself is
                // returned, so a caller's changes to it change the cache. An empty list is cached
                // too.
                lst = SortedFiles.Where(f => f.FileTag.ID.Equals(tagID)).ToList();
                s_tagFile.Add(tagID, lst);
            }
            return lst;
        }

        public BusFile this[string fid]
        {
            get
            {
                fid = fid.ToUpper();

                BusFile f = null;

                // A miss falls back to BusFile.GetFiles and caches the first match in the
                // dictionary only; it is not added to SortedFiles or to any tag list.
                if (!_files.TryGetValue(fid, out f))
                {
                    var fs = BusFile.GetFiles(fid);
                    if (fs != null && fs.Length > 0)
                    {
                        f = fs[0];
                        _files.Add(fid, f);
                    }
                }

                // Throws when neither the pool nor GetFiles has the fingerprint.
                if (f == null)
                    throw new Exception("NotFoundFile");

                return f;
            }
        }

        /// <summary>
        /// Counts dictionary entries, including files loaded through the indexer.
        /// </summary>
        public int Count { get { return _files.Count; } }

        public bool ContainsFid(string fid)
        {
            fid = fid.ToUpper();
            return _files.ContainsKey(fid);
        }

        /// <summary>
        /// Enumerates dictionary values, so the order is not the sorted order of SortedFiles.
        /// </summary>
        public IEnumerator<BusFile> GetEnumerator()
        {
            return _files.Values.GetEnumerator();
        }

        #endregion

        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _files.Values.GetEnumerator();
        }
        #endregion

    }

    /// <summary>资源池删除行为，表明如何对待相关联的资源
    /// </summary>
    public enum FilePoolRemoveOption
    {
        KeepNothing = 0,
        JustDeltetRelations,
        Data,
        DataAndFile
    }
}
