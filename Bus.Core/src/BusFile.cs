/*
 * Maps rows of the local user database's Files table to BusFile objects and writes tag and state
 * changes back. The static queries GetClassFiles and GetFiles share the Columns prefix and pass
 * their rows through Read and Fill, so Fill's column indexes must match that SELECT list. Refresh
 * reloads an existing instance through the same Fill, using a connection the caller already has
 * open. Update and Delete each open their own connection to Pather.UserDBFile, and instances sort
 * by their Intime value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bus.Tools;
using Simple;
using Simple.DB;

namespace Bus.Core
{
    /// <summary>
    /// 班级的媒体文件（本地数据库 Files 表的一行）
    /// </summary>
    public class BusFile : IComparable<BusFile>
    {
        /// <summary>
        /// Fill relies on this column order: 0 FID, 1 TagID, 2 Path, 3 Local, 4 Stus, 5 VQ, 6
        /// Intime. The trailing space lets a WHERE clause be appended directly.
        /// </summary>
        private const string Columns = "SELECT FID, TagID, Path, Local, Stus, VQ, Intime FROM Files ";

        private string _path = string.Empty;
        private int _local;
        private DateTime _intime;

        /// <summary>
        /// 以文件指纹创建，数据由 Refresh 读取
        /// </summary>
        public BusFile(string fid)
        {
            Fid = fid;
        }

        /// <summary>
        /// 文件指纹
        /// </summary>
        public string Fid { get; private set; }
        /// <summary>
        /// 文件标签，可为 null
        /// </summary>
        public FileTag FileTag { get; set; }
        /// <summary>
        /// 是否已提交到服务器（Local 位 2 表示在上传队列中，尚未提交）
        /// </summary>
        public bool IsCommit { get { return (_local & 2) == 0; } }
        /// <summary>
        /// 文件状态
        /// </summary>
        public FileState State { get; private set; }
        /// <summary>
        /// 视频质量
        /// </summary>
        public int VideoQuality { get; private set; }
        /// <summary>
        /// 文件所在的本地目录
        /// </summary>
        public string FileDirectory { get { return Path.GetDirectoryName(_path); } }

        /// <summary>
        /// 获取班级某学期未删除的文件
        /// </summary>
        public static IEnumerable<BusFile> GetClassFiles(int classID, int termID)
        {
            // The bitwise test drops any row whose Stus has the Deleted flag set, whatever other
            // flags it also carries.
            var query = new SQLQuery(Columns + "WHERE ClassID=@cid AND TermID=@tid AND Stus&@stus=0;");
            // Values bind in order to @cid, @tid and @stus.
            query.SetParmValue(classID, termID, (int)FileState.Deleted);
            return Read(query);
        }

        /// <summary>
        /// 获取指定指纹的文件（没有时为空数组）
        /// </summary>
        public static BusFile[] GetFiles(string fid)
        {
            var query = new SQLQuery(Columns + "WHERE FID=@fid;");
            query.SetParmValue(fid);
            return Read(query);
        }

        private static BusFile[] Read(SQLQuery sql)
        {
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                // The FID column seeds the constructor, and Fill then loads the remaining columns
                // from the same row.
                return db.GetArray(sql).Select(r => new BusFile(r[0].ToString()).Fill(r)).ToArray();
            }
        }

        /// <summary>
        /// 从本地数据库重新读取
        /// </summary>
        public void Refresh(SQLiter db)
        {
            var query = new SQLQuery(Columns + "WHERE FID=@fid;");
            query.SetParmValue(Fid);
            var r = db.GetRow(query);
            // When no row matches, the instance keeps its earlier values.
            if (r != null) Fill(r);
        }

        private BusFile Fill(object[] r)
        {
            int tag = r[1].ToInt32(0);
            // A tag of 0, or one that cannot be parsed, leaves FileTag unchanged. Filling again
            // with the same tag does not count the file a second time. A different tag is counted
            // under the new tag, and the old tag's count is left as it was.
            if (tag > 0 && (FileTag == null || FileTag.ID != tag))
            {
                // 文件第一次以此标签载入时计入标签的文件数
                FileTag = FileTag.Get(tag);
                FileTag.FileCount++;
            }
            _path = r[2].ToStringOrDefault();
            _local = r[3].ToInt32(0);
            State = (FileState)r[4].ToInt32(0);
            VideoQuality = r[5].ToInt32(0);
            // A missing or unparsable Intime becomes XDate.MinValue, so such files sort first.
            _intime = r[6].ToDateTime(XDate.MinValue);
            return this;
        }

        /// <summary>
        /// 删除本地记录
        /// </summary>
        /// <param name="deleteFile">是否同时删除文件本身</param>
        public void Delete(bool deleteFile)
        {
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                var query = new SQLQuery("DELETE FROM Files WHERE FID=@fid;");
                query.SetParmValue(Fid);
                db.ExeSql(query);
            }
            // The database row is removed before the file. File.Exists returns false for an empty
            // or already deleted path, so no delete is attempted then.
            if (deleteFile && File.Exists(_path)) File.Delete(_path);
        }

        /// <summary>
        /// 保存标签与状态到本地
        /// </summary>
        /// <param name="submit">是否需要提交到服务器（置 NeedIdentify，进入核对队列）</param>
        public void Update(bool submit)
        {
            // The flag is OR-ed into State, so the other state bits are kept and the flag is saved
            // with them.
            if (submit) State |= FileState.NeedIdentify;
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                var query = new SQLQuery("UPDATE Files SET TagID=@tag, Stus=@stus WHERE FID=@fid;");
                // A null FileTag is stored as TagID 0, which Fill reads back as having no tag.
                query.SetParmValue(FileTag == null ? 0 : FileTag.ID, (int)State, Fid);
                db.ExeSql(query);
            }
        }

        /// <summary>
        /// 按加入时间排序
        /// </summary>
        public int CompareTo(BusFile other)
        {
            // A null other sorts after this instance.
            if (other == null) return -1;
            return _intime.CompareTo(other._intime);
        }
    }
}
