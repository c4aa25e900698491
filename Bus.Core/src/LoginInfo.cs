/*
 * Keeps a local SQLite UserLogin table in step with a remote login service and builds a per-child
 * login summary in memory from it. SyncLoginInfo fetches only the days since the newest stored
 * login, or since the term start if none is stored, and hands the XML to WriteData. WriteData
 * writes the whole batch as one SQL script. InitLoginInfos then aggregates the table into the
 * shared static dictionary that Get reads, so Get returns Empty for every child until
 * InitLoginInfos has loaded at least one row.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Text;
using System.Linq;
using Simple;
using Simple.DB;
using Simple.Net;
using Bus.Tools;

namespace Bus.Core
{
    /// <summary>
    /// 用户登录记录信息
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// Shared sentinel that Get returns for any unknown child, so callers receive this same
        /// instance on every miss and must not change it.
        /// </summary>
        public static readonly LoginInfo Empty = new LoginInfo();

        /// <summary>
        /// Keyed by ChildID and shared by all callers; it stays null until InitLoginInfos finds
        /// rows.
        /// </summary>
        private static Dictionary<int, LoginInfo> s_logins = null;
        #region Properties
        /// <summary>
        /// 最后登入的IP
        /// </summary>
        public string LastIP { get; private set; }
        /// <summary>
        /// 最后登入时间
        /// </summary>
        public DateTime LastLoginTime { get; private set; }
        /// <summary>
        /// 本期登入总次数
        /// </summary>
        public int CountTerm { get; private set; }
        /// <summary>
        /// 三十天内登入次数
        /// </summary>
        public int CountIn30Day { get; private set; }
        /// <summary>
        /// 一周内登入次数
        /// </summary>
        public int CountIn7Day { get; private set; }
        #endregion
        #region Constructors

        /// <summary>
        /// CountTerm is not assigned here, so it keeps its default of 0.
        /// </summary>
        public LoginInfo()
        {
            LastIP = string.Empty;
            LastLoginTime = XDate.MinValue;
            CountIn30Day = 0;
            CountIn7Day = 0;
        }
        public LoginInfo(string ip, DateTime time, int countTerm, int count30, int count7)
        {
            LastIP = ip;
            LastLoginTime = time;
            CountTerm = countTerm;
            CountIn30Day = count30;
            CountIn7Day = count7;
        }
        #endregion
        #region SyncLoginInfo

        public static void SyncLoginInfo()
        {
            // The same connector serves both the scalar query and the batch write in WriteData.
            using (SQLiter dbConnector = new SQLiter(Pather.UserDBFile) { KeepConnect = true })
            {
                DateTime startDate = ClassInfo.Current.CurrentTerm.StartDate;
                //先获取最后一次登入记录的时间，再获取该时间之后的记录
                object last = dbConnector.GetScalar("SELECT LoginTime FROM UserLogin ORDER BY LoginTime DESC LIMIT 1;");
                // An empty table leaves startDate at the term start, so the first sync fetches the
                // whole term.
                if (last != null) { startDate = last.ToDateTime(); }
                // The day count is rounded up, so a fetch that starts mid-day still reaches back to
                // the last stored login; rows fetched again are absorbed by REPLACE INTO in
                // WriteData.
                THHPResponse rsp = ReqHelper.Get("UserCore.GardenService:GetLoginCount", ClassInfo.Current.ID, (int)Math.Ceiling((XDate.Now - startDate).TotalDays));
                string data = rsp.ReceiveText();
                rsp.Dispose();
                // A non-zero code writes nothing and rethrows the response text as the exception
                // message.
                if (rsp.ResponseCode.Equals((short)0))
                {
                    WriteData(dbConnector, XElement.Parse(data));
                }
                else { throw new Exception(data); }
            }
        }
        /// <summary>
        /// 写入到数据库中，会被SyncLoginInfo方法调用以同步信息
        /// !会删除本期开始之前的记录
        /// </summary>
        /// <param name="data">登入记录，每条记录为一个r元素</param>
        public static void WriteData(XElement data)
        {
            using (SQLiter dbConnector = new SQLiter(Pather.UserDBFile))
            {
                WriteData(dbConnector, data);
            }
        }
        public static void WriteData(SQLiter dbConnector, XElement data)
        {
            // Every r element needs userid, childid, client, userip, info and logintime
            // attributes, because Attribute returns null for a missing one and reading Value then
            // throws.
            XElement[] rows = data.Elements("r").ToArray();
            //写入数据库中
            if (rows.Length > 0)
            {
                //先生成SQL语句，一次性执行
                StringBuilder sql = new StringBuilder(2048);
                // The "s" format gives the sortable yyyy-MM-ddTHH:mm:ss form, which is also the
                // form used for inserted times, so the string comparison orders them correctly.
                sql.AppendFormat("DELETE FROM UserLogin WHERE LoginTime < '{0:s}';\r\n", ClassInfo.Current.CurrentTerm.StartDate);
                foreach (XElement r in rows)
                {
                    // Text values have single quotes doubled so they stay inside their SQL
                    // literals. Numeric values go through ToInt32 before they are placed in the
                    // statement.
                    sql.AppendFormat("REPLACE INTO UserLogin (UserID,ChildID,Client,IP,Info,LoginTime) VALUES ({0},{1},{2},'{3}','{4}','{5:s}');\r\n",
                        r.Attribute("userid").Value.ToInt32(0), r.Attribute("childid").Value.ToInt32(0), r.Attribute("client").Value.ToInt32(0),
                        r.Attribute("userip").Value.Replace("'", "''"), r.Attribute("info").Value.Replace("'", "''"), r.Attribute("logintime").Value.ToDateTime());
                }
                dbConnector.ExeSql(sql.ToString()); Bus.Tools.Expansion.Clear(sql); sql = null;
            }
        }
        #endregion

        public static void InitLoginInfos()
        {
            using (SQLiter dbConnector = new SQLiter(Pather.UserDBFile) { KeepConnect = true })
            {
                //返回ChildID,CountTerm,Count30,Count7,LastIP,LastTime
                List<object[]> data = dbConnector.GetArray(string.Format(@"SELECT ChildID,
COUNT(1) as Count,
(SELECT COUNT(1) as Count FROM UserLogin WHERE ChildID=o.ChildID AND (julianday('{0:s}') - julianday(LoginTime)) <= 30) as Day30,
(SELECT COUNT(1) as Count FROM UserLogin WHERE ChildID=o.ChildID AND (julianday('{0:s}') - julianday(LoginTime)) <= 7) as Day7,
(SELECT IP FROM UserLogin WHERE ChildID=o.ChildID ORDER BY LoginTime DESC LIMIT 1) as LastIP,
MAX(LoginTime) as LastTime
FROM UserLogin o WHERE (julianday('{0:s}') - julianday(LoginTime)) <= {1} GROUP BY ChildID;",
                XDate.Now, (int)Math.Ceiling((XDate.Now - ClassInfo.Current.CurrentTerm.StartDate).TotalDays)));
                // A query with no rows keeps the previously loaded dictionary unchanged.
                if (data != null && data.Count > 0)
                {
                    if (s_logins != null)
                    {
                        s_logins.Clear();
                        s_logins = null;
                    }
                    // GROUP BY ChildID yields one row per child. The columns map as follows: r[1]
                    // gives the term count, r[2] the 30-day count, r[3] the 7-day count, r[4] the
                    // last IP and r[5] the last time.
                    s_logins = data.ToDictionary(r => r[0].ToInt32(0),
                        r=>new LoginInfo(r[4].ToString(), r[5].ToDateTime(), r[1].ToInt32(0), r[2].ToInt32(0), r[3].ToInt32(0)));
                }
            }
        }
        public static LoginInfo Get(int childID)
        {
            LoginInfo info = null;
            // TryGetValue leaves info null on a miss, so Empty replaces it.
            if (s_logins == null || !s_logins.TryGetValue(childID, out info))
            {
                info = Empty;
            }
            return info;
        }
    }
}
