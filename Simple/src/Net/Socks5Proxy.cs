/*
 * Opens a tunnel to a destination through a SOCKS5 proxy. The handshake passed to ContactProxy
 * runs in three steps on the socket s: method negotiation, an optional user/password
 * sub-negotiation, then CONNECT. Each reply is read in full with ReadAll before the next step is
 * sent. The CONNECT reply is consumed completely, bound address included, so the socket is left at
 * the first byte of tunnel data.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Simple.Net
{
    /// <summary>
    /// SOCKS5 代理（RFC 1928），可用用户名和密码验证（RFC 1929）。
    /// </summary>
    public class Socks5Proxy : ProxyBase
    {
        /// <summary>
        /// SOCKS5 代理。
        /// </summary>
        /// <param name="host">代理主机</param>
        /// <param name="port">代理端口，为 0 时用 1080</param>
        /// <param name="uid">用户名，为空时只提供“无需验证”</param>
        /// <param name="pwd">密码（明文）</param>
        public Socks5Proxy(string host, int port, string uid, string pwd)
            : base(host, port, 1080, uid, pwd)
        {
        }

        /// <summary>
        /// 经 SOCKS5 代理连接到目标主机；目标为 IPv4 地址时按地址，否则按域名交代理解析。
        /// </summary>
        public override Socket ContactDest(string host, int port)
        {
            return ContactProxy(s =>
            {
                byte[] buf = new byte[512];
                // Credentials are offered only when the user name is non-empty; a password alone
                // is never sent.
                bool auth = !string.IsNullOrEmpty(_uid);

                //问候：版本 5，可选方法 无需验证(0) 与 用户名/密码(2)
                byte[] hello = auth ? new byte[] { 5, 2, 0, 2 } : new byte[] { 5, 1, 0 };
                THHPRequest.WriteBytes(s, hello, hello.Length);
                // The method reply is two bytes: VER and METHOD.
                ReadAll(s, buf, 2);
                // Rejects the reply when the version is not 5, when 0xFF signals that no offered
                // method is acceptable, or when method 2 is chosen although it was not offered.
                // Any method other than 0 or 2 is also rejected. A reply of {5,0} goes straight to
                // CONNECT, while {5,2} leads into the sub-negotiation.
                if (buf[0] != 5 || buf[1] == 0xFF || (buf[1] == 2 && !auth) || (buf[1] != 0 && buf[1] != 2))
                {
                    throw new Exception("SOCKS5代理不接受所提供的验证方式。");
                }
                if (buf[1] == 2)
                {
                    byte[] u = Encoding.UTF8.GetBytes(_uid);
                    byte[] p = Encoding.UTF8.GetBytes(_pwd ?? "");
                    // The sub-negotiation request is VER=1, ULEN, UNAME, PLEN, PASSWD. For uid
                    // "ab" and pwd "xyz" that is 3+2+3 = 8 bytes: {1,2,'a','b',3,'x','y','z'}.
                    byte[] req = new byte[3 + u.Length + p.Length];
                    req[0] = 1;
                    req[1] = (byte)u.Length;
                    Buffer.BlockCopy(u, 0, req, 2, u.Length);
                    req[2 + u.Length] = (byte)p.Length;
                    Buffer.BlockCopy(p, 0, req, 3 + u.Length, p.Length);
                    THHPRequest.WriteBytes(s, req, req.Length);
                    ReadAll(s, buf, 2);
                    // The reply is VER and STATUS, and only status 0 means the credentials were
                    // accepted.
                    if (buf[1] != 0)
                    {
                        throw new Exception("SOCKS5代理的用户名或密码验证失败。");
                    }
                }

                //CONNECT 请求
                IPAddress ip;
                byte[] addr;
                byte atyp;
                // Only an IPv4 literal is sent as an address (ATYP 1, 4 bytes). Anything else,
                // including IPv6 text, is sent as a domain name (ATYP 3) for the proxy to resolve,
                // prefixed by its one-byte length.
                if (IPAddress.TryParse(host, out ip) && ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    atyp = 1;
                    addr = ip.GetAddressBytes();
                }
                else
                {
                    atyp = 3;
                    byte[] name = Encoding.ASCII.GetBytes(host);
                    addr = new byte[name.Length + 1];
                    addr[0] = (byte)name.Length;
                    Buffer.BlockCopy(name, 0, addr, 1, name.Length);
                }
                // The request is VER 5, CMD 1 (CONNECT), RSV 0, ATYP, the address, then the port
                // in big-endian order. Port 8080 = 0x1F90 becomes the bytes 0x1F, 0x90.
                byte[] conn = new byte[6 + addr.Length];
                conn[0] = 5; conn[1] = 1; conn[2] = 0; conn[3] = atyp;
                Buffer.BlockCopy(addr, 0, conn, 4, addr.Length);
                conn[4 + addr.Length] = (byte)(port >> 8);
                conn[5 + addr.Length] = (byte)port;
                THHPRequest.WriteBytes(s, conn, conn.Length);

                //应答：VER REP RSV ATYP BND.ADDR BND.PORT
                ReadAll(s, buf, 4);
                if (buf[1] != 0)
                {
                    throw new Exception(string.Format("SOCKS5代理无法连接到“{0}:{1}”，应答码 {2}。", host, port, buf[1]));
                }
                int rest;
                // The length of BND.ADDR depends on ATYP: 4 bytes for IPv4, 16 for IPv6, or one
                // length byte followed by that many bytes for a domain name.
                switch (buf[3])
                {
                    case 1: rest = 4; break;
                    case 4: rest = 16; break;
                    case 3: ReadAll(s, buf, 1); rest = buf[0]; break;
                    default: throw new Exception("SOCKS5代理的应答格式错误。");
                }
                // Reads the bound address plus its 2 port bytes only to discard them, so that
                // tunnel data does not start with leftover reply bytes. At most 255+2 bytes are
                // read, which fits the 512-byte buffer.
                ReadAll(s, buf, rest + 2);
            });
        }

        //读满 size 字节；代理关闭连接时抛出异常
        private static void ReadAll(Socket s, byte[] buffer, int size)
        {
            int offset = 0;
            while (offset < size)
            {
                // Receive may return fewer bytes than asked for, so the loop continues from offset
                // until size bytes have arrived. A return of 0 means the proxy closed the
                // connection.
                int n = s.Receive(buffer, offset, size - offset, SocketFlags.None);
                if (n < 1)
                {
                    throw new Exception("SOCKS5代理关闭了连接。");
                }
                offset += n;
            }
        }
    }
}
