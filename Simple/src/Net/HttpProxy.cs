/*
 * Opens a tunnel to a destination through an HTTP proxy. ContactDest passes ContactProxy a
 * handshake that runs on the proxy socket s. The handshake sends a CONNECT request, with Basic
 * credentials built from the base fields _uid and _pwd when a user name is set. It then reads the
 * proxy's header block and checks the status code. ContactDest returns whatever ContactProxy
 * returns, and the handshake only throws on failure.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Simple.Net
{
    /// <summary>
    /// HTTP 代理：以 CONNECT 隧道连接目标主机，可带用户名和密码（Basic）。
    /// </summary>
    public class HttpProxy : ProxyBase
    {
        /// <summary>
        /// 不需验证的 HTTP 代理。
        /// </summary>
        /// <param name="host">代理主机</param>
        /// <param name="port">代理端口，为 0 时用 80</param>
        public HttpProxy(string host, int port)
            : this(host, port, null, null)
        {
        }

        /// <summary>
        /// 需要用户名和密码的 HTTP 代理。
        /// </summary>
        /// <param name="host">代理主机</param>
        /// <param name="port">代理端口，为 0 时用 80</param>
        /// <param name="uid">用户名，为空时不验证</param>
        /// <param name="pwd">密码（明文）</param>
        public HttpProxy(string host, int port, string uid, string pwd)
            : base(host, port, 80, uid, pwd)
        {
        }

        /// <summary>
        /// 经代理的 CONNECT 隧道连接到目标主机，代理的应答头读完后返回。
        /// </summary>
        public override Socket ContactDest(string host, int port)
        {
            return ContactProxy(s =>
            {
                StringBuilder req = new StringBuilder();
                // The request line and the Host header both carry host:port. For example, port 443
                // to host h gives "CONNECT h:443 HTTP/1.1" followed by "Host: h:443".
                req.AppendFormat("CONNECT {0}:{1} HTTP/1.1\r\nHost: {0}:{1}\r\n", host, port);
                if (!string.IsNullOrEmpty(_uid))
                {
                    // Basic credentials are the Base64 of the UTF-8 text "uid:pwd". A null
                    // password becomes empty, so only "uid:" is encoded.
                    string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(_uid + ":" + (_pwd ?? "")));
                    req.AppendFormat("Proxy-Authorization: Basic {0}\r\n", token);
                }
                // The empty line ends the header block; without it the proxy would keep waiting
                // for more headers.
                req.Append("\r\n");
                // The whole request goes out as ASCII, so any non-ASCII character in host or in
                // the header text would be sent as '?'.
                byte[] data = Encoding.ASCII.GetBytes(req.ToString());
                THHPRequest.WriteBytes(s, data, data.Length);

                //逐字节读应答头，不多读隧道中的数据
                StringBuilder head = new StringBuilder();
                // Reading one byte at a time stops exactly at the blank line that ends the header.
                // Any bytes the destination sends next stay unread in the socket for the caller.
                byte[] one = new byte[1];
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    // Receive returns 0 when the proxy closes the connection, and a header that
                    // never completed cannot be parsed, so it throws.
                    if (s.Receive(one, 0, 1, SocketFlags.None) < 1)
                    {
                        throw new Exception("HTTP代理在应答前关闭了连接。");
                    }
                    // Each byte is widened to a char directly, which is enough for the ASCII
                    // status line checked below.
                    head.Append((char)one[0]);
                }
                // Only the status line is checked. "HTTP/1.1 200 Connection established" gives
                // parts[1] = "200", which is accepted. "HTTP/1.1 407 Proxy Authentication
                // Required" is rejected, and the full line goes into the exception message.
                string status = head.ToString().Split(new string[] { "\r\n" }, StringSplitOptions.None)[0];
                string[] parts = status.Split(' ');
                if (parts.Length < 2 || !parts[1].StartsWith("2"))
                {
                    throw new Exception(string.Format("HTTP代理拒绝连接到“{0}:{1}”：{2}", host, port, status));
                }
            });
        }
    }
}
