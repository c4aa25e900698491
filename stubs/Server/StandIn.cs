// Stand-in for the product's servers (THHP server, HTTP download host, SOAP service) on 127.0.0.1.
// Tests start it in-process: StandIn.Start(0, 0) picks free ports; read StandIn.ThhpPort / HttpPort; StandIn.Stop().
using System;
using System.IO;
using System.Text;

namespace StandInServer
{
    /// <summary>
    /// 启动与停止替身服务器。
    /// </summary>
    public static class StandIn
    {
        private static ThhpServer s_thhp;
        private static HttpHost s_http;

        /// <summary>当前的共享状态（每次 Start 从种子数据重建）。</summary>
        public static ServerState State { get; private set; }
        public static int ThhpPort { get { return s_thhp == null ? 0 : s_thhp.Port; } }
        public static int HttpPort { get { return s_http == null ? 0 : s_http.Port; } }
        /// <summary>HTTP 主机提供文件的目录。</summary>
        public static string WwwRoot { get { return s_http == null ? null : s_http.WwwRoot; } }

        /// <summary>
        /// 在 127.0.0.1 上启动。端口为 0 时取空闲端口。dataDir 缺省为程序目录下的 Data，
        /// wwwRoot 缺省为程序目录下的 www；charSet 缺省 UTF-8（须与客户端的 CharSet 相同）。
        /// </summary>
        public static void Start(int thhpPort, int httpPort, string dataDir = null, string wwwRoot = null, Encoding charSet = null)
        {
            Stop();
            string home = Path.GetDirectoryName(typeof(StandIn).Assembly.Location);
            State = new ServerState(dataDir ?? Path.Combine(home, "Data"), charSet);
            s_thhp = new ThhpServer(thhpPort, State);
            s_http = new HttpHost(httpPort, wwwRoot ?? Path.Combine(home, "www"));
        }

        public static void Stop()
        {
            if (s_thhp != null) { s_thhp.Stop(); s_thhp = null; }
            if (s_http != null) { s_http.Stop(); s_http = null; }
        }
    }
}
