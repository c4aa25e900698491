using System.Net.Sockets;

namespace Simple.Net
{
    /// <summary>
    /// 代理服务器的基类：经由代理连接到目标主机。
    /// </summary>
    public abstract class ProxyBase
    {
        /// <summary>
        /// 经由代理连接到指定的目标主机和端口。
        /// </summary>
        /// <param name="host">目标主机。</param>
        /// <param name="port">目标端口。</param>
        /// <returns>已连接到目标的套接字，可以直接收发数据。</returns>
        public abstract Socket ContactDest(string host, int port);
    }
}
