// Stand-in for the product's HTTP download host (and the host of the SOAP service): a small HTTP/1.1 server on
// 127.0.0.1. Plain files come from the www folder, with Range for resume.
//
// HOW TO ADD A PATH (no central list to edit): a class in Http/<Name>.cs,
//
//     [HttpPath("/u.do")]
//     public class DownloadHandler : IHttpHandler
//     {
//         public void Serve(HttpCall call)       // call.Path, call.Query (raw text after '?'), call.Headers,
//         {                                      // call.Body, call.WwwRoot, call.WwwFile(relative path)
//             call.SendFile(path);               // 200 or 206 with Range; or call.Send(status, type, bytes)
//         }
//     }
//
// Paths compare without letter case. One instance per server start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Reflection;

namespace StandInServer
{
    /// <summary>
    /// HTTP 主机：按路径分派给 IHttpHandler，其余路径为 www 目录下的文件。
    /// </summary>
    public class HttpHost : TcpHost
    {
        private readonly Dictionary<string, IHttpHandler> _handlers = new Dictionary<string, IHttpHandler>(StringComparer.OrdinalIgnoreCase);

        public HttpHost(int port, string wwwRoot)
            : base("http", SocketShutdown.Both)
        {
            WwwRoot = Path.GetFullPath(wwwRoot);
            Directory.CreateDirectory(WwwRoot);
            foreach (Type t in typeof(HttpHost).Assembly.GetTypes())
            {
                var attr = t.GetCustomAttribute<HttpPathAttribute>();
                if (attr != null) _handlers[attr.Path] = (IHttpHandler)Activator.CreateInstance(t);
            }
            Listen(port);
        }

        public string WwwRoot { get; private set; }

        protected override void Serve(Socket s)
        {
            try
            {
                using (var ns = new NetworkStream(s, false))
                {
                    HttpCall call = HttpCall.Read(ns, WwwRoot);
                    if (call == null) return;
                    IHttpHandler h;
                    try
                    {
                        if (_handlers.TryGetValue(call.Path, out h)) h.Serve(call);
                        else ServeFile(call);
                    }
                    catch (IOException) { throw; }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("http {0}: {1}", call.Path, e);
                        if (!call.Responded) call.SendText(500, e.Message);
                    }
                }
            }
            catch (Exception e)
            {
                if (!_stopped && !(e is IOException)) Console.Error.WriteLine("http: " + e.Message);
            }
        }

        /// <summary>www 目录下的文件（不能出此目录）。</summary>
        private static void ServeFile(HttpCall call)
        {
            string full = call.WwwFile(Uri.UnescapeDataString(call.Path));
            if (full == null)
            {
                call.SendText(404, "Not found: " + call.Path);
                return;
            }
            call.SendFile(full);
        }
    }

    /// <summary>
    /// 一个 HTTP 路径的处理者。
    /// </summary>
    public interface IHttpHandler
    {
        void Serve(HttpCall call);
    }

    /// <summary>
    /// 标出 IHttpHandler 所处理的路径（如 "/u.do"）。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class HttpPathAttribute : Attribute
    {
        public HttpPathAttribute(string path) { Path = path; }
        public string Path { get; private set; }
    }
}
