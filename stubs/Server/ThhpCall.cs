// Stand-in for the product's THHP server: one received request (see ThhpDispatcher.cs for the pattern).
namespace StandInServer
{
    /// <summary>
    /// 一次 THHP 请求：服务、方法、参数文本、会话码，以及共享状态。
    /// </summary>
    public class ThhpCall
    {
        public string Service { get; internal set; }
        public string Method { get; internal set; }
        public string FullName { get { return Service + ":" + Method; } }
        /// <summary>参数，依客户端发送的顺序，均为文本（null 发成 ""）。</summary>
        public string[] Args { get; internal set; }
        /// <summary>8 字节会话码（未登录时为 8 个空格），原样。</summary>
        public string Session { get; internal set; }
        public int ClientVersion { get; internal set; }
        public bool KeepAlive { get; internal set; }
        /// <summary>会话所属的教师；无有效会话时为 null。</summary>
        public Teacher Teacher { get; internal set; }
        public ServerState State { get; internal set; }

        /// <summary>第 i 个参数；不存在时为 null。</summary>
        public string Arg(int i)
        {
            return Args != null && i < Args.Length ? Args[i] : null;
        }

        /// <summary>第 i 个参数作整数；不存在或不是整数时为 def。</summary>
        public int IntArg(int i, int def = 0)
        {
            int v;
            return int.TryParse(Arg(i), out v) ? v : def;
        }
    }
}
