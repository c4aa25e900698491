// Stand-in for the product's update check (the THHP method a caller names in Bus.Tools.Updater.RequestMethod,
// "UserCore.UpdateService:CheckVersion"), over Data/UpdateService.xml; the patch zips it names are built into www/update/.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace StandInServer
{
    [ThhpService("UserCore.UpdateService")]
    public class UpdateService
    {
        private readonly HashSet<string> _built = new HashSet<string>();

        /// <summary>
        /// CheckVersion(softCode)：比较请求头中的客户端版本（主&lt;&lt;24|次&lt;&lt;16|生成&lt;&lt;8|修订）与该软件的各版本。
        /// 有更新的版本时应答最新一个：&lt;update stus down name ver time flen&gt;说明&lt;/update&gt;，down 为 HTTP 主机上的补丁包
        /// update/&lt;code&gt;-&lt;ver&gt;.zip（内含 Patch.config 与新文件）；已是最新时 stus=-2，ver 为当前最新版本。
        /// 未知的软件编码：应答码 1 与消息。
        /// </summary>
        public ThhpReply CheckVersion(ThhpCall call)
        {
            XElement soft = call.State.Data("UpdateService").Elements("soft").FirstOrDefault(e => (string)e.Attribute("code") == call.Arg(0));
            if (soft == null)
                return ThhpReply.Error(1, "未知的软件编码：" + call.Arg(0));
            XElement[] vers = soft.Elements("version").OrderBy(e => ToInt((string)e.Attribute("ver"))).ToArray();
            XElement latest = vers.LastOrDefault();
            if (latest == null || ToInt((string)latest.Attribute("ver")) <= call.ClientVersion)
                return ThhpReply.Ok(new XElement("update", new XAttribute("stus", -2), new XAttribute("ver", latest == null ? "-1" : (string)latest.Attribute("ver"))).ToString());

            string down = string.Format("update/{0}-{1}.zip", soft.Attribute("code").Value, latest.Attribute("ver").Value);
            string zip = BuildPatch(latest, down);
            return ThhpReply.Ok(new XElement("update",
                new XAttribute("stus", (string)latest.Attribute("stus")),
                new XAttribute("down", down),
                new XAttribute("name", (string)latest.Attribute("name")),
                new XAttribute("ver", (string)latest.Attribute("ver")),
                new XAttribute("time", (string)latest.Attribute("time")),
                new XAttribute("flen", new FileInfo(zip).Length),
                (string)latest.Element("caption")).ToString());
        }

        /// <summary>
        /// 补丁包：Patch.config（&lt;patch&gt;&lt;files&gt;&lt;x name action/&gt;…&lt;/files&gt;&lt;/patch&gt;）与各个带内容的文件。每次启动生成一次。
        /// </summary>
        private string BuildPatch(XElement version, string down)
        {
            string path = Path.Combine(StandIn.WwwRoot, down);
            if (_built.Add(down) || !File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                {
                    var cfg = new XElement("patch", new XElement("files",
                        version.Elements("file").Select(f => new XElement("x", f.Attribute("name"), f.Attribute("action")))));
                    Add(zip, "Patch.config", cfg.ToString());
                    foreach (XElement f in version.Elements("file").Where(f => !f.IsEmpty))
                        Add(zip, (string)f.Attribute("name"), f.Value);
                }
            }
            return path;
        }

        private static void Add(ZipArchive zip, string name, string text)
        {
            using (var w = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false)))
                w.Write(text);
        }

        /// <summary>版本文本的整数形式，与客户端发送的 ClientVersion 相同。</summary>
        private static int ToInt(string ver)
        {
            Version v = new Version(ver);
            return v.Major << 24 | v.Minor << 16 | Math.Max(v.Build, 0) << 8 | Math.Max(v.Revision, 0);
        }
    }
}
