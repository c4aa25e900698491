using System;
using System.Xml.Linq;
using Bus.Tools;
using Simple;
using Simple.Config;
using Simple.Net;
using StandInServer;
using Xunit;

namespace Tests.Tools
{
    /// <summary>T1：ReqHelper 的独立请求与共享通道（会话失效时自动重新登录）；T4：OEM 文件无法解密时沿用配置的主机。</summary>
    public class ReqHelperTests : IDisposable
    {
        const string Check = "UserCore.UpdateService:CheckVersion";
        readonly ToolsEnv _env = new ToolsEnv();

        public void Dispose()
        {
            ReqHelper.CloseShareRequester();
            _env.Dispose();
        }

        /// <summary>
        /// Requires response code 0 and closes the response after reading its text, so each call
        /// through this helper leaves no response open.
        /// </summary>
        static string Text(THHPResponse r)
        {
            Assert.Equal(0, r.ResponseCode);
            string t = r.ReceiveText();
            r.Close();
            return t;
        }

        [Fact]
        public void Get_ExpiredSession_RelogsInByItself()
        {
            // The server does not know this session code, so the request is expected to succeed
            // only after ReqHelper logs in again with ReloginArgs.
            ReqHelper.SessionCode = "EXPIRED0";
            string xml = Text(ReqHelper.Get(Check, "KT"));

            Assert.Equal("update", XElement.Parse(xml).Name.LocalName);
            // The new session code must be eight characters long, and the server must map it to
            // the ToolsEnv user.
            Assert.Equal(8, ReqHelper.SessionCode.Length);
            Assert.Equal(ToolsEnv.User, StandIn.State.TeacherOfSession(ReqHelper.SessionCode).UserName);
        }

        [Fact]
        public void SharedChannel_ByFullNameThenByMethod()
        {
            ReqHelper.SessionCode = "EXPIRED1";
            ReqHelper.OpenShareRequester();
            Assert.True(ReqHelper.ShareRequesterAlive);

            string a = Text(ReqHelper.GetByShare(Check, "KT"));
            string session = ReqHelper.SessionCode;
            Assert.NotNull(StandIn.State.TeacherOfSession(session));
            // 同一服务的下一个方法只给方法名
            string b = Text(ReqHelper.GetByShareMethod("CheckVersion", "KT"));

            Assert.Equal(a, b);
            Assert.Equal(session, ReqHelper.SessionCode);
            // 替身在同一端口上重启：通道的连接已断，重试重新打开的通道仍调用同一服务
            StandIn.Start(StandIn.ThhpPort, StandIn.HttpPort, null, _env.Www);
            Assert.Equal(a, Text(ReqHelper.GetByShareMethod("CheckVersion", "KT")));
            ReqHelper.CloseShareRequester();
            Assert.False(ReqHelper.ShareRequesterAlive);
            // Once the channel is closed, GetByShare returns null rather than throwing.
            Assert.Null(ReqHelper.GetByShare(Check, "KT"));
        }

        [Fact]
        public void Get_ReloginWithWrongPassword_Throws()
        {
            ReqHelper.SessionCode = "EXPIRED2";
            // With a wrong relogin password, Get must throw, and the inner exception is the login
            // failure whose message mentions the password.
            ReqHelper.ReloginArgs = new object[] { ToolsEnv.User, "wrong" };

            Exception e = Assert.Throws<Exception>(() => ReqHelper.Get(Check, "KT"));
            Assert.Contains("密码", e.InnerException.Message);
        }

        [Fact]
        public void OemFileUndecodable_KeepsConfiguredHost()
        {
            // 程序目录下的 Res/lice.rule 是未加密的 OEM XML（随构建复制）：不经解密就读它会换掉主机
            Assert.Equal("oem.example:9000", (string)XElement.Load(Pather.DomainPath + "Res/lice.rule").Attribute("hosts"));

            Assert.True(OEMConfig.OC.IsEmpty);
            Assert.Equal("", OEMConfig.OC.Hosts);
            // ServerHost stays at the ServerHost app setting, and ExtendInfo stays unset.
            Assert.Equal(AppConfig.DefaultAppSettings["ServerHost"], ReqHelper.ServerHost);
            Assert.Null(ReqHelper.ExtendInfo);
        }
    }
}
