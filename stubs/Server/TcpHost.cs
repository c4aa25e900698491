// Part of the stand-in server (stands in for the product's servers, see README "Stand-ins"): the loopback TCP
// listener that ThhpServer and HttpHost share.
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace StandInServer
{
    /// <summary>
    /// 127.0.0.1 上的 TCP 监听：每个连接一个线程交给 Serve，Serve 返回后关闭连接；Stop 时关闭监听和所有未关的连接。
    /// </summary>
    public abstract class TcpHost
    {
        private readonly string _name;
        private readonly SocketShutdown _shutdown;
        private readonly List<Socket> _open = new List<Socket>();
        private TcpListener _listener;
        /// <summary>已调用 Stop。</summary>
        protected volatile bool _stopped;

        /// <param name="name">线程名的前缀（如 "http"）。</param>
        /// <param name="shutdown">关闭连接前对套接字所做的 Shutdown。</param>
        protected TcpHost(string name, SocketShutdown shutdown)
        {
            _name = name;
            _shutdown = shutdown;
        }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
            lock (_open) { foreach (var s in _open) { try { s.Close(); } catch { } } _open.Clear(); }
        }

        /// <summary>在端口上开始监听并接受连接（port 为 0 时由系统选端口）。</summary>
        protected void Listen(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = _name + "-accept" }.Start();
        }

        /// <summary>处理一个连接；返回后连接即关闭。</summary>
        protected abstract void Serve(Socket s);

        private void AcceptLoop()
        {
            while (!_stopped)
            {
                Socket s;
                try { s = _listener.AcceptSocket(); }
                catch { return; }
                lock (_open) _open.Add(s);
                new Thread(() => Run(s)) { IsBackground = true, Name = _name + "-conn" }.Start();
            }
        }

        private void Run(Socket s)
        {
            try
            {
                Serve(s);
            }
            finally
            {
                try { s.Shutdown(_shutdown); } catch { }
                s.Close();
                lock (_open) _open.Remove(s);
            }
        }
    }
}
