// Stand-in for the product's THHP service "UserCore.UserService" (teacher login), over Data/UserService.xml.
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    [ThhpService("UserCore.UserService")]
    public class UserService
    {
        /// <summary>
        /// TeacherLogin(userName, password)：应答码 0 与 "SESSION|XML"，SESSION 为 8 个字符，XML 为
        /// &lt;login&gt;&lt;teacher id uname name/&gt;&lt;garden id name/&gt;&lt;class id name&gt;&lt;term id name start end/&gt;
        /// &lt;child id sno name/&gt;…&lt;/class&gt;&lt;/login&gt;。用户名或密码不对：应答码 1 与消息。
        /// </summary>
        [ThhpAnonymous]
        public ThhpReply TeacherLogin(ThhpCall call)
        {
            string uname = call.Arg(0), pwd = call.Arg(1);
            if (string.IsNullOrEmpty(uname))
                return ThhpReply.Error(1, "请输入用户名。");
            ServerState s = call.State;
            Teacher t = s.Teachers.FirstOrDefault(x => x.UserName.Equals(uname, System.StringComparison.OrdinalIgnoreCase));
            if (t == null || t.Password != pwd)
                return ThhpReply.Error(1, "用户名或密码错误。");

            var cls = new XElement("class",
                new XAttribute("id", s.Class.ID), new XAttribute("name", s.Class.Name),
                new XElement("term", new XAttribute("id", s.Class.Term.ID), new XAttribute("name", s.Class.Term.Name),
                    new XAttribute("start", s.Class.Term.StartDate.ToString("yyyy-MM-dd")),
                    new XAttribute("end", s.Class.Term.EndDate.ToString("yyyy-MM-dd"))),
                s.Children.Select(c => new XElement("child", new XAttribute("id", c.ID), new XAttribute("sno", c.StudentNo), new XAttribute("name", c.Name))));
            var xml = new XElement("login",
                new XElement("teacher", new XAttribute("id", t.ID), new XAttribute("uname", t.UserName), new XAttribute("name", t.Name)),
                new XElement("garden", new XAttribute("id", s.Garden.ID), new XAttribute("name", s.Garden.Name)),
                cls);
            return ThhpReply.Ok(s.NewSession(t) + "|" + xml.ToString(SaveOptions.DisableFormatting));
        }
    }
}
