// Stand-in for the product's THHP server: the TCP listener and the wire format, as
// Simple/src/Net/THHPRequest.cs writes requests and THHPResponse.cs reads replies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Simple.Net;

namespace StandInServer
{
    /// <summary>
    /// THHP 监听：每个连接一个线程；KeepAlive 的连接可连续发送多个请求。
    /// </summary>
    public class ThhpServer : TcpHost
    {
        private readonly ThhpDispatcher _dispatcher;
        private readonly ServerState _state;

        public ThhpServer(int port, ServerState state)
            : base("thhp", SocketShutdown.Send)
        {
            _state = state;
            _dispatcher = new ThhpDispatcher(state);
            Listen(port);
        }

        protected override void Serve(Socket s)
        {
            try
            {
                while (!_stopped)
                {
                    ThhpCall call = ReadRequest(s);
                    if (call == null) break;
                    ThhpReply reply = _dispatcher.Dispatch(call);
                    WriteReply(s, reply, _state.CharSet);
                    if (!call.KeepAlive) break;
                }
            }
            catch (Exception e)
            {
                if (!_stopped) Console.Error.WriteLine("thhp: " + e.Message);
            }
        }

        /// <summary>
        /// 读一个请求："THHP"、2 字节种子（明文）、"CN"（体扰乱）、int32 版本、1 字节 KeepAlive（数扰乱）、
        /// 8 字节会话码（体扰乱）、int32 体长（数扰乱），再读体。连接在请求开始前关闭时返回 null。
        /// </summary>
        internal ThhpCall ReadRequest(Socket s)
        {
            byte[] head = new byte[25];
            if (!ReadFully(s, head, 4, true)) return null;
            if (Encoding.ASCII.GetString(head, 0, 4) != "THHP")
                throw new InvalidDataException("not a THHP request");
            ReadFully(s, head, 21);
            var seed = new ScrambleRefer(new byte[] { head[0], head[1] });
            byte num = seed.NumberScramble, body = seed.BodyScramble;
            ushort sLen = seed.ScrambleLength;
            Encoding cs = _state.CharSet;

            ScrambleRefer.ScrambleBytes(head, body, 2, 2);           // "CN"
            ScrambleRefer.ScrambleBytes(head, num, 4, 5);            // 版本、KeepAlive
            ScrambleRefer.ScrambleBytes(head, body, 9, 8);           // 会话码
            ScrambleRefer.ScrambleBytes(head, num, 17, 4);           // 体长
            var call = new ThhpCall
            {
                State = _state,
                ClientVersion = BitConverter.ToInt32(head, 4),
                KeepAlive = head[8] != 0,
                Session = cs.GetString(head, 9, 8),
            };
            int total = BitConverter.ToInt32(head, 17);
            if (total < 3 || total > 64 * 1024 * 1024) throw new InvalidDataException("bad THHP body length " + total);
            byte[] b = new byte[total];
            ReadFully(s, b, total);

            // 扩展头：ushort 长度（数扰乱）+ 文本（不用，跳过）
            int p = 0;
            ScrambleRefer.ScrambleBytes(b, num, p, 2);
            int len = BitConverter.ToUInt16(b, p); p += 2 + len;

            // 方法全名：1 字节长度（数扰乱）+ 文本（体扰乱）
            len = b[p] ^ num; p++;
            ScrambleRefer.ScrambleBytes(b, body, p, len);
            string full = cs.GetString(b, p, len); p += len;
            int colon = full.IndexOf(':');
            call.Service = colon < 0 ? full : full.Substring(0, colon);
            call.Method = colon < 0 ? "" : full.Substring(colon + 1);

            // 参数：int32 长度（数扰乱）+ 文本，仅前 ScrambleLength 字节体扰乱（为 0 时全部）
            var args = new List<string>();
            while (p + 4 <= total)
            {
                ScrambleRefer.ScrambleBytes(b, num, p, 4);
                len = BitConverter.ToInt32(b, p); p += 4;
                if (len < 0 || p + len > total) throw new InvalidDataException("bad THHP argument length");
                ScrambleRefer.ScrambleBytes(b, body, p, Math.Min(len, sLen > 0 ? sLen : len));
                args.Add(cs.GetString(b, p, len)); p += len;
            }
            call.Args = args.ToArray();
            return call;
        }

        /// <summary>
        /// 写应答（一个包）："THHP"、int16 应答码（明文）、2 字节种子、ushort 扩展头长度 0（数扰乱）、
        /// 12 字节包数 1/序号 0/包长（数扰乱）、包体（前 ScrambleLength 字节体扰乱，为 0 时全部）。
        /// </summary>
        internal static void WriteReply(Socket s, ThhpReply reply, Encoding cs)
        {
            byte[] pkg = cs.GetBytes(reply.Text);
            var seed = new ScrambleRefer();
            byte num = seed.NumberScramble, body = seed.BodyScramble;
            var ms = new MemoryStream(20 + pkg.Length);
            ms.Write(Encoding.ASCII.GetBytes("THHP"), 0, 4);
            ms.Write(BitConverter.GetBytes(reply.Code), 0, 2);
            ms.Write(seed.ScrambleSource, 0, 2);
            byte[] nums = new byte[14];
            BitConverter.GetBytes(1).CopyTo(nums, 2);
            BitConverter.GetBytes(pkg.Length).CopyTo(nums, 10);
            ms.Write(ScrambleRefer.ScrambleBytes(nums, num), 0, 14);
            ScrambleRefer.ScrambleBytes(pkg, body, seed.ScrambleLength > 0 ? seed.ScrambleLength : pkg.Length);
            ms.Write(pkg, 0, pkg.Length);
            byte[] all = ms.ToArray();
            int sent = 0;
            while (sent < all.Length) sent += s.Send(all, sent, all.Length - sent, SocketFlags.None);
        }

        internal static bool ReadFully(Socket s, byte[] buf, int count, bool eofOk = false)
        {
            int got = 0;
            while (got < count)
            {
                int n = s.Receive(buf, got, count - got, SocketFlags.None);
                if (n <= 0)
                {
                    if (eofOk && got == 0) return false;
                    throw new EndOfStreamException("connection closed");
                }
                got += n;
            }
            return true;
        }
    }
}
