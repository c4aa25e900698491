/*
 * Keeps an in-memory cache of recent login records and a map from class name to login user, both
 * loaded from the local database the first time the class is used. Open fills s_logins from
 * recent_login, newest first, and then s_udict from the class and user tables; if the second query
 * fails, the error is logged and the login list stays intact. Set reorders the cache and then
 * writes a single UPDATE or INSERT through IntoDB, so each change goes to the table as soon as the
 * cache is updated. The lookup methods read both collections and assume Open has run; Close drops
 * the login list so a later Open reloads it.
 */
using Simple;
using Simple.Config;
using Simple.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bus.Tools
{
    /// <summary>
    /// 师生端相关登录记录项，非线程安全
    /// </summary>
    public class RecentLogin
    {
        /// <summary>
        /// Login records ordered newest first; null means closed, which is what IsOpen tests and
        /// what lets Open load again.
        /// </summary>
        private static List<LoginItem> s_logins;
        /// <summary>
        /// Maps class name to the first class login row read for that name; later rows with the
        /// same class name are ignored.
        /// </summary>
        private static Dictionary<string, ClassLoginItem> s_udict;

        public static bool IsOpen { get { return s_logins != null; } }

        /// <summary>
        /// Loads both caches the first time any member of the class is touched.
        /// </summary>
        static RecentLogin()
        {
            Open();
        }

        /// <summary>
        /// 打开登录记录
        /// </summary>
        public static void Open()
        {
            if (!IsOpen)//没有打开
            {
                // Both queries run through this one instance, which the using block disposes once
                // loading ends.
                using (SQLiter db = new SQLiter() { KeepConnect = true })
                {
                    // The list is created before the query, so even if loading fails IsOpen is
                    // true and the cache is just empty; Open will not try again until Close is
                    // called.
                    s_logins = new List<LoginItem>(32);
                    try
                    {
                        // Sorting by lastlogin descending gives the same newest-first order that
                        // Set keeps by inserting at index 0.
                        List<Object[]> infos = db.GetArray("SELECT uname, upwd, autologin, lastlogin FROM recent_login order by lastlogin desc");
                        // State 0 marks a row read from the table, and Set moves it to 1 or 2
                        // before any write. AutoLogin is true only when the stored value's text is
                        // exactly "1", and LastLogin is cast directly, so the column must come
                        // back as DateTime.
                        foreach (Object[] info in infos)
                            s_logins.Add(new LoginItem() { UserName = info[0].ToString(), UserPwd = info[1].ToString(), AutoLogin = info[2].ToString().Equals("1"), LastLogin = (DateTime)info[3], State = 0 });

                        #region 构建班级用户名字典
                        //获取班级及登录用户名记录
                        s_udict = new Dictionary<string, ClassLoginItem>(32);
                        // This inner try keeps the login records already read if the class query
                        // fails.
                        try
                        {
                            // Rows are filtered by the GardenID database setting, and the INNER
                            // JOIN on Users drops classes without a related user.
                            infos = db.GetArray(string.Format("SELECT c.tName, u.uName, c.ID FROM Classes c LEFT JOIN TClassRelat r ON c.Stus&1=1 AND c.ID=r.CID INNER JOIN Users u ON r.UserID=u.ID WHERE GID={0};", AppConfig.DefaultDbSettings["GardenID"]));
                            foreach (Object[] info in infos)
                            {
                                string cName = info[0].ToString();
                                // Only the first row per class name is kept: with two users in
                                // class "A", the map holds whichever row the query returned first.
                                if (!s_udict.ContainsKey(cName))
                                {
                                    // 0 is passed as the default for ClassID when converting the
                                    // third column.
                                    s_udict.Add(cName, new ClassLoginItem() { ClassName = cName, UserName = info[1].ToString(), ClassID = Expansion.ToInt32(info[2], 0) });
                                }
                            }

                            infos.Clear();
                        }
                        catch (Exception ex)
                        {
                            Simlog.TraceError("获取班级登录记录失败。", ex);
                        }
                        #endregion
                        infos = null;
                    }
                    catch (Exception ex)
                    {
                        Simlog.TraceError("初始化登录历史失败。", ex);
                    }
                }
            }
        }

        /// <summary>
        /// 关闭服务
        /// </summary>
        public static void Close()
        {
            // After this IsOpen is false and Open will reload from the database; s_udict stays as
            // it is until then.
            s_logins.Clear();
            s_logins = null;
        }

        /// <summary>
        /// 记录登录信息
        /// </summary>
        /// <param name="uname">登录名</param>
        /// <param name="upwd">登录密码</param>
        /// <param name="auto">是否自动登录</param>
        public static void Set(string uname, string upwd, bool auto)
        {
            // The name is lowercased before matching and storing, so newly added records are kept
            // in lower case.
            uname = uname.ToLower();
            // Matching is case-insensitive, and only the first match, arr[0], is updated below.
            LoginItem[] arr = s_logins.Where(li => li.UserName.EqualsIgnoreCase(uname)).ToArray();
            LoginItem change = null;
            if (arr.Length > 0)
            {
                // Remove followed by Insert(0) moves the existing record to the front: [b, a, c]
                // with Set("a") becomes [a, b, c].
                s_logins.Remove(arr[0]);
                s_logins.Insert(0, arr[0]);
                arr[0].UserPwd = upwd;
                arr[0].LastLogin = XDate.Now;
                // State 1 makes IntoDB issue an UPDATE keyed on the record's stored user name.
                arr[0].State = 1;//修改
                arr[0].AutoLogin = auto;
                change = arr[0];
            }
            else
            {
                // A new record goes to the front with State 2, which makes IntoDB issue an INSERT.
                s_logins.Insert(0, change = new LoginItem() { UserName = uname, UserPwd = upwd, LastLogin = XDate.Now, AutoLogin = auto, State = 2 });//新增
            }
            // Only the one changed record is written, after the cache has already been reordered.
            IntoDB(change);
        }

        /// <summary>
        /// Builds one statement from the record's State and runs it on a new SQLiter. Text values
        /// go through EscapeSql, and LastLogin is written with the sortable "s" pattern
        /// yyyy-MM-ddTHH:mm:ss.
        /// </summary>
        static void IntoDB(LoginItem change)
        {
            string sql = string.Empty;
            switch (change.State)
            {
                case 1: //修改
                    // AutoLogin is stored as 1 or 0, the encoding Open reads back by comparing
                    // with "1".
                    sql = string.Format("UPDATE recent_login SET upwd='{0}', autologin={1}, lastlogin='{2}' WHERE uname='{3}'",
                        EscapeSql(change.UserPwd), change.AutoLogin ? 1 : 0, change.LastLogin.ToString("s"), EscapeSql(change.UserName));
                    break;
                case 2://新增
                    sql = string.Format("INSERT INTO recent_login (uname, upwd, autologin, lastlogin) VALUES ('{0}', '{1}', {2}, '{3}')",
                        EscapeSql(change.UserName), EscapeSql(change.UserPwd), change.AutoLogin ? 1 : 0, change.LastLogin.ToString("s"));
                    break;
            }

            using (SQLiter db = new SQLiter())
                db.ExeSql(sql);
        }

        /// <summary>
        /// Doubles every single quote so the value sits inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null stays null.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取班级登录项，已登录过的班级按登录历史排在前面
        /// </summary>
        /// <returns></returns>
        public static ClassLoginItem[] GetClassNames()
        {
            // If the class map is not loaded or is empty, an empty array is returned.
            if (s_udict != null && s_udict.Count > 0)
            {
                List<ClassLoginItem> names = s_udict.Values.ToList();
                // The join walks s_logins in order and matches user names ignoring case, so
                // classes whose user has logged in come out newest login first.
                if (s_logins.Count > 0)
                {
                    //取出在登录小记中的班级并按登录历史进行排序
                    var logged = from lg in s_logins
                                 join ud in s_udict
                                 on lg.UserName.ToLower() equals ud.Value.UserName.ToLower()
                                 select ud.Value;

                    // logged is a deferred query; it is evaluated here and again by InsertRange,
                    // and both passes see the same collections.
                    foreach (ClassLoginItem q in logged)
                        names.Remove(q);

                    // Example: classes A, B and C, with C's user logged in most recently and then
                    // A's user, give [C, A, B].
                    names.InsertRange(0, logged);
                }
                return names.ToArray();
            }
            return new ClassLoginItem[0];
        }

        /// <summary>
        /// 获取登录历史,小写
        /// </summary>
        /// <returns></returns>
        public static LoginItem[] GetLogins()
        {
            // Returns a new array, so callers cannot reorder the cache, but the LoginItem objects
            // are shared with it.
            if (s_logins != null)
                return s_logins.ToArray();
            else
                return new LoginItem[0];
        }

        /// <summary>
        /// 获取登录用户名，若获取失败则为空字符串""
        /// </summary>
        /// <param name="cName"></param>
        /// <returns></returns>
        public static string GetUserName(string cName)
        {
            ClassLoginItem clg = null;
            // Class names are looked up exactly, unlike the case-insensitive user name matches
            // elsewhere.
            if (s_udict != null && s_udict.Count > 0)
                s_udict.TryGetValue(cName, out clg);
            if (clg != null)
                return clg.UserName;
            else
                return string.Empty;
        }

        /// <summary>
        /// 根据班级名称获取最后一次登录的用户名
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static LoginItem GetRecentLoginByClassName(string name)
        {
            ClassLoginItem classLogin = null;
            // Goes from class name to user name, then to the newest matching login record, because
            // s_logins is kept newest first; returns null if either step finds nothing.
            if (s_udict.TryGetValue(name, out classLogin))
                return (from l in s_logins where l.UserName.EqualsIgnoreCase(classLogin.UserName) select l).FirstOrDefault();
            return null;
        }

        /// <summary>
        /// 获取最近登录信息
        /// </summary>
        /// <param name="uName"></param>
        /// <returns></returns>
        public static LoginItem GetRecentLogin(string uName)
        {
            // FirstOrDefault yields the most recent matching entry because of the newest-first
            // order, or null if there is none.
            return (from l in s_logins where l.UserName.EqualsIgnoreCase(uName) select l).FirstOrDefault();
        }

        /// <summary>
        /// One row of recent_login. State is 0 when loaded, 1 after an update and 2 after an
        /// insert, and it decides which statement IntoDB writes.
        /// </summary>
        public class LoginItem
        {
            public string UserName { get; set; }
            public string UserPwd { get; set; }
            public bool AutoLogin { get; set; }
            public System.DateTime LastLogin { get; set; }
            public int State { get; set; }

            public override string ToString()
            {
                return UserName ?? "";
            }
        }

        /// <summary>
        /// A class together with the user name used to log in to it and its database ID.
        /// </summary>
        public class ClassLoginItem
        {
            /// <summary>
            /// Shared placeholder with an empty class name, no user name and ID 0.
            /// </summary>
            public static readonly ClassLoginItem Empty = new ClassLoginItem() { ClassName = string.Empty };

            public string ClassName { get; internal set; }
            public string UserName { get; internal set; }
            public int ClassID { get; internal set; }

            public override string ToString()
            {
                // Falls back to UserName only when ClassName is null.
                return ClassName ?? UserName;
            }

            public string ToClassFolder()
            {
                // Joins name and ID with an underscore, e.g. class "Sun" with ID 12 gives
                // "Sun_12".
                return string.Format("{0}_{1}", ClassName, ClassID);
            }

            /// <summary>
            /// Lets an item be passed where a string is expected; it calls ToString on the item, so
            /// a null item cannot be converted.
            /// </summary>
            public static implicit operator string(ClassLoginItem cli)
            {
                return cli.ToString();
            }
        }
    }
}
