/*
 * Represents a text material row and keeps every loaded one in the static TextWordsCollection,
 * indexed by ID, by tag string and in Intime order. Records are read from the TextWords table of
 * the user database, either per user or the common ones with UserID 0, and written back through
 * Update, which first calls the words service when submit is set. A record created locally gets a
 * negative ID from a shared counter; a successful add on the server swaps it for the server's
 * positive ID, both in the database and in the collection's ID index. Delete, Share and UnShare
 * likewise call the service before touching the local row, and WriteTextWords bulk-writes rows
 * received as XML and stamps the per-user sync time that LastChange reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Bus.Tools;
using Simple;
using Simple.DB;
using Simple.Net;
using Simple.Collection;
using Simple.Config;

namespace Bus.Core
{
    /// <summary>
    /// Status flags (IsShare at index 2, Enlable at index 1) go through the IStatusble GetStatus
    /// and SetStatus calls; StatusNumber is the value stored in the Stus column and sent to the
    /// service.
    /// </summary>
    public class TextWords : IStatusble, IComparable<TextWords>, IComparable
    {
        /// <summary>
        /// Negative for records not yet known to the server, positive once the server has assigned
        /// one; Delete and Update branch on this sign.
        /// </summary>
        public int ID { get; private set; }
        public string Text { get; set; }

        /// <summary>是否是分享的素材
        /// </summary>
        public bool IsShare
        {
            get { return this.GetStatus(2); }
            set { this.SetStatus(2, value); }
        }

        public bool Enlable
        {
            get { return this.GetStatus(1); }
            set { this.SetStatus(1, value); }
        }

        public int UserID { get; private set; }

        [Obsolete("[2011年12月13日]亲！这个属性暂时是木有用嘀，还没有实现分类功能，请无妄自使用！")]
        public int GroupID { get; set; }
        public string Tags { get; set; }
        public DateTime Change { get; private set; }
        public DateTime Intime { get; private set; }

        public TextWords()
        { }
        /// <summary>
        /// Each call takes the next lower local ID: with s_localID at -3, this record gets -4. The
        /// lock serializes the decrement across threads.
        /// </summary>
        public TextWords(string text)
        {
            Text = text;
            UserID = UserInfo.Current.ID;
            Tags = string.Empty;
            lock (AppDomain.CurrentDomain)
            {
                ID = --s_localID;//Define a local ID. 
            }
        }

        public int StatusNumber { get; set; }

        /// <summary>
        /// Lowest ID handed out or seen; the loaders lower it to the smallest loaded ID, so a
        /// loaded -5 makes the next new record -6.
        /// </summary>
        private static int s_localID = 0;//A local id flag..

        /// <summary>刷新素材数据
        /// </summary>
        public void Refresh()
        {
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                Refresh(db);
            }
        }

        /// <summary>刷新素材数据
        /// </summary>
        public void Refresh(SQLiter dbConnecter)
        {
            // Columns are read by position in SELECT order; an ID with no row makes the [0] index
            // throw.
            var row = dbConnecter.GetArray(string.Format("SELECT Words, UserID, GroupID, Tags, Stus, Change, Intime FROM TextWords WHERE ID={0};", ID))[0];
            Text = row[0].ToString();
            UserID = row[1].ToInt32();
            GroupID = row[2].ToInt32();
            Tags = row[3].ToString();
            StatusNumber = row[4].ToInt32();
            Change = row[5].ToDateTime();
            Intime = row[6].ToDateTime();
        }

        #region 查询=================================

        static TextWordsCollection s_txtwds = new TextWordsCollection(512);
        /// <summary>获取素材集合
        /// </summary>
        public static TextWordsCollection Texts { get { return s_txtwds; } }

        /// <summary>
        /// Only IDs not yet in the collection are added, so repeated loads pick up new rows but
        /// never refresh ones already cached.
        /// </summary>
        public static void LoadUserTextWords(int userid)
        {
            List<object[]> datas;
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                datas = db.GetArray(string.Format("SELECT ID, Words, UserID, GroupID, Tags, Stus, Change, Intime FROM TextWords WHERE UserID={0};", userid));
            }

            if (datas != null && datas.Count > 0)
            {
                for (int i = 0; i < datas.Count; i++)
                {
                    var row = datas[i];
                    int id = row[0].ToInt32(0);
                    if (!s_txtwds.ContainsID(id))
                    {
                        // Keeps new local IDs below every loaded negative ID.
                        if (id < s_localID) s_localID = id;
                        var tw = new TextWords()
                        {
                            ID = id,
                            Text = row[1].ToString(),
                            UserID = row[2].ToInt32(),
                            GroupID = row[3].ToInt32(),
                            Tags = row[4].ToString(),
                            StatusNumber = row[5].ToInt32(),
                            Change = row[6].ToDateTime(),
                            Intime = row[7].ToDateTime()
                        };
                        s_txtwds.Add(tw);
                    }
                }
            }
        }

        /// <summary>
        /// Same as LoadUserTextWords, but for the common rows stored with UserID 0.
        /// </summary>
        public static void LoadCommonTextWords()
        {
            List<object[]> datas;
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                datas = db.GetArray(string.Format("SELECT ID, Words, UserID, GroupID, Tags, Stus, Change, Intime FROM TextWords WHERE UserID=0;"));
            }

            if (datas != null && datas.Count > 0)
            {
                for (int i = 0; i < datas.Count; i++)
                {
                    var row = datas[i];
                    int id = row[0].ToInt32(0);
                    if (!s_txtwds.ContainsID(id))
                    {
                        if (id < s_localID) s_localID = id;
                        var tw = new TextWords()
                        {
                            ID = id,
                            Text = row[1].ToString(),
                            UserID = row[2].ToInt32(),
                            GroupID = row[3].ToInt32(),
                            Tags = row[4].ToString(),
                            StatusNumber = row[5].ToInt32(),
                            Change = row[6].ToDateTime(),
                            Intime = row[7].ToDateTime()
                        };
                        s_txtwds.Add(tw);
                    }
                }
            }
        }


        #endregion

        #region 数据库更新及服务器同步==================

        /// <summary>从本地数据库及服务器中删除相应的素材
        /// </summary>
        public void Delete()
        {
            using (var db = new SQLiter(Pather.UserDBFile))
            {
                Delete(db);
            }
        }

        /// <summary>从本地数据库及服务器中删除相应的素材
        /// </summary>
        public void Delete(SQLiter dbConnecter)
        {
            // Only server-known records are deleted on the service; a failure there throws before
            // the local row is touched.
            if (ID > 0)
            {
                using (var rp = ReqHelper.Get("UserCore.WordsService:DeleteTextWords", ID, UserInfo.Current.ID))
                {
                    var str = rp.ReceiveText();
                    if (!rp.ResponseCode.Equals((short)0) || !str.Equals("1"))
                        throw new Exception(string.Format("Server Error : {0}\r\n{1}", rp.ResponseCode, str));
                }
            }

            // The record stays in the static collection; only the database row is deleted.
            dbConnecter.ExeSql(string.Format("DELETE FROM TextWords WHERE ID={0};", ID));
        }

        /// <summary>更新到本地
        /// </summary>
        public void Update(bool submit = true)
        {
            // KeepConnect is set on the connection used for the whole update.
            using (var db = new SQLiter(Pather.UserDBFile) { KeepConnect = true })
            {
                Update(db, submit);
            }
        }

        /// <summary>更新到本地
        /// </summary>
        public void Update(SQLiter dbConnecter, bool submit = true)
        {
            // With submit false no request is made and only the local row is written.
            if (submit)
            {
                if (ID > 0)
                {
                    //更新
                    using (var rp = ReqHelper.Get("UserCore.WordsService:EditTextWords", ID, Text, UserID, GroupID, Tags, StatusNumber))
                    {
                        var str = rp.ReceiveText();
                        rp.Close();
                        // An edit counts as done only with code 0 and a body of "1".
                        if (!rp.ResponseCode.Equals((short)0) || !str.Equals("1"))
                            throw new Exception(string.Format("Server Error : {0}\r\n{1}", rp.ResponseCode, str));

                        Change = XDate.Now;

                    }
                }
                else
                {
                    //增加
                    using (var rp = ReqHelper.Get("UserCore.WordsService:AddTextWords", Text, UserID, GroupID, Tags, StatusNumber))
                    {
                        var str = rp.ReceiveText();
                        rp.Close();
                        // For an add, only the response code is checked; the body is taken as the
                        // new server ID.
                        if (!rp.ResponseCode.Equals((short)0))
                            throw new Exception(string.Format("Server Error : {0}\r\n{1}", rp.ResponseCode, str));

                        // A row stored earlier under the local (negative) ID is removed first, and the
                        // cache is indexed by the new ID. After this the record has a positive ID, so
                        // it is written with REPLACE below.
                        var query = new SQLQuery("DELETE FROM TextWords WHERE ID=@id;");
                        query.SetParmValue(ID);
                        dbConnecter.ExeSql(query);
                        int localID = ID;
                        ID = str.ToInt32();
                        // Re-keys the ID index from the local ID to the server ID; the tag and
                        // sorted lists hold the same object and need no change.
                        s_txtwds.ChangeID(localID, this);
                        //自动添加
                        Intime = Change = XDate.Now;
                    }
                }
            }

            // Server-backed rows, and local-only rows already stored (Change is set), are upserted.
            // A new local-only row uses a plain INSERT, so a negative ID already taken fails.
            if (ID > 0 || Change != default(DateTime))
            {
                // The Change column is always written as the current time; Intime is not part of
                // this statement.
                dbConnecter.ExeSql(string.Format("REPLACE INTO TextWords (ID, Words, UserID, GroupID, Tags, Stus, Change) VALUES ({0},'{1}',{2},{3},'{4}',{5},'{6}');",
              ID, Bus.Tools.Expansion.SqlFmt(Text), UserID, GroupID, Bus.Tools.Expansion.SqlFmt(Tags), StatusNumber, Bus.Tools.Expansion.SqlFmt(XDate.Now)));
            }
            else
            {
                try
                {
                    // Any failure of the insert, such as an ID already present, is reported as the
                    // exception "AddRepeat".
                    dbConnecter.ExeSql(string.Format("INSERT INTO TextWords (ID, Words, UserID, GroupID, Tags, Stus, Change) VALUES ({0},'{1}',{2},{3},'{4}',{5},'{6}');",
                    ID, Bus.Tools.Expansion.SqlFmt(Text), UserID, GroupID, Bus.Tools.Expansion.SqlFmt(Tags), StatusNumber, Bus.Tools.Expansion.SqlFmt(XDate.Now)));
                    // Setting Change sends the next Update of this record to the REPLACE branch.
                    Change = XDate.Now;
                }
                catch
                {
                    throw new Exception("AddRepeat");
                }
            }

        }


        /// <summary>分享素材
        /// </summary>
        public void Share()
        {
            // The flag is changed in memory before the request, so a failed request throws with
            // IsShare already set and the local row unchanged.
            IsShare = true;
            UpdateStatus();
        }

        /// <summary>取消分享素材
        /// </summary>
        public void UnShare()
        {
            IsShare = false;
            UpdateStatus();
        }

        /// <summary>
        /// 更新本地转态
        /// </summary>
        private void UpdateStatus()
        {
            // The request sends this material's ID, the user, the current garden and the full
            // status mask.
            using (var rp = ReqHelper.Get("UserCore.WordsService:ShareTextWords", ID, UserID, GardenInfo.Current.ID, StatusNumber))
            {
                var str = rp.ReceiveText();
                rp.Close();
                // Success needs code 0 and body "1"; only then is the local Stus column updated.
                if (!rp.ResponseCode.Equals((short)0) || !str.Equals("1"))
                    throw new Exception(string.Format("Server Error : {0}\r\n{1}", rp.ResponseCode, str));
            }

            using (var dbHelper = new SQLiter(Pather.UserDBFile))
            {
                Change = XDate.Now;
                // Only Stus is written; the Change column keeps its old value while the property
                // is set to now.
                dbHelper.ExeSql(string.Format("UPDATE TextWords SET Stus={1} WHERE ID={0};", ID, StatusNumber));
            }
        }


        /// <summary>更新时间
        /// </summary>
        public static void WriteTextWords(XElement data)
        {
            // Every "r" element becomes one REPLACE statement in a single batch; a missing
            // attribute makes .Value throw, while unparsable numbers and dates fall back to 0 and
            // XDate.MinValue.
            var ns = data.Descendants("r");
            StringBuilder txt = new StringBuilder(1024);

            foreach (var e in ns)
            {
                // The "s" format writes dates in the sortable yyyy-MM-ddTHH:mm:ss form.
                txt.AppendFormat("REPLACE INTO TextWords (ID,Words,UserID,GroupID,Tags,Stus,Change,Intime) VALUES({0},'{1}',{2},{3},'{4}',{5},'{6:s}','{7:s}');",
                e.Attribute("id").Value.ToInt32(0), e.Attribute("words").Value.SqlFmt(), e.Attribute("userid").Value.ToInt32(0), e.Attribute("groupid").Value.ToInt32(0),
                e.Attribute("tags").Value.SqlFmt(), e.Attribute("stus").Value.ToInt32(0), e.Attribute("change").Value.ToDateTime(XDate.MinValue), e.Attribute("intime").Value.ToDateTime(XDate.MinValue));
            }

            try
            {
                // With no rows nothing is written and the stored sync time is left as it was.
                if (txt.Length > 0)
                {
                    using (SQLiter dbHelper = new SQLiter(Pather.UserDBFile))
                    {
                        dbHelper.ExeSql(txt.ToString());
                    }
                    // The key is per user, "TextWords_" plus the user ID, and is what LastChange
                    // reads first.
                    AppConfig.User.DbSettings["TextWords_" + UserInfo.Current.ID] = XDate.Now.SqlFmt();//更新时间戳
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            txt.Clear();
            txt = null;
        }

        /// <summary>本地文件素材变更时间戳
        /// </summary>
        public static DateTime LastChange()
        {
            // Without a stored sync time, falls back to the newest Change in the table plus one
            // second (10:00:00 gives 10:00:01), and to XDate.MinValue when the table is empty.
            DateTime r = XDate.MinValue;

            if (!string.IsNullOrEmpty(AppConfig.User.DbSettings["TextWords_" + UserInfo.Current.ID]))
            {
                r = AppConfig.User.DbSettings["TextWords_" + UserInfo.Current.ID].ToDateTime(XDate.MinValue);
            }
            else
            {
                using (var db = new SQLiter(Pather.UserDBFile))
                {
                    // This query is not filtered by user, so the newest row of any user counts.
                    var obj = db.GetScalar("SELECT Change FROM TextWords ORDER BY Change DESC LIMIT 1;");
                    if (obj != null)
                    {
                        r = obj.ToDateTime().AddSeconds(1);
                    }
                }
            }

            return r;
        }

        #endregion


        #region IComparable<TextWords> 成员

        /// <summary>
        /// Materials compare by Intime only; equal times compare as equal.
        /// </summary>
        int IComparable<TextWords>.CompareTo(TextWords other)
        {
            return this.Intime.CompareTo(other.Intime);
        }

        int IComparable.CompareTo(object obj)
        {
            // An argument that is not a TextWords gives null from the cast and then a
            // NullReferenceException.
            return this.Intime.CompareTo((obj as TextWords).Intime);
        }

        #endregion
    }

    /// <summary>
    /// Three views of the same objects: _alist in sorted order, _idDict by ID, and _tags by the
    /// exact Tags string.
    /// </summary>
    public class TextWordsCollection : IEnumerable<TextWords>
    {
        /// <summary>根据标签获取素材。
        /// </summary>
        public SortedArray<TextWords> this[string tag]
        {
            get
            {
                SortedArray<TextWords> r;
                // Unknown tags give null, not an empty list.
                _tags.TryGetValue(tag, out r);
                return r;
            }
        }

        /// <summary>添加素材到合集里
        /// </summary>
        public void Add(TextWords tword)
        {
            // A duplicate ID throws before any index is changed, so the three views stay
            // consistent.
            if (_idDict.ContainsKey(tword.ID))
            {
                throw new Exception("相同素材记录已经被添加。");
            }

            SortedArray<TextWords> lst;
            string tag = tword.Tags;
            // The whole Tags string is one key; a record made with new TextWords(text) has an
            // empty Tags and goes under the empty-string key.
            if (!_tags.TryGetValue(tag, out lst))
            {
                lst = new SortedArray<TextWords>(128);
                _tags.Add(tag, lst);
            }
            lst.Add(tword);
            _alist.Add(tword);
            _idDict.Add(tword.ID, tword);
        }

        /// <summary>素材换了ID（本地ID换为服务器ID）后，按新ID索引。
        /// </summary>
        internal void ChangeID(int oldID, TextWords tword)
        {
            // Re-adds under the new ID only if the old one was indexed; the caller must already
            // have set tword.ID to the new value.
            if (_idDict.Remove(oldID)) _idDict.Add(tword.ID, tword);
        }

        /// <summary>新建标签。
        /// </summary>
        public void NewTag(string name)
        {
            // Creates an empty bucket; an existing name is left untouched.
            if (!ContainsTag(name))
                _tags.Add(name, new SortedArray<TextWords>(16));
        }

        /// <summary>是否拥有相应的素材
        /// </summary>
        public bool ContainsID(int id)
        {
            return _idDict.ContainsKey(id);
        }

        /// <summary>是否是已经存在的标签
        /// </summary>
        public bool ContainsTag(string tagName)
        {
            return _tags.ContainsKey(tagName);
        }

        /// <summary>获取标签名集合
        /// </summary>
        public string[] GetTagNames()
        {
            // Includes tags created by NewTag that have no materials.
            return _tags.Keys.ToArray();
        }

        private SortedArray<TextWords> _alist;
        private Dictionary<int, TextWords> _idDict;

        Dictionary<string, SortedArray<TextWords>> _tags = new Dictionary<string, SortedArray<TextWords>>(16);

        internal TextWordsCollection(int capacity)
        {
            // The capacity sizes both the sorted list and the ID index.
            _alist = new SortedArray<TextWords>(capacity, true);
            _idDict = new Dictionary<int, TextWords>(capacity);
        }

        #region IEnumerable 成员

        IEnumerator<TextWords> IEnumerable<TextWords>.GetEnumerator()
        {
            return _alist.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _alist.GetEnumerator();
        }

        /// <summary>
        /// Returns null when the ID is not in the collection.
        /// </summary>
        public TextWords GetTextWordByID(int id)
        {
            TextWords r;
            _idDict.TryGetValue(id, out r);
            return r;
        }

        #endregion
    }
}
