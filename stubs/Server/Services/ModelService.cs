// Stand-in for the product's THHP service "UserCore.ModelService" (record books), over Data/ModelService.xml.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

namespace StandInServer
{
    [ThhpService("UserCore.ModelService")]
    public class ModelService
    {
        /// <summary>
        /// GetSchModelChangesExc(modelID, lastTime)：与 GetSchModelChanges 相同的变更，但页面内容完整，
        /// 整个 XML 以 zlib 压缩后 Base64 表示（UTF-8）。
        /// </summary>
        public ThhpReply GetSchModelChangesExc(ThhpCall call)
        {
            XElement changes;
            string err = Changes(call, out changes);
            return err != null ? ThhpReply.Error(1, err) : ThhpReply.Ok(Compress(changes.ToString(SaveOptions.DisableFormatting)));
        }

        /// <summary>
        /// GetSchModelChanges(modelID, lastTime)：lastTime 之后有变更时为 &lt;book 各属性&gt;&lt;rs&gt;lastTime 之后变更的关系&lt;/rs&gt;
        /// 及变更过的页面的占位 &lt;p id/&gt;，否则为空的 &lt;book/&gt;。页面内容由 GetSchPage 取。
        /// </summary>
        public ThhpReply GetSchModelChanges(ThhpCall call)
        {
            XElement changes;
            string err = Changes(call, out changes);
            if (err != null) return ThhpReply.Error(1, err);
            foreach (var p in changes.Elements("page").ToArray())
                p.ReplaceWith(new XElement("p", new XAttribute("id", (string)p.Attribute("id"))));
            return ThhpReply.Ok(changes.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// GetSchPage(pageID)：一个 &lt;page&gt; 元素（不带服务器的 change 属性）。
        /// </summary>
        public ThhpReply GetSchPage(ThhpCall call)
        {
            XElement page = call.State.Data("ModelService").Elements("book").Elements("page").FirstOrDefault(p => (string)p.Attribute("id") == call.Arg(0));
            if (page == null) return ThhpReply.Error(1, "页面不存在：" + call.Arg(0));
            return ThhpReply.Ok(ClientPage(page).ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>
        /// SubChildsTrace(termID, modelID, viewTime, 压缩的 &lt;region&gt;&lt;child id&gt;&lt;page…/&gt;&lt;/child&gt;…&lt;/region&gt;)：
        /// 保存各孩子的页面值，应答保存的孩子数。
        /// </summary>
        public ThhpReply SubChildsTrace(ThhpCall call)
        {
            return SaveTraces(call, Decompress(call.Arg(3)));
        }

        /// <summary>
        /// SubChildsTraceEx：同 SubChildsTrace，XML 不压缩。
        /// </summary>
        public ThhpReply SubChildsTraceEx(ThhpCall call)
        {
            return SaveTraces(call, call.Arg(3));
        }

        private static string Changes(ThhpCall call, out XElement changes)
        {
            changes = null;
            XElement book = Book(call.State, call.IntArg(0));
            DateTime last;
            if (book == null) return "记录册不存在：" + call.Arg(0);
            if (!DateTime.TryParse(call.Arg(1), out last)) return "时间格式错误：" + call.Arg(1);
            changes = new XElement("book");
            if ((DateTime)book.Attribute("change") <= last) return null;
            changes.Add(book.Attributes().Where(a => a.Name != "change"));
            changes.Add(new XElement("rs", book.Element("rs").Elements("r").Where(r => ((DateTime?)r.Attribute("change") ?? (DateTime)book.Attribute("in")) > last)));
            changes.Add(book.Elements("page").Where(p => (DateTime)p.Attribute("change") > last).Select(ClientPage));
            return null;
        }

        private static XElement Book(ServerState s, int id)
        {
            return s.Data("ModelService").Elements("book").FirstOrDefault(b => (int)b.Attribute("id") == id);
        }

        private static XElement ClientPage(XElement page)
        {
            var p = new XElement(page);
            p.SetAttributeValue("change", null);
            return p;
        }

        private static ThhpReply SaveTraces(ThhpCall call, string xml)
        {
            ServerState s = call.State;
            int term = call.IntArg(0), model = call.IntArg(1);
            if (term != s.Class.Term.ID) return ThhpReply.Error(1, "学期不存在：" + call.Arg(0));
            if (Book(s, model) == null) return ThhpReply.Error(1, "记录册不存在：" + call.Arg(1));
            XElement traces = s.Data("ModelService").Element("traces");
            int saved = 0;
            foreach (XElement c in XElement.Parse(xml).Elements("child"))
            {
                int child = (int)c.Attribute("id");
                XElement page = c.Element("page");
                if (page == null || !s.Children.Any(x => x.ID == child)) continue;
                string oid = (string)page.Attribute("oid");
                traces.Elements("trace").Where(t => (int)t.Attribute("term") == term && (int)t.Attribute("model") == model
                    && (int)t.Attribute("child") == child && (string)t.Attribute("oid") == oid).Remove();
                traces.Add(new XElement("trace", new XAttribute("term", term), new XAttribute("model", model), new XAttribute("child", child),
                    new XAttribute("oid", oid ?? ""), new XAttribute("viewtime", call.Arg(2) ?? ""), new XElement(page)));
                saved++;
            }
            return ThhpReply.Ok(saved.ToString());
        }

        /// <summary>zlib（RFC 1950）压缩 UTF-8 文本，结果为 Base64。</summary>
        internal static string Compress(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            using (var ms = new MemoryStream())
            {
                using (var zs = new DeflaterOutputStream(ms) { IsStreamOwner = false }) zs.Write(data, 0, data.Length);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>解压 Compress 的结果。</summary>
        internal static string Decompress(string base64)
        {
            using (var zs = new InflaterInputStream(new MemoryStream(Convert.FromBase64String(base64 ?? ""))))
            using (var sr = new StreamReader(zs, Encoding.UTF8))
                return sr.ReadToEnd();
        }
    }
}
