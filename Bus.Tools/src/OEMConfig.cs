/*
 * Reads product and company settings once from an encrypted XML file and exposes them as read-only
 * strings through the single shared instance OC. The file under the program directory is decrypted
 * with Simple.TextEncoder and parsed, and each setting is taken from an attribute of the root
 * element. A missing or unreadable file leaves the settings empty and sets IsEmpty.
 */
using Simple;
using System;
using System.IO;
using System.Xml.Linq;

namespace Bus.Tools
{
    /// <summary>
    /// 表示OEM配置信息。
    /// </summary>
    public class OEMConfig
    {
        /// <summary>
        /// 获取默认的OEM配置，返回的OEM配置会默认读取程序目录下的Res\lice.rule文件的时的配置。
        /// </summary>
        public static OEMConfig OC { get; private set; }

        /// <summary>
        /// Runs once before OC is first used, so the file is read a single time and later edits to
        /// it are not seen.
        /// </summary>
        static OEMConfig()
        {
            OC = new OEMConfig();
        }

        /// <summary>
        /// Every setting starts as an empty string, so the properties return empty rather than null
        /// when no file is read.
        /// </summary>
        private string _name = string.Empty;
        private string _xvname = string.Empty;
        private string _logo = string.Empty;
        private string _site = string.Empty;
        private string _welImg = string.Empty;
        private string _hosts = string.Empty;
        private string _resDir = string.Empty;
        private string _skinFile = string.Empty;
        private string _comName = string.Empty;
        private string _svcIM = string.Empty;
        private string _svcMail = string.Empty;
        private string _tel = string.Empty;
        private string _addr = String.Empty;

        private OEMConfig()
        {
            // DomainPath is joined without a separator, so it has to end with one for this path to
            // resolve.
            string f = Pather.DomainPath + "Res\\lice.rule";
            if (File.Exists(f))
            {
                try
                {
                    string lice = string.Empty;
                    // The whole file text is decrypted, and the result must be a single XML
                    // element; settings come from attributes of that root element only.
                    lice = Simple.TextEncoder.Decrypt(File.ReadAllText(f));
                    XElement xe = XElement.Parse(lice);
                    _name = xe.Attr("name");
                    _xvname = xe.Attr("id");
                    _logo = xe.Attr("logo");
                    _site = xe.Attr("site");
                    _welImg = xe.Attr("welcome");
                    _hosts = xe.Attr("hosts");
                    _resDir = xe.Attr("dir");
                    _comName = xe.Attr("com");
                    _svcIM = xe.Attr("im");
                    _svcMail = xe.Attr("mail");
                    _tel = xe.Attr("tel");
                    _addr = xe.Attr("addr");
                    // Set only after every attribute has been read.
                    IsEmpty = false;
                }
                catch (Exception e)
                {
                    // Any failure in decrypting, parsing or reading attributes is logged and marks
                    // the config empty, but fields assigned before the failure keep their values.
                    Simple.Simlog.TraceError("读取许可文件失败", e);
                    this.IsEmpty = true;
                }
            }
            else
            {
                this.IsEmpty = true;
            }
        }

        /// <summary>
        /// 获取产品名。
        /// </summary>
        public string Name
        {
            // The getters only return the fields filled by the constructor; nothing reloads them
            // after OC is built.
            get { return _name; }
        }

        /// <summary>
        /// 获取产品体系的名称。
        /// </summary>
        public string XVerName
        {
            get { return _xvname; }
        }

        /// <summary>
        /// 获取应用程序的LOGO图片路径。
        /// </summary>
        public string Logo
        {
            get { return _logo; }
        }

        /// <summary>
        /// 产品官方站点地址。
        /// </summary>
        public string WebSite
        {
            get { return _site; }
        }

        /// <summary>
        /// 欢迎界面图片资源路径。
        /// </summary>
        public string LoadFace
        {
            get { return _welImg; }
        }

        /// <summary>
        /// 服务器域名地址。可以有多个，以;分割。
        /// </summary>
        public string Hosts
        {
            get { return _hosts; }
        }

        /// <summary>
        /// 外观皮肤文件。
        /// </summary>
        public string SkinFile
        {
            get { return _skinFile; }
        }

        /// <summary>
        /// 资源文件路径前缀。
        /// </summary>
        public string ResDir
        {
            get { return _resDir; }
        }

        /// <summary>
        /// 公司名。
        /// </summary>
        public string ComName
        {
            get { return _comName; }
        }

        /// <summary>
        /// 客服IM联系方式。
        /// </summary>
        public string ServiceIM
        {
            get { return _svcIM; }
        }

        /// <summary>
        /// 客服邮件联系方式。
        /// </summary>
        public string ServiceMail
        {
            get { return _svcMail; }
        }

        /// <summary>
        /// 公司地址。
        /// </summary>
        public string ComAddress
        {
            get { return _addr; }
        }

        /// <summary>
        /// 联系电话。
        /// </summary>
        public string Tel
        {
            get { return _tel; }
        }

        /// <summary>
        /// 获取是否是一个空的<see cref="OEMConfig"/>。
        /// </summary>
        public bool IsEmpty { get; private set; }
    }
}
