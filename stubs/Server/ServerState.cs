// Stand-in for the product's THHP server: the state all services share (see ThhpDispatcher.cs for the pattern).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace StandInServer
{
    /// <summary>
    /// 共享状态：教师、幼儿园、班级（含当前学期）、幼儿、会话，及各服务的种子数据文件。
    /// 每次启动从 Data/ 重新读取，调用只改内存中的副本。
    /// </summary>
    public class ServerState
    {
        private readonly Dictionary<string, XElement> _data = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Teacher> _sessions = new Dictionary<string, Teacher>();
        private readonly Random _rnd = new Random();

        /// <summary>所有调用都在此锁下执行（ThhpDispatcher）。</summary>
        public readonly object Sync = new object();
        public string DataDir { get; private set; }
        public Encoding CharSet { get; private set; }

        public List<Teacher> Teachers { get; private set; }
        public Garden Garden { get; private set; }
        public SchoolClass Class { get; private set; }
        public List<Child> Children { get; private set; }

        public ServerState(string dataDir, Encoding charSet)
        {
            DataDir = dataDir;
            CharSet = charSet ?? Encoding.UTF8;
            XElement u = Data("UserService");
            XElement g = u.Element("garden"), c = g.Element("class"), t = c.Element("term");
            Garden = new Garden { ID = (int)g.Attribute("id"), Name = (string)g.Attribute("name") };
            Class = new SchoolClass
            {
                ID = (int)c.Attribute("id"),
                Name = (string)c.Attribute("name"),
                Term = new Term { ID = (int)t.Attribute("id"), Name = (string)t.Attribute("name"), StartDate = (DateTime)t.Attribute("start"), EndDate = (DateTime)t.Attribute("end") },
            };
            Teachers = u.Elements("teacher").Select(e => new Teacher
            {
                ID = (int)e.Attribute("id"),
                UserName = (string)e.Attribute("uname"),
                Password = (string)e.Attribute("pwd"),
                Name = (string)e.Attribute("name"),
            }).ToList();
            Children = c.Elements("child").Select(e => new Child
            {
                ID = (int)e.Attribute("id"),
                StudentNo = (string)e.Attribute("sno"),
                Name = (string)e.Attribute("name"),
            }).ToList();
        }

        /// <summary>
        /// 某服务的种子数据 Data/&lt;name&gt;.xml 的根元素，每次启动读取一次；之后返回同一对象。
        /// </summary>
        public XElement Data(string name)
        {
            XElement x;
            if (!_data.TryGetValue(name, out x))
            {
                x = XElement.Load(Path.Combine(DataDir, name + ".xml"));
                _data[name] = x;
            }
            return x;
        }

        /// <summary>为教师开一个 8 字符的会话码。</summary>
        public string NewSession(Teacher t)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            string code;
            do
            {
                var sb = new StringBuilder(8);
                for (int i = 0; i < 8; i++) sb.Append(chars[_rnd.Next(chars.Length)]);
                code = sb.ToString();
            } while (_sessions.ContainsKey(code));
            _sessions[code] = t;
            return code;
        }

        /// <summary>会话码所属的教师；未知或已结束时为 null。</summary>
        public Teacher TeacherOfSession(string session)
        {
            Teacher t;
            return session != null && _sessions.TryGetValue(session, out t) ? t : null;
        }
    }

    public class Teacher
    {
        public int ID; public string UserName; public string Password; public string Name;
    }

    public class Garden
    {
        public int ID; public string Name;
    }

    public class SchoolClass
    {
        public int ID; public string Name; public Term Term;
    }

    public class Term
    {
        public int ID; public string Name; public DateTime StartDate; public DateTime EndDate;
    }

    public class Child
    {
        public int ID; public string StudentNo; public string Name;
    }
}
