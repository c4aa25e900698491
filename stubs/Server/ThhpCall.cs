// Stand-in for the product's THHP server: one received request (see ThhpDispatcher.cs for the pattern).
using System;
using System.Net.Sockets;
using System.Text;

namespace StandInServer
{
    /// <summary>
    /// 一次 THHP 请求：服务、方法、参数文本、会话码、扩展头，以及共享状态。
    /// </summary>
    public class ThhpCall
    {
        internal Socket Socket;

        public string Service { get; internal set; }
        public string Method { get; internal set; }
        public string FullName { get { return Service + ":" + Method; } }
        /// <summary>参数，依客户端发送的顺序，均为文本（null 发成 ""）。</summary>
        public string[] Args { get; internal set; }
        /// <summary>8 字节会话码（未登录时为 8 个空格），原样。</summary>
        public string Session { get; internal set; }
        /// <summary>请求的扩展头文本（如 "V=&lt;OEM id&gt;"）。</summary>
        public string ExtendHeader { get; internal set; }
        public int ClientVersion { get; internal set; }
        public bool KeepAlive { get; internal set; }
        public Encoding CharSet { get; internal set; }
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

        /// <summary>读取客户端在请求之后发来的原始字节（THHPRequest.SendBytes / SendStream）。</summary>
        public byte[] ReadRaw(int count)
        {
            byte[] buf = new byte[count];
            ThhpServer.ReadFully(Socket, buf, count);
            return buf;
        }
    }
}
