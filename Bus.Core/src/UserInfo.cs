/*
 * Holds the logged-in teacher. InitLoginInfo turns one login reply into the session's shared
 * state: it registers the user database schema, then replaces the current children, class with its
 * term, garden and teacher, in that order, and returns the session code found before the
 * separator.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Simple;
using Simple.DB;

namespace Bus.Core
{
    /// <summary>
    /// 当前登录的教师
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// 当前登录的教师
        /// </summary>
        public static UserInfo Current { get; private set; }
        /// <summary>
        /// 教师ID
        /// </summary>
        public int ID { get; private set; }

        private UserInfo(int id)
        {
            ID = id;
        }

        /// <summary>
        /// 以登录应答（UserCore.UserService:TeacherLogin 应答码 0 的文本 "会话码|XML"）填写当前教师、幼儿园、
        /// 班级及其学期和孩子。XML 为 &lt;login&gt;&lt;teacher id/&gt;&lt;garden id/&gt;&lt;class id&gt;&lt;term id start/&gt;
        /// &lt;child id sno name/&gt;…&lt;/class&gt;&lt;/login&gt;。
        /// 同时为 Pather.UserDBFile 登记用户数据库的结构（该文件新建时执行），所以须在此之前设好 Pather.UserDBFile。
        /// </summary>
        /// <param name="loginReply">登录应答文本</param>
        /// <returns>会话码</returns>
        public static string InitLoginInfo(string loginReply)
        {
            // Only the first '|' separates the parts; everything after it is parsed as XML.
            int sep = loginReply.IndexOf('|');
            if (sep < 0) throw new FormatException("登录应答格式错误。");
            XElement x = XElement.Parse(loginReply.Substring(sep + 1));
            // The XML must have a class element with a term child. Otherwise these reads throw
            // before the schema or any shared state is touched.
            XElement c = x.Element("class"), t = c.Element("term");

            using (var s = new StreamReader(typeof(UserInfo).Assembly.GetManifestResourceStream("Bus.Core.UserDB.sql")))
            {
                // The schema is registered before any current value is replaced.
                SQLiter.SetSchema(Pather.UserDBFile, s.ReadToEnd());
            }
            // A missing sno or name gives null. A missing id throws, leaving the class, garden and
            // teacher values as they were.
            ChildInfo.SetChildren(c.Elements("child").Select(e => new ChildInfo((int)e.Attribute("id"), (string)e.Attribute("sno"), (string)e.Attribute("name"))));
            ClassInfo.Current = new ClassInfo((int)c.Attribute("id"), new ClassTerm((int)t.Attribute("id"), (DateTime)t.Attribute("start")));
            GardenInfo.Current = new GardenInfo((int)x.Element("garden").Attribute("id"));
            Current = new UserInfo((int)x.Element("teacher").Attribute("id"));
            // For example, "abc|<login>…</login>" returns "abc".
            return loginReply.Substring(0, sep);
        }
    }
}
