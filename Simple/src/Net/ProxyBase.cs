using System;
using System.Net;
using System.Net.Sockets;

namespace Simple.Net
{
    /// <summary>
    /// 代理服务器的基类：经由代理连接到目标主机。
    /// </summary>
    public abstract class ProxyBase
    {
        /// <summary>代理主机。</summary>
        protected string _host;
        /// <summary>代理端口。</summary>
        protected int _port;
        /// <summary>用户名，为空时不验证。</summary>
        protected string _uid;
        /// <summary>密码（明文）。</summary>
        protected string _pwd;

        /// <summary>
        /// 记下代理的地址和验证信息。
        /// </summary>
        /// <param name="host">代理主机</param>
        /// <param name="port">代理端口，为 0 时用 defaultPort</param>
        /// <param name="defaultPort">该种代理的默认端口</param>
        /// <param name="uid">用户名</param>
        /// <param name="pwd">密码（明文）</param>
        protected ProxyBase(string host, int port, int defaultPort, string uid, string pwd)
        {
            _host = host;
            _port = port > 0 ? port : defaultPort;
            _uid = uid;
            _pwd = pwd;
        }

        /// <summary>
        /// 经由代理连接到指定的目标主机和端口。
        /// </summary>
        /// <param name="host">目标主机。</param>
        /// <param name="port">目标端口。</param>
        /// <returns>已连接到目标的套接字，可以直接收发数据。</returns>
        public abstract Socket ContactDest(string host, int port);

        /// <summary>
        /// 连接到代理并在其上进行握手；握手出错时关闭套接字并抛出原异常。
        /// </summary>
        /// <param name="handshake">在已连到代理的套接字上与代理的交谈。</param>
        /// <returns>握手完成的套接字。</returns>
        protected Socket ContactProxy(Action<Socket> handshake)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                s.Connect(new IPEndPoint(IPAddress.Parse(SimUtils.GetContactHost(_host, null)), _port));
                handshake(s);
            }
            catch
            {
                s.Close();
                throw;
            }
            return s;
        }
    }
}
