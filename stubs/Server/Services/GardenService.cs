// Stand-in for the product's THHP service "UserCore.GardenService" (children's logins), over Data/GardenService.xml.
using System;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    [ThhpService("UserCore.GardenService")]
    public class GardenService
    {
        private readonly DateTime _start = DateTime.Now;

        /// <summary>
        /// GetLoginCount(classID, days)：该班孩子自 days 天前那天零点起的登录，
        /// &lt;rs&gt;&lt;r userid childid client userip info logintime/&gt;…&lt;/rs&gt;。班级不对：应答码 1。
        /// </summary>
        public ThhpReply GetLoginCount(ThhpCall call)
        {
            ServerState s = call.State;
            if (call.IntArg(0) != s.Class.ID) return ThhpReply.Error(1, "班级不存在：" + call.Arg(0));
            DateTime from = DateTime.Today.AddDays(-call.IntArg(1));
            var rows = s.Data("GardenService").Elements("r")
                .Where(r => s.Children.Any(c => c.ID == (int)r.Attribute("childid")))
                .Select(r => new { r, time = _start.AddDays(-(double)r.Attribute("ago")) })
                .Where(x => x.time >= from)
                .Select(x => new XElement("r", x.r.Attributes().Where(a => a.Name != "ago"), new XAttribute("logintime", x.time.ToString("s"))));
            return ThhpReply.Ok(new XElement("rs", rows).ToString(SaveOptions.DisableFormatting));
        }
    }
}
