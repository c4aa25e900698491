// Stand-in for the product's THHP service "UserCore.WordsService" (text materials), over Data/WordsService.xml.
using System;
using System.Linq;
using System.Xml.Linq;

namespace StandInServer
{
    [ThhpService("UserCore.WordsService")]
    public class WordsService
    {
        /// <summary>
        /// AddTextWords(text, userID, groupID, tags, stus)：新增当前教师的素材，应答新ID。
        /// </summary>
        public ThhpReply AddTextWords(ThhpCall call)
        {
            if (call.IntArg(1) != call.Teacher.ID) return ThhpReply.Error(1, "只能添加自己的素材。");
            XElement words = call.State.Data("WordsService");
            int id = words.Elements("w").Select(w => (int)w.Attribute("id")).DefaultIfEmpty(0).Max() + 1;
            string now = DateTime.Now.ToString("s");
            words.Add(new XElement("w", new XAttribute("id", id), new XAttribute("userid", call.IntArg(1)), new XAttribute("groupid", call.IntArg(2)),
                new XAttribute("tags", call.Arg(3) ?? ""), new XAttribute("stus", call.IntArg(4)), new XAttribute("change", now), new XAttribute("intime", now), call.Arg(0) ?? ""));
            return ThhpReply.Ok(id.ToString());
        }

        /// <summary>
        /// EditTextWords(id, text, userID, groupID, tags, stus)：改自己的素材，应答 "1"；不是自己的或不存在为 "0"。
        /// </summary>
        public ThhpReply EditTextWords(ThhpCall call)
        {
            XElement w = Own(call, call.IntArg(0), call.IntArg(2));
            if (w == null) return ThhpReply.Ok("0");
            w.Value = call.Arg(1) ?? "";
            w.SetAttributeValue("groupid", call.IntArg(3));
            w.SetAttributeValue("tags", call.Arg(4) ?? "");
            w.SetAttributeValue("stus", call.IntArg(5));
            w.SetAttributeValue("change", DateTime.Now.ToString("s"));
            return ThhpReply.Ok("1");
        }

        /// <summary>
        /// DeleteTextWords(id, userID)：删除自己的素材，应答 "1"；不是自己的或不存在为 "0"。
        /// </summary>
        public ThhpReply DeleteTextWords(ThhpCall call)
        {
            XElement w = Own(call, call.IntArg(0), call.IntArg(1));
            if (w == null) return ThhpReply.Ok("0");
            w.Remove();
            return ThhpReply.Ok("1");
        }

        /// <summary>
        /// ShareTextWords(id, userID, gardenID, stus)：按 stus 的分享位（2）在本园分享或收回自己的这条素材，应答 "1"；
        /// 不是自己的或不存在为 "0"。
        /// </summary>
        public ThhpReply ShareTextWords(ThhpCall call)
        {
            if (call.IntArg(1) != call.Teacher.ID) return ThhpReply.Ok("0");
            if (call.IntArg(2) != call.State.Garden.ID) return ThhpReply.Error(1, "幼儿园不存在：" + call.Arg(2));
            XElement w = Own(call, call.IntArg(0), call.IntArg(1));
            if (w == null) return ThhpReply.Ok("0");
            int stus = (int)w.Attribute("stus");
            w.SetAttributeValue("stus", (call.IntArg(3) & 2) == 2 ? stus | 2 : stus & ~2);
            w.SetAttributeValue("change", DateTime.Now.ToString("s"));
            return ThhpReply.Ok("1");
        }

        private static XElement Own(ThhpCall call, int id, int userID)
        {
            if (userID != call.Teacher.ID) return null;
            return call.State.Data("WordsService").Elements("w").FirstOrDefault(w => (int)w.Attribute("id") == id && (int)w.Attribute("userid") == userID);
        }
    }
}
