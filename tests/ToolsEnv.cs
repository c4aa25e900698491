using System;
using Bus.Tools;
using StandInServer;

namespace Tests
{
    /// <summary>
    /// 每个用例：在空闲端口启动替身服务器（自己的 www 目录），ReqHelper 的端口、下载主机与重新登录参数指向它
    /// （主机 127.0.0.1 与版本 1.0.0.0 来自随测试复制到程序目录的 tests/set.config）。Dispose 时停止服务器。
    /// </summary>
    public class ToolsEnv : IDisposable
    {
        public const string User = "wangli", Password = "wl2024";
        readonly TempDir _www = new TempDir();

        public ToolsEnv()
        {
            StandIn.Start(0, 0, null, _www.Path);
            ReqHelper.ServerTHHPPort = StandIn.ThhpPort;
            ReqHelper.DownHost = "http://127.0.0.1:" + StandIn.HttpPort + "/";
            ReqHelper.ReloginArgs = new object[] { User, Password };
        }

        /// <summary>HTTP 主机提供文件的目录。</summary>
        public string Www { get { return _www.Path; } }

        public void Dispose()
        {
            // The server is stopped before the folder it serves from is deleted.
            StandIn.Stop();
            _www.Dispose();
        }
    }
}
